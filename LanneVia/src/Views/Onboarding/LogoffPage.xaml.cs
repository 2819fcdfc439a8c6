/*
 * Fills a header with the current user's picture and name, and lets the user sign out or close the
 * page. Signing out awaits the database manager's logout before showing an alert that asks for a
 * restart.
 */
using System;
using LanneVia.Data;
using Lottie.Forms;
using NLog;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
namespace LanneVia.Views.Onboarding
{
    public partial class LogoffPage : ContentPage
    {
        private readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public LogoffPage()
        {
            // Must run before ShowData, which writes to the header controls that this call loads.
            InitializeComponent();

            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<iOS>(), true);

            ShowData();
        }

        void ShowData()
        {
            User user = App.dbConnectionManager.GetCurrentUser();

            // With no current user, the header shows the generic icon and the name "Fan".
            if (user == null)
            {
                HeaderUserImage.Source = "usericon.png";
                HeaderUserName.Text = "Fan";

                return;
            }

            // A null or empty Picture falls back to the bundled icon.
            if (string.IsNullOrEmpty(user.Picture))
            {
                HeaderUserImage.Source = "usericon.png";
                HeaderUserName.Text = user.DisplayName;
            }
            else
            {
                HeaderUserImage.Source = user.Picture;
                HeaderUserName.Text = user.DisplayName;
            }
        }

        async void Logoff_Clicked(object sender, EventArgs e)
        {
            Logger.Debug("Logoff_Clicked -> Start.");

            // The alert appears only after LogOut completes, and the page stays open.
            await App.dbConnectionManager.LogOut();

            await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Du wurdest nun komplett abgemeldet. Bitte starte die App neu um dich neu zu registrieren.", "Abmeldung erfolgreich");
        }

        void Back_Clicked(object sender, EventArgs e)
        {
            // Closes this page as a modal without awaiting the returned task.
            Navigation.PopModalAsync();
        }
    }
}
