using LanneVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Community
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatisticsView : ContentView
    {
        public StatisticsView()
        {
            InitializeComponent();

            App.Current.Resources.TryGetValue("AppContentBackgroundColor", out var appContentBackgroundColor);
            // The cast throws if the resource is missing, and this copy won't follow later changes
            // to AppContentBackgroundColor, unlike DynamicResource.
            this.BackgroundColor = (Color)appContentBackgroundColor;
        }
    }
}
