/*
 * List cell template that loads its XAML, then gives its grid a fixed first row at the app's inbox
 * tile height and an auto-sized second row.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;

namespace LanneVia.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompletedQuestionsListItemView : ViewCell
    {
        public CompletedQuestionsListItemView()
        {
            // This must run before the row setup, because InitializeComponent is what assigns
            // SingleQuestionGrid.
            InitializeComponent();
            SingleQuestionGrid.RowDefinitions.Add(new RowDefinition { Height = App.InboxTileHeight });
            SingleQuestionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        }
    }
}
