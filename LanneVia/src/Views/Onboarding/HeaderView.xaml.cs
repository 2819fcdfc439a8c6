/*
 * Shows the caller's progress text in a header while Settings reports onboarding in progress, and
 * hides that label otherwise.
 */
using LanneVia.Helpers;
using LanneVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeaderView : ContentView
    {
        public string test;
		public HeaderView (string progress)
		{
			// Must run first, since it creates ProgressStep from the XAML.
			InitializeComponent ();
            if (Settings.IsInOnboardingProcess)
            {
                ProgressStep.Text = progress;
            }
            else
            {
                ProgressStep.IsVisible = false;
            }
		}
    }
}
