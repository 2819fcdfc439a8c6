/*
 * Builds a list cell whose grid gets a fixed first row at the app's inbox tile height and a second
 * row sized to its content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Templates {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MediaNewsItemTemplate : ViewCell {
        public MediaNewsItemTemplate() {
            InitializeComponent();
            // Rows are added only after InitializeComponent, which creates mediaNewsGrid from the
            // XAML.
            mediaNewsGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)App.InboxTileHeight });
            mediaNewsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        }
    }
}
