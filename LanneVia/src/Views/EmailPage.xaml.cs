using LanneVia.Helpers;
using System;

using Xamarin.Forms;

using NLog;

using LanneVia.Data;

namespace LanneVia.Views
{
    public partial class EmailPage : ContentPage
    {
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        bool backButtonClicked;
        bool registerButtonClicked;

        /// <summary>
        /// This is used for onboarding
        /// Creates the email page
        /// </summary>
        /// <param name="email">Email address to prefill.</param>
        public EmailPage(string email = null)
        {
            InitializeComponent();

            //apply iOS top inset
            if (Device.RuntimePlatform == "iOS")
            {
                if (Helpers.Settings.IOSInset.Top != 0)
                {
                    mainGrid.Padding = new Thickness(0, Helpers.Settings.IOSInset.Top, 0, 0);
                }
                else
                {
                    // Without a known inset, the background is pulled up 20 units so it also
                    // covers the status bar area.
                    bgrImage.Margin = new Thickness(0, -20, 0, 0);
                }
            }

            if (!string.IsNullOrEmpty(email))
            {
                emailEntry.Text = email;
            }
            else
            {
                // The stored current user's email is used only when no email parameter was given.
                emailEntry.Text = Helpers.Settings.CurrentUser.Email;
            }

            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Recorded each time the page becomes visible, including when returning from the PIN
            // or offline page.
            Helpers.Settings.EmailPageShown = true;
        }

        public async void backToRegistrationClicked(object sender, EventArgs e)
        {
            if (!backButtonClicked)
            {
                backButtonClicked = true;
                _logger.Debug("EmailPage back button clicked");
                Device.BeginInvokeOnMainThread(async () =>
                {
                    //remove current page from stack
                    await Application.Current.MainPage.Navigation.PopModalAsync();

                    // Runs after the pop finishes, so the guard blocks taps until then.
                    backButtonClicked = false;
                });
            }
        }

        async void sendEmail(object sender, EventArgs e)
        {
            // Both the button and the entry's Completed event call this handler; the flag keeps a
            // second trigger from sending a duplicate request.
            if (!registerButtonClicked)
            {
                using (Acr.UserDialogs.UserDialogs.Instance.Loading("Wird geladen"))
                {
                    registerButtonClicked = true;

                    _logger.Debug("Send email clicked");
                    if (await ConnectivityCheck.IsConnectedAsync())
                    {
                        //send the email address and the newsletter choice to the server
                        string error = await App.dbConnectionManager.RegisterEmail(emailEntry.Text, newsletterCheckBox.IsChecked);

                        //continue if registration was successfull
                        if (string.IsNullOrEmpty(error))
                        {
                            //save the email the code has been requested for and the time it has been requested
                            //update the count how often the code has been requested
                            Helpers.Settings.EmailCodeReguestedAt = DateTime.Now;
                            Helpers.Settings.RequestedCodeEmail = emailEntry.Text;

                            // Toggles rather than counts: a value of 1 becomes 2, and any other
                            // value, including 2, resets to 0.
                            if (Helpers.Settings.EmailResendAttempts == 1)
                            {
                                Helpers.Settings.EmailResendAttempts = Helpers.Settings.EmailResendAttempts + 1;
                            }
                            else
                            {
                                Helpers.Settings.EmailResendAttempts = 0;
                            }

                            await Navigation.PushAsync(new PinPage(Helpers.Settings.RequestedCodeEmail, false), false);
                        }
                        else
                        {
                            await DisplayAlert("Fehler", error, "OK");
                        }
                    }
                    else
                    {
                        await Navigation.PushModalAsync(new Onboarding.OfflinePage());
                    }

                    // Cleared inside the loading scope so the overlay stays up until the guard is
                    // released; an exception from the server call or navigation skips this and
                    // leaves the button locked.
                    registerButtonClicked = false;
                }
            }
        }
    }
}
