/*
 * Login screen that asks the connection manager to log in with the entered email. When no error
 * text comes back, it saves the request time and address in settings and opens the PIN page. Two
 * boolean flags ignore repeated taps on the back and login buttons while their async work runs. A
 * counter, reset on each appearance, sends the user back after three failed attempts.
 */
using NLog;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanneVia.Helpers;
using Acr.UserDialogs;
using LanneVia.Data;
using LanneVia.Views.Onboarding;

namespace LanneVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        bool backButtonClicked = false;
        bool loginButtonClicked = false;
        int loginAttempts = 0;

        public LoginPage()
        {
            InitializeComponent();                   
            if (Device.RuntimePlatform == Device.iOS)
            {
                // A nonzero top inset pushes the whole grid down by that amount. Otherwise only
                // the background image is shifted up by 20 units.
                if (Settings.IOSInset.Top != 0)
                    mainGrid.Padding = new Thickness(0, Settings.IOSInset.Top, 0, 0);
                else
                    bgrImage.Margin = new Thickness(0, -20, 0, 0);
            }
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Resetting here means the three failures must happen within one visit to the page.
            loginAttempts = 0;
            Settings.EmailPageShown = true;
        }

        public async void backToRegistrationClicked(object sender, EventArgs e)
        {
            if (!backButtonClicked)
            {
                backButtonClicked = true;
                _logger.Debug("Back to registration clicked");
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopModalAsync();

                    // Runs after the pop finishes, so the guard blocks taps until then.
                    backButtonClicked = false;
                });
            }
        }

        async void loginButton_Clicked(object sender, EventArgs e)
        {
            if (!loginButtonClicked)
            {
                // The loading dialog is disposed when the using block ends, so it stays up across
                // every awaited step below.
                using (UserDialogs.Instance.Loading("Wird geladen")) //all other settings default
                {
                    loginButtonClicked = true;
                    _logger.Debug("Login email clicked");

                    if (await ConnectivityCheck.IsConnectedAsync(true, true))
                    {
                        string errorMsg = await App.dbConnectionManager.EmailLogin(emailEntry.Text);
                        if (string.IsNullOrEmpty(errorMsg))
                        {
                            Settings.EmailCodeReguestedAt = DateTime.Now;
                            Settings.RequestedCodeEmail = emailEntry.Text;
                            // A value of 1 becomes 2; any other value, including 2, resets to 0.
                            // So three successful logins in a row go 1 → 2 → 0 → 0.
                            if (Settings.EmailResendAttempts == 1)
                                Settings.EmailResendAttempts++;
                            else
                                Settings.EmailResendAttempts = 0;
                            await Navigation.PushAsync(new PinPage(emailEntry.Text, true, ""), false);
                        }
                        else
                        {
                            await DisplayAlert("Fehler", errorMsg, "OK");

                            loginAttempts++;
                            // On the third failure the hint is shown after the error alert, and
                            // the modal is popped.
                            if (loginAttempts >= 3)
                            {
                                _logger.Debug("To much login attempts. Show alert.");
                                await DisplayAlert("", "Du weißt deine Login-Daten nicht mehr? Registriere dich gerne kurz neu und melde dich beim Support-Chat.", "OK");
                                _logger.Debug("Go back.");
                                await Navigation.PopModalAsync();
                            }
                        }
                    }
                    else
                    {
                        await Navigation.PushModalAsync(new OfflinePage());
                    }
                    // Cleared after either branch, so the button accepts taps again once the user
                    // returns from the PIN or offline page.
                    loginButtonClicked = false;
                }
            }
        }
    }
}
