/*
 * Runs the six-digit confirmation-code screen shown after an email login or registration request.
 * An editor receives the typed code and mirrors each character into six labels. Reaching six
 * characters submits the code through the same handler as the confirm button, which calls the
 * login or the registration confirmation depending on isLogin. Persistent settings carry state
 * across visits: the pending request time and address, the count of wrong entries, and the count
 * of resends, which moves the resend button from a plain resend to an address check to a support
 * contact. Boolean flags block repeated taps while an async action is still running.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinPage : ContentPage
    {
        readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Guards both the back handler and the skip handler, so a tap on either is ignored while a
        /// navigation started by the other is still running.
        /// </summary>
        bool backButtonClicked = false;
        bool loginButtonClicked = false;
        bool resendEmailClicked = false;

        /// <summary>
        /// The six digit boxes in display order; the box at index i shows character i of the editor
        /// text.
        /// </summary>
        List<Label> labels;

        /// <summary>
        /// Chooses the login endpoints (ConfirmEmailLogin, EmailLogin) when true and the
        /// registration endpoints otherwise, and also hides the skip button during login.
        /// </summary>
        bool isLogin = false;
        string email;

        public PinPage(string email, bool isLogin = false, string pin = "")
        {
            InitializeComponent();
            this.email = email;
            this.isLogin = isLogin;
            skipButton.IsVisible = !isLogin;

            // On iOS the page is pushed below a known top safe-area inset; with no inset recorded,
            // the background image is pulled up 20 units instead.
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (Helpers.Settings.IOSInset.Top != 0)
                {
                    mainGrid.Padding = new Thickness(0, Helpers.Settings.IOSInset.Top, 0, 0);
                }
                else
                {
                    bgrImage.Margin = new Thickness(0, -20, 0, 0);
                }
            }

            NavigationPage.SetHasNavigationBar(this, false);

            textLabel.FormattedText = new FormattedString
            {
                Spans =
                {
                    new Span { Text = "Wir haben dir gerade einen Bestätigungscode geschickt: "},
                    new Span { Text = email, FontAttributes = FontAttributes.Bold},
                }
            };

            // The order added here must match the on-screen order, because Editor_TextChanged
            // assigns characters by list index.
            labels = new List<Label>();
            labels.Add(label1);
            labels.Add(label2);
            labels.Add(label3);
            labels.Add(label4);
            labels.Add(label5);
            labels.Add(label6);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Focusing the editor raises Editor_Focused, which clears any earlier text, so each
            // appearance starts with empty boxes.
            pinEditor.Focus();
        }

        #region Event
        public async void backToRegistrationClicked(object sender, EventArgs e)
        {
            if (!backButtonClicked)
            {
                backButtonClicked = true;
                _logger.Debug("Back to registration clicked");
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // A page pushed onto this navigation stack returns to its predecessor;
                    // otherwise the page is the root of a modal and the whole modal is closed.
                    if (Navigation.NavigationStack.Count > 1)
                    {
                        await Navigation.PopAsync(false);
                    }
                    else
                    {
                        await Application.Current.MainPage.Navigation.PopModalAsync();
                    }

                    // Runs after the navigation finishes, so the guard blocks taps until then.
                    backButtonClicked = false;
                });
            }
        }

        async void pinButton_Clicked(object sender, EventArgs e)
        {
            if (!loginButtonClicked)
            {
                // Set before the first await, so a second call arriving while this one is awaiting
                // sees the flag and returns immediately.
                loginButtonClicked = true;
                using (UserDialogs.Instance.Loading("Daten werden geladen"))
                {
                    _logger.Debug("Send code");
                    if (await Data.ConnectivityCheck.IsConnectedAsync(true, true))
                    {
                        string error;

                        using (UserDialogs.Instance.Loading("Wird geladen"))
                        {
                            if (isLogin)
                                error = await App.dbConnectionManager.ConfirmEmailLogin(pinEditor.Text);
                            else
                                error = await App.dbConnectionManager.ConfirmEmail(pinEditor.Text);
                        }

                        // An empty or null error means the server accepted the code.
                        if (string.IsNullOrEmpty(error))
                        {
                            // Clears the pending-request record that ResendEmail writes (time and
                            // address) and resets the wrong-entry counter, so a later visit starts
                            // fresh.
                            Helpers.Settings.EmailCodeReguestedAt = Helpers.Settings.MinDate;
                            Helpers.Settings.RequestedCodeEmail = "";
                            Helpers.Settings.EmailRegistrationCodeAttempt = 0;
                            // The user and friends are reloaded before CurrentUser is read from
                            // the local store, so the stored user reflects the confirmed account.
                            await App.dbConnectionManager.RetrieveAllFriendsAndUserAsync();
                            Helpers.Settings.CurrentUser = await App.dbConnectionManager.GetUserAsync(Helpers.Settings.UserGUID);
                            await DisplayAlert("", "Das hat geklappt! Dein Profil wurde erfolgreich verifiziert.", "OK");
                            if (isLogin)
                            {
                                await FinishLoginAsync();
                                Helpers.Settings.EmailResendAttempts = 0;
                            }
                            else
                            {
                                await Application.Current.MainPage.Navigation.PopModalAsync();
                                Helpers.Settings.EmailResendAttempts = 0;
                            }
                        }
                        else
                        {
                            // Counts wrong entries across visits because it lives in settings.
                            // With a maximum of 3, the third failure makes the counter 3, which
                            // meets the limit, so all code state is cleared and the modal closes.
                            // A maximum of zero or less turns the limit off.
                            Helpers.Settings.EmailRegistrationCodeAttempt++;
                            if (Data.ConfigValues.GetCodeInputMaxAttempts() > 0 && Helpers.Settings.EmailRegistrationCodeAttempt >= Data.ConfigValues.GetCodeInputMaxAttempts())
                            {
                                Helpers.Settings.EmailCodeReguestedAt = Helpers.Settings.MinDate;
                                Helpers.Settings.RequestedCodeEmail = "";
                                Helpers.Settings.EmailRegistrationCodeAttempt = 0;
                                Helpers.Settings.EmailResendAttempts = 0;
                                await DisplayAlert("Fehler", "Der Code wurde mehrmals falsch eingegeben. Du kannst es später nochmal versuchen.", "OK");
                                await Application.Current.MainPage.Navigation.PopModalAsync();
                            }
                            else
                            {
                                await DisplayAlert("Fehler", error, "OK");
                                // Refocusing the editor also clears it through Editor_Focused, so
                                // the user retypes the whole code.
                                pinEditor.Focus();
                            }
                        }
                    }
                    else
                    {
                        await Navigation.PushModalAsync(new Onboarding.OfflinePage());
                    }
                }
                // Reset only after the loading dialog is disposed and every alert or navigation
                // above has been awaited.
                loginButtonClicked = false;
            }
        }

        /// <summary>
        /// Closes the whole modal without confirming; this button is visible only in the
        /// registration flow.
        /// </summary>
        async void skipButton_Clicked(object sender, EventArgs e)
        {
            if (!backButtonClicked)
            {
                backButtonClicked = true;
                _logger.Debug("Skip clicked");
                await Application.Current.MainPage.Navigation.PopModalAsync();
                backButtonClicked = false;
            }
        }

        /// <summary>
        /// Keeps the code at six characters, mirrors it into the boxes and submits automatically
        /// once it is complete.
        /// </summary>
        void Editor_TextChanged(object sender, TextChangedEventArgs e)
        {
            var editor = sender as Editor;
            var text = editor.Text;

            // Assigning the truncated text raises this handler again with six characters, and that
            // nested call already submits. The outer call then reaches pinButton_Clicked while
            // loginButtonClicked is set, so the code is sent once. For example, "1234567" becomes
            // "123456".
            if(text.Length > 6)
                editor.Text = text.Substring(0, 6);

            if (text.Length >= 6)
            {
                editor.Unfocus();
                // Passes null event arguments; pinButton_Clicked does not use its arguments.
                pinButton_Clicked(this, null);
            }

            // Boxes past the end of the text are emptied. For "12", boxes one and two show "1" and
            // "2" and the other four are blank. A seven-character local text only reaches the
            // first six characters, because the loop is bounded by the label count.
            for (var i = 0; i < labels.Count; i++)
            {
                var label = labels[i];
                if(i < text.Length)
                {
                    label.Text = text.Substring(i, 1);
                }
                else
                {
                    label.Text = "";
                }
            }
        }

        void Editor_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            (sender as Editor).Text = "";
        }

        #endregion

        /// <summary>
        /// Public so the login flow can end here after a confirmed code; on success it replaces the
        /// app's main page.
        /// </summary>
        public async Task FinishLoginAsync()
        {
            _logger.Debug("Close LoginPage and go to RegisterPage.");
            var isConnected = false;
            var hasUserId = false;
            // isConnected and hasUserId are declared outside the loading scope so the offline page
            // and the alert appear after the loading indicator has closed. hasUserId is evaluated
            // even when offline, so both can show.
            using (UserDialogs.Instance.Loading("Daten werden geladen"))
            {
                // Onboarding is finished only when a connection exists and a user ID is stored, and
                // the OfflinePage is shown only when there is no connection.
                isConnected = await Data.ConnectivityCheck.IsConnectedAsync(true, true);
                hasUserId = Helpers.Settings.UserGUID != Guid.Empty;
                if (isConnected && hasUserId)
                {
                    Helpers.Settings.IsInOnboardingProcess = false;
                    Helpers.General.TrackEvent("Login completed.");
                    Helpers.Settings.PushRegistrationCompleted = false;
                    App.dbConnectionManager.RegisterAtNotificationHub();
                    Helpers.Settings.HasConfirmedAgeVerification = true;

                    // Replacing MainPage drops the whole onboarding stack. It happens only when a
                    // user ID is stored, so the error alert below stays on the shown page.
                    Application.Current.MainPage = new NavigationPage(new RootPage()) { BarTextColor = Color.White };
                    _logger.Debug("Go back to RegisterPage.");
                }
            }
            if (!isConnected)
            {
                await Navigation.PushModalAsync(new Onboarding.OfflinePage());
            }
            if (!hasUserId)
            {
                await DisplayAlert("", "Entschuldigung, bei dem Login ist ein Fehler aufgetretten.", "Ok");
            }
        }

        /// <summary>
        /// Requests a new code for the same address through the login or registration endpoint and
        /// returns true only when the server reports no error. On success it records the request
        /// time and address and raises the resend counter, which drives the escalation in
        /// ResendEmailClicked.
        /// </summary>
        async Task<bool> ResendEmail()
        {
            var sent = false;
            _logger.Debug("Send code again clicked");
            if (await Data.ConnectivityCheck.IsConnectedAsync(true, true))
            {
                string error;

                if (isLogin)
                {
                    error = await App.dbConnectionManager.EmailLogin(email);
                }
                else
                {
                    error = await App.dbConnectionManager.RegisterEmail(email, false);
                }

                if (string.IsNullOrEmpty(error))
                {
                    // Written only on success, so a failed or offline attempt does not move the
                    // resend escalation forward.
                    Helpers.Settings.EmailCodeReguestedAt = DateTime.Now;
                    Helpers.Settings.RequestedCodeEmail = email;
                    Helpers.Settings.EmailResendAttempts++;
                    sent = true;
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

            return sent;

        }

        /// <summary>
        /// The response depends on the persisted resend count, which ResendEmail raises only on a
        /// successful send: at 0 it resends, at 1 it asks to confirm the address first, at 2 it
        /// resends again, and at 3 it offers support contact. Any other value resets the count.
        /// </summary>
        async void ResendEmailClicked(object sender, EventArgs e)
        {
            if (!resendEmailClicked)
            {
                resendEmailClicked = true;
                using (UserDialogs.Instance.Loading("Daten werden geladen"))
                {
                    _logger.Debug("Send code again clicked");
                    if (Helpers.Settings.EmailResendAttempts == 0)
                    {
                        if(await ResendEmail())
                            await DisplayAlert("Code erneut gesendet", "Bitte prüfe auch deinen Spam-Ordner", "OK");
                    }
                    else if (Helpers.Settings.EmailResendAttempts == 1)
                    {
                        // The dialog returns true for the first button, which confirms the
                        // address; the second button leads back to changing it.
                        if (await DisplayAlert("Code erneut senden", "Stimmt deine E-Mail-Adresse? " + email, "Ja", "E-Mail ändern"))
                        {
                            if (await ResendEmail())
                                await DisplayAlert("Code erneut gesendet", "Bitte prüfe auch deinen Spam-Ordner", "OK");
                        }
                        else
                        {
                            // Goes back to the previous page when there is one; otherwise it opens
                            // the address-entry page that matches the current flow.
                            if (Navigation.NavigationStack.Count > 1)
                            {
                                await Navigation.PopAsync(false);
                            }
                            else
                            {
                                if (isLogin)
                                {
                                    await Navigation.PushAsync(new LoginPage(), false);
                                }
                                else
                                {
                                    await Navigation.PushAsync(new EmailPage(null), false);
                                }
                            }
                        }
                    }
                    else if (Helpers.Settings.EmailResendAttempts == 2)
                    {
                        if (await ResendEmail())
                            await DisplayAlert("Code erneut gesendet", "Bitte prüfe auch deinen Spam-Ordner", "OK");
                    }
                    else if (Helpers.Settings.EmailResendAttempts == 3)
                    {
                        string subject;
                        bool sendEmail;
                        if (isLogin)
                        {
                            subject = "Problem bei Login";
                            sendEmail = await DisplayAlert("Keine E-Mail bekommen?", "Schreibe uns gerne an feedback@app-support.example oder registriere dich neu und kontaktiere unseren Support-Chat", "E-Mail senden", "Neu registrieren");
                        }
                        else
                        {
                            subject = "Probleme bei Registrierung";
                            sendEmail = await DisplayAlert("Keine E-Mail bekommen?", "Schreibe uns gerne an feedback@app-support.example", "E-Mail senden", "Abbrechen");
                        }

                        if(sendEmail)
                        {
                            // Four blank lines leave room for the user's message above a block of
                            // app version, platform, OS version, user GUID and device IDs.
                            var body = System.Environment.NewLine + System.Environment.NewLine + System.Environment.NewLine + System.Environment.NewLine;
                            body += "---Support-Information---" + System.Environment.NewLine + " " + Helpers.Settings.CurrentAppVersion + " " + Plugin.DeviceInfo.CrossDeviceInfo.Current.Platform.ToString() + " " + Plugin.DeviceInfo.CrossDeviceInfo.Current.Version + " " + Helpers.Settings.UserGUID.ToString() + " " + Helpers.Settings.LanneViaDeviceID.ToString() + " " + Plugin.DeviceInfo.CrossDeviceInfo.Current.Id;
                            // Subject and body are URI-escaped because they are embedded in a
                            // mailto query string.
                            await Xamarin.Essentials.Launcher.OpenAsync(new Uri("mailto:feedback@app-support.example?subject=" + Uri.EscapeUriString(subject) + "&body=" + Uri.EscapeUriString(body)));
                        }
                        else
                        {
                            await Application.Current.MainPage.Navigation.PopModalAsync();
                        }

                        // Hides the resend option on this page and restarts the escalation at zero
                        // for a later visit.
                        resendEmailButton.IsVisible = false;
                        Helpers.Settings.EmailResendAttempts = 0;
                    }
                    else
                    {
                        Helpers.Settings.EmailResendAttempts = 0;
                    }


                }
                resendEmailClicked = false;
            }
        }
    }
}
