/*
 * Displays the privacy policy page with its navigation bar hidden, records a tracking event when
 * created, and closes when the header's back image is pressed.
 */
using System;
using NLog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Static
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyPolicyPage : ContentPage
    {
        private readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public PrivacyPolicyPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            Helpers.General.TrackEvent("Show Privacy Policy");
        }

        public async void OnHeaderBackImagePressed(object sender, EventArgs e)
        {
            Logger.Debug("Closed PrivacyPolicy");
            // PopModalAsync removes the topmost modal page, so this close works only when the page
            // was pushed modally.
            await Navigation.PopModalAsync();
        }
    }
}
