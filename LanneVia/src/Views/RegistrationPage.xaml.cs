/*
 * Runs the registration step of onboarding: on each appearance it sets up iOS insets and the
 * device id, checks connectivity, and when online reports a crash from the last session, uploads
 * pending logs, refreshes configuration and user options, and restores or registers the current
 * user. The favorite team view sends "Club-Changed" messages that show or hide the register
 * section. Once the terms box is checked, the register button runs FinishedOnboardingAsync. That
 * method stores the chosen team and, when online, replaces the app's main page with RootPage. When
 * offline, appearance and finishing both push OfflinePage instead.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Threading.Tasks;
using NLog;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using LanneVia.Views.Onboarding;
using LanneVia.Data;
using LanneVia.Helpers;
using LanneVia.Interfaces;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using Plugin.DeviceInfo;

namespace LanneVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistrationPage : ContentPage
    {
        /// <summary>
        /// The logger
        /// </summary>
        private readonly NLog.ILogger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// True until the first OnAppearing has finished its one-time work, so later appearances
        /// skip it.
        /// </summary>
        private bool _isFirstAppearing = true;

        /// <summary>
        /// Connectivity seen on the previous appearance; it starts true so the very first
        /// appearance never counts as a reconnect.
        /// </summary>
        private bool wasConnected = true;
        /// <summary>
        /// Set when the login page is opened.
        /// </summary>
        private bool pinPageShown = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistrationPage" /> class.
        /// </summary>
        public RegistrationPage()
        {
            InitializeComponent();

            _logger.Debug("Initialized RegistrationPage.");

            // Team selection changes arrive here as a bool; the subscription is removed in
            // FinishedOnboardingAsync once onboarding is done.
            MessagingCenter.Subscribe<FavoriteTeamSelectionView, bool>(this, "Club-Changed", this.ClubChanged);
        }

        /// <summary>
        /// Returning true consumes the hardware back press, so the user cannot leave registration
        /// this way.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Prevent going back btn on this page

            return true;
        }

        /// <summary>
        /// Gets called by Xamarin Forms in case of a new visit of the page
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            _logger.Debug("RegistrationPage OnAppearing Start.");

            // On iOS a non-zero safe area pushes the grid below the top inset; with no inset the
            // background image is instead shifted up by 20 units.
            if (Device.RuntimePlatform == "iOS")
            {
                Thickness insets = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(this.On<Xamarin.Forms.PlatformConfiguration.iOS>());
                // The inset is stored in Settings for use outside this page.
                Settings.IOSInset = insets;
                if (insets != new Thickness(0))
                {
                    mainGrid.Padding = new Thickness(0, insets.Top, 0, 0);
                }
                else
                {
                    bgrImage.Margin = new Thickness(0, -20, 0, 0);
                }
            }

            // A missing device id is generated once and persisted, so later appearances keep the
            // same value.
            if (Settings.LanneViaDeviceID == Guid.Empty)
            {
                Settings.LanneViaDeviceID = Guid.NewGuid();
                _logger.Info("LanneVia Unique Device ID was empty. Is now set to '" + Settings.LanneViaDeviceID + "'.");
                General.TrackDebugEvent("LanneVia Unique Device ID was empty. Is now set to '" + Settings.LanneViaDeviceID + "'.");
            }

            // Reset on every appearance.
            Settings.TutorialCompleted = false;

            // The loading overlay covers only the connectivity check and is hidden before any
            // later dialogs are shown.
            UserDialogs.Instance.ShowLoading("Daten werden geladen");
            bool isConnected = await ConnectivityCheck.IsConnectedAsync(true, true);
            UserDialogs.Instance.HideLoading();

            // Check if App crashed in last session
            if (!Settings.CheckedForCrashInLastSession & isConnected)
            {
                // The flag is set before the crash lookup, so even if it throws, the lookup is not
                // repeated while the flag stays set.
                Settings.CheckedForCrashInLastSession = true;

                var crashed = await Crashes.HasCrashedInLastSessionAsync();
                _logger.Debug($"App crashed in last session: {crashed}.");
                // Cleared here, so on an appearance that runs the crash check the log upload below
                // is skipped.
                Settings.LogShouldBeSent = false;
                if (crashed)
                {
                    try
                    {
                        // Fetching the report and sending it share one try block; a failure in
                        // either is tracked and does not stop the page from loading.
                        ErrorReport crashReport = await Crashes.GetLastSessionCrashReportAsync();
                        await App.dbConnectionManager.SendCrashReport(crashReport);

                        _logger.Info($"The following crash was detected by AppCenter at {crashReport.AppErrorTime} ({crashReport.Id}):");
                        _logger.Warn(crashReport.StackTrace ?? "");
                    }
                    catch (Exception ex)
                    {
                        General.TrackException("Error storing registration crash report in internal database.", ex);
                    }
                }
            }
            if (Settings.LogShouldBeSent & isConnected)
            {
                // Only a successful upload clears the flag; on failure it stays set and the upload
                // is retried on a later connected appearance.
                if (await General.ZipAndSendLogFilesAsync("Fehler bei der Registrierung", "Registrierung"))
                {
                    _logger.Info($"Logfiles have been sent to server.");
                    Settings.LogShouldBeSent = false;
                }
                else
                {
                    _logger.Warn($"Logfiles were not sent to server.");
                }
            }
            if (isConnected)
            {
                // The using block disposes the loading dialog as soon as the configuration update
                // finishes.
                using (var loadSettingsDialog = UserDialogs.Instance.Loading("Wird geladen"))
                {
                    await LanneVia.Helpers.General.updateTableAsync(General.UpdateRequests.Configuration, true, false, false);
                }
            }

            // A user already registered may still be in the local database even if Settings lost
            // it, so the database is checked before registering anew.
            if (Settings.CurrentUser == null)
            {
                _logger.Debug("Get Info about current user from local database.");

                // Maybe 'CurrentUser' is not set, but user was already registered. 
                // First use after error in CurrentUser? Get data from local database.
                Settings.CurrentUser = await App.dbConnectionManager.GetCurrentUserAsync();

                _logger.Debug(Settings.CurrentUser == null ? "No info about current user found in local database." :
                    "Found local user '" + Settings.CurrentUser.UserID + "' (Name: '" + Settings.CurrentUser.Name + "') in database.");
            }

            // A new registration is attempted only if neither Settings nor the local database has
            // a user and the device is online.
            if (Settings.CurrentUser == null & isConnected)
            {
                // Register User
                _logger.Debug("Registering new LanneVia User.");
                await RegisterUserForFirstUsage();
                _logger.Debug("New User ID '" + Settings.UserGUID + "' has been registered.");
                General.TrackEvent("New User ID registered during registration");

                _logger.Debug("As UserOptions are retrieved now, set teams list in Favorite Team Selection Page.");
            }

            // The user options are refreshed when Settings.isUpdateNecessary reports them stale
            // for the interval 60 * 24 = 1440; the team view is then reset to its first tab so it
            // shows the new list.
            if (Settings.isUpdateNecessary(Settings.LastRetrievalUserOptions, 60 * 24) & isConnected)
            {
                // Update UserOptions list
                _logger.Debug("Updating List of all available options...");
                await General.updateTableAsync(General.UpdateRequests.UserOptions, true, true, false);

                // The count is read only for the log message.
                int countOfTeams = await App.dbConnectionManager.CountAllFavoriteTeams();
                _logger.Debug("Now " + countOfTeams + " favorite teams are available.");

                // Anonymous User is Registered, show team list now so user can choose a team
                teamView.SetFirtstTab();
            }

            if (_isFirstAppearing)
            {
                _logger.Debug("Starting first OnAppearing on RegistrationPage");
                // An AppStartCounter of 0 or 1 is treated as the first start after installation.
                if (Settings.AppStartCounter <= 1)
                {
                    General.TrackEvent("First start after installation during registration.");
                }

                teamView.SetFirtstTab();

                _isFirstAppearing = false;
            }

            // Offline always leads to OfflinePage; otherwise a pin page can open, but only once,
            // since EmailPageShown is set after it is pushed.
            if (!isConnected)
            {
                await Navigation.PushModalAsync(new OfflinePage());
            }
            else if (!Settings.EmailPageShown)
            {
                // Shown only if the email code was requested less than one day ago: a request at
                // 09:00 and a check at 20:00 the same day gives 09:00 next day > 20:00, so the pin
                // page opens.
                if (Settings.EmailCodeReguestedAt.AddDays(1) > DateTime.Now)
                {
                    await Navigation.PushModalAsync(new NavigationPage(new PinPage(Settings.RequestedCodeEmail, true, "")) { BarTextColor = Color.White });
                    Settings.EmailPageShown = true;
                }
            }

            // Offline on the last appearance but online now means the team list may have been
            // empty, so the view is reset to its first tab.
            if (!wasConnected & isConnected)
            {
                teamView.SetFirtstTab();
            }
            wasConnected = isConnected;

            _logger.Debug("Registration OnAppearing End.");
        }
        /// <summary>
        /// Shows the register section only while a team is selected in the team view.
        /// </summary>
        private void ClubChanged(FavoriteTeamSelectionView obj, bool selected)
        {
            registerStackLayout.IsVisible = selected;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Registers (on server and in local database) the new User.
        /// </summary>
        private async Task RegisterUserForFirstUsage()
        {
            // Tries an anonymous registration first; an empty id means it failed, so it falls back
            // to logging in by device. If both return Guid.Empty, UserGUID is left as it was, and
            // FinishedOnboardingAsync later shows an error because of that.
            _logger.Debug("Register User for first usage.");
            // The loading dialog stays visible through registration, login and the options update,
            // and is disposed when the block ends.
            using (UserDialogs.Instance.Loading("Wird geladen"))
            {
                Guid newUserId = await App.dbConnectionManager.RegisterUserAnonymous();
                if (newUserId == Guid.Empty)
                {
                    _logger.Debug("Could not register new user. Maybe anonymous Login was already done on this device id?");
                    General.TrackDebugEvent("Could not register new user during registration. Maybe anonymous Login was already done on this device id?");

                    newUserId = await App.dbConnectionManager.LoginUser();
                    if (newUserId == Guid.Empty)
                    {
                        General.TrackEvent("Could not register new user during registration.");
                        _logger.Debug("Could not find existing user for device id " + CrossDeviceInfo.Current.Id + " on server....??");
                        General.TrackDebugEvent("Could not find existing user during registration for device id " + CrossDeviceInfo.Current.Id + " on server....??");
                    }
                    else
                    {
                        _logger.Debug("Login was successfull. User ID is '" + newUserId + "'.");
                        General.TrackDebugEvent("Login was successful during registration. User ID is '" + newUserId + "'.");

                        Settings.UserGUID = newUserId;
                    }
                }
                else
                {
                    _logger.Debug("New user registered successfully. User ID is '" + newUserId + "'.");
                    General.TrackDebugEvent("New user registered successfully during registration. User ID is '" + newUserId + "'.");

                    Settings.UserGUID = newUserId;
                    // After a successful registration, the new id is logged in and the user
                    // options are loaded right away; a failed update is only logged.
                    await App.dbConnectionManager.LoginUser(newUserId);

                    if (!await General.updateTableAsync(General.UpdateRequests.UserOptions, true, true, false))
                    {
                        _logger.Debug("Table was not updated");
                    }
                }
            }
        }

        /// <summary>
        /// Async void, so callers cannot await it; the loading dialog covers the connectivity
        /// check, storing the team and switching pages. The offline and missing-user checks run
        /// after the dialog closes, each independently of the other.
        /// </summary>
        public async void FinishedOnboardingAsync()
        {
            _logger.Debug("Close RegisterPage and go to inbox.");

            bool isConnected = false;
            bool hasUserId = false;
            using (UserDialogs.Instance.Loading("Daten werden geladen"))
            {
                isConnected = await ConnectivityCheck.IsConnectedAsync(true, true);
                // Read before anything is stored, so a missing UserGUID from registration leads to
                // the alert at the end.
                hasUserId = Settings.UserGUID != Guid.Empty;

                if (isConnected)
                {
                    // Save favorite team (if selected)
                    await StoreFavoriteTeam();

                    // Cleared only after StoreFavoriteTeam, which uses this flag to tell
                    // onboarding apart from the profile popup.
                    Settings.IsInOnboardingProcess = false;

                    General.TrackEvent("Registration completed.");
                    DependencyService.Get<IFirebaseAnalyticsService>()?.LogEvent("lannevia_onboarding_completed");
                    App.dbConnectionManager.RegisterAtNotificationHub();
                    MessagingCenter.Unsubscribe<FavoriteTeamSelectionView, bool>(this, "Club-Changed");
                    // Set just before the check below, so every connected finish switches to
                    // RootPage.
                    Settings.HasConfirmedAgeVerification = true;


                    // Push fan community landing page and remove all other pages
                    if (Settings.HasConfirmedAgeVerification)
                    {
                        _logger.Debug("Switch to default Rootpage.");
                        // Replacing MainPage drops this page and every page pushed over it, so the
                        // user cannot go back into registration.
                        Application.Current.MainPage = new NavigationPage(new RootPage())
                        {
                            BarTextColor = Color.White
                        };
                    }
                }
            }

            if (!isConnected)
            {
                await Navigation.PushModalAsync(new OfflinePage());
            }
            if (!hasUserId)
            {
                await DisplayAlert("", "Entschuldigung, bei der Regitrierung ist ein Fehler aufgetretten.", "Ok");
            }
        }

        private void registerButton_Clicked(object sender, EventArgs e)
        {
            // Finishing requires the age and terms box to be checked; otherwise only an alert is
            // shown.
            if (agreeCheckBox.IsChecked)
            {
                FinishedOnboardingAsync();
            }
            else
            {
                DisplayAlert("", "Bitte bestätige dein Alter und die Nutzungsbedingungen.", "Ok");
            }
        }

        private void Terms_Tapped(object sender, EventArgs e)
        {
            General.TrackEvent("Show TermsOfServices before confirmation during registering.");
            // Pushed on the application's main page, not on this page's own navigation.
            Application.Current.MainPage.Navigation.PushModalAsync(new LanneVia.Views.Static.TermsOfServicePage());
        }

        private void agreeCheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Only checking the box is also sent to Firebase analytics; unchecking is tracked just
            // as an event.
            if (((CheckBox)sender).IsChecked)
            {
                General.TrackEvent("User confirmed terms of use during registration.");
                DependencyService.Get<IFirebaseAnalyticsService>()?.LogEvent("lannevia_onboarding_age_policies");
            }
            else
            {
                General.TrackEvent("User declined terms of use during registration.");
            }
        }

        /// <summary>
        /// If a team was selected, set it as users favorite.
        /// </summary>
        /// <returns></returns>
        private async Task StoreFavoriteTeam()
        {
            // Reads the team chosen in the selection view from Settings; with none selected,
            // nothing is stored.
            LanneVia.Data.UserOptions selectedFavoriteTeam = Settings.SelectedTeam;
            if (selectedFavoriteTeam != null)
            {
                _logger.Debug("Selected Team '" + selectedFavoriteTeam.OptionName + "' (" + selectedFavoriteTeam.OptionID + ") as favorite team.");

                bool favoriteTeamIsSet = false;
                // & binds tighter than &&, so this is (user not null & name not null) && names
                // equal; when the user is null the name comparison is never evaluated.
                if (Settings.CurrentUser != null & selectedFavoriteTeam.OptionName != null && Settings.CurrentUser.MyTeam == selectedFavoriteTeam.OptionName)
                {
                    _logger.Debug("Selected Team '" + Settings.CurrentUser.MyTeam + "' is already favorite team of current user. No need to save.");
                    favoriteTeamIsSet = true;
                }
                else
                {
                    bool setFavoriteTeam = false;
                    // A team with an empty OptionID means no team, so the favorite is cleared
                    // instead of set.
                    if (selectedFavoriteTeam.OptionID != Guid.Empty)
                    {
                        setFavoriteTeam = await App.dbConnectionManager.AddOptionToUserAsync(selectedFavoriteTeam.OptionID, true, false);
                    }
                    else
                    {
                        setFavoriteTeam = await App.dbConnectionManager.AddOptionToUserAsync("ClearFavoriteTeam");
                    }
                    if (setFavoriteTeam)
                    {
                        _logger.Debug("Successfully saved Team '" + selectedFavoriteTeam.OptionName + "' (" + selectedFavoriteTeam.OptionID + ") as favorite team.");

                        if (Settings.IsInOnboardingProcess)
                        {
                            General.TrackEvent("User selected favorite team during registration.");
                            DependencyService.Get<IFirebaseAnalyticsService>()?.LogEvent("lannevia_onboarding_team_selected");
                        }
                        else
                        {
                            General.TrackEvent("User selected favorite team from userprofile.");
                        }
                        // After a successful save, the answer-page tab setting is reloaded from
                        // the configuration.
                        Settings.ShowMyTeamTabOnAnswerPage = await ConfigValues.ShowMyTeamTabOnAnswerPageAsync();
                        favoriteTeamIsSet = true;
                    }
                    else
                    {
                        _logger.Debug("Error saving selected Team '" + selectedFavoriteTeam.OptionName + "' (" + selectedFavoriteTeam.OptionID + ") as favorite team.");

                        General.TrackEvent("Club can't be saved during registration.");
                    }
                }

                // Outside onboarding the team picker is a modal popup, so it is closed after
                // saving; inside onboarding nothing is popped.
                if(favoriteTeamIsSet)
                {
                    if (!Settings.IsInOnboardingProcess)
                    {
                        _logger.Debug("Favorite Team Selection Page is opened as popup so close popup now.");
                        await Navigation.PopModalAsync();
                    }
                    else
                    {
                        _logger.Debug("Favorite Team Selection Page is part of Onboarding Carousel so switch to next page.");
                    }
                }

            }
            else
            {
                _logger.Debug("No team is selected");
            }
        }

        private async void LoginButton_Clicked(object sender, EventArgs e)
        {
            _logger.Debug("Open login clicked");

            pinPageShown = true;
            // The login page is wrapped in a NavigationPage with white bar text, like the pin
            // page.
            await Navigation.PushModalAsync(new NavigationPage(new LoginPage()) { BarTextColor = Color.White });
        }
    }
}
