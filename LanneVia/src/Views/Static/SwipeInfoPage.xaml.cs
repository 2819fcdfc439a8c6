/*
 * Shows a modal page of swipe information that closes when its image is tapped, unless the
 * onboarding flag in the settings is set.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Static
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SwipeInfoPage : ContentPage
    {
        #region Constructors

        public SwipeInfoPage()
        {
            InitializeComponent();
        }

        #endregion

        #region Private Methods

        private async void OnImageTapped(object sender, EventArgs e)
        {
            // Only close the swipe info if not in register process
            if (!Helpers.Settings.IsInOnboardingProcess)
            {
                // Pops this page off the modal stack, returning to the page beneath it.
                await Navigation.PopModalAsync();
            }
        }

        #endregion
    }
}
