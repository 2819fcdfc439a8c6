/*
 * Runs a three-step onboarding carousel (age verification, favorite team, user name) as a
 * CarouselPage whose hardware back button is disabled. On its first appearance it reports a crash
 * from the previous session once, refreshes the configuration table, builds the pages and picks a
 * start page from saved settings, then loads the current user from the local database or registers
 * one. Both manual page changes and SwipeToNextPage send the user back to the first page while age
 * verification is unconfirmed. Shared state lives in the static Settings and
 * App.dbConnectionManager. FinishedOnboardingAsync clears the onboarding flag and swaps the
 * application's main page.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LanneVia.Helpers;

using NLog;
using Microsoft.AppCenter.Crashes;
using Plugin.DeviceInfo;
using Acr.UserDialogs;
using LanneVia.Interfaces;

namespace LanneVia.Views.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnboardingCarouselNewPage : CarouselPage
    {
        readonly ILogger _logger;
        /// <summary>
        /// Guards the one-time setup in OnAppearing; that method can run each time the page is
        /// shown again, and without this flag the pages would be added to Children a second time.
        /// </summary>
        bool _isFirstStart = true;

        public OnboardingCarouselNewPage(ILogger logger)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            _logger = logger;
            _logger.Debug("Initialized OnboardingCarouselPage.");
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back button, so the user cannot leave onboarding this
            // way.
            return true;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            _logger.Debug("Onboarding Carousel OnAppearing Start.");
            if (!Settings.CheckedForCrashInLastSession)
            {
                // The flag is set before the first await, so a second call that arrives while the
                // crash check is still pending skips the check.
                Settings.CheckedForCrashInLastSession = true;
                bool didAppCrashed = await Crashes.HasCrashedInLastSessionAsync();
                _logger.Debug($"App crashed in last session: {didAppCrashed}.");
                if (didAppCrashed)
                {
                    try
                    {
                        // Storing the report and logging it share one try block; if either fails,
                        // the exception is tracked and the log files are still zipped and sent
                        // below.
                        ErrorReport lastCrashReport = await Crashes.GetLastSessionCrashReportAsync();
                        await App.dbConnectionManager.SendCrashReport(lastCrashReport);
                        _logger.Info($"The following crash was detected by AppCenter at {lastCrashReport.AppErrorTime} ({lastCrashReport.Id}):");
                        _logger.Warn(lastCrashReport.StackTrace ?? "");
                    }
                    catch (Exception ex)
                    {
                        General.TrackException("Error storing onboarding crash report in internal database.", ex);
                    }
                    if (await General.ZipAndSendLogFilesAsync("Fehler beim Onboarding", "Onboarding"))
                        _logger.Info("Logfiles have been sent to server.");
                    else
                        _logger.Warn("Logfiles were not sent to server.");
                }
            }
            if (_isFirstStart)
            {
                // Cleared before any await so an overlapping appearance cannot repeat the setup.
                _isFirstStart = false;
                _logger.Debug("Starting OnAppearing on Onboarding Carousel Page");

                // Analytics
                if (Settings.AppStartCounter <= 1)
                    General.TrackEvent("First start after installation during onboarding.");

                // Update AppSettings
                await General.updateTableAsync(General.UpdateRequests.Configuration, true, true);

                // Add Pages
                await AddCarouselPages();

                // Get User Object once for Onboarding process (Until Finished)
                if (Settings.CurrentUser == null)
                {
                    // AddCarouselPages has already run at this point, so on a session where the
                    // user was not yet loaded, its start-page choice saw a null CurrentUser.
                    _logger.Debug("Get Info about current user from local database.");
                    Settings.CurrentUser = await App.dbConnectionManager.GetCurrentUserAsync();
                    _logger.Debug(Settings.CurrentUser == null ? "No info about current user found in local database." : $"Found local user '{Settings.CurrentUser.UserID.ToString()}' (Name: '{Settings.CurrentUser.Name}') in database.");
                }

                // Still null after the database lookup means this device has no stored user, so
                // one is registered or logged in on the server.
                if (Settings.CurrentUser == null) // Not in DB, need to create
                {
                    _logger.Debug("Registering new LanneVia User.");
                    await RegisterUserForFirstUsage();

                    _logger.Debug($"New User ID '{Settings.UserGUID.ToString()}' has been registered.");
                    General.TrackEvent("New User ID registered during onboarding");

                    _logger.Debug("As UserOptions are retrieved now, set teams list in Favorite Team Selection Page.");
                    // Index 1 is the favorite team page because AddCarouselPages adds the pages in
                    // a fixed order. It is loaded again because the user options only become
                    // available after registration.
                    await (Children[1] as FavoriteTeamSelectionPage).SetDataAsync();
                }
            }
            else
            {
                _logger.Debug("Do not run OnAppearing on OnboardingCarouselPage because it's not the first start.");
            }

            _logger.Debug("Onboarding Carousel OnAppearing End.");
        }

        protected override async void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            _logger.Debug("Onboarding Carousel PageChanged.");

            // IndexOf yields -1 if CurrentPage is not among Children, which lands in the default
            // branch.
            int newCurrentPage = Children.IndexOf(CurrentPage);
            switch (newCurrentPage)
            {
                case 0:
                    _logger.Debug("Swiped to Page 0: Age Verification.");
                    break;
                case 1:
                    _logger.Debug("Swiped to Page 1: Favorite Team.");
                    break;
                case 2:
                    _logger.Debug("Swiped to Page 2: Input Name.");
                    break;
                default:
                    _logger.Warn($"Swiped to page {newCurrentPage} but this page number is unknown....?");
                    break;
            }

            // Any page past the first is refused until age and policies are confirmed. Setting
            // CurrentPage to page 0 re-enters this method with index 0, where the check does not
            // fire again.
            if (!Settings.HasConfirmedAgeVerification && newCurrentPage > 0)
            {
                _logger.Debug("User has not confirmed Age & Policies so return to first page.");
                CurrentPage = Children[0];
                General.TrackEvent("User swiped to next page without confirming Age and Policies during onboarding. Show Info.");
                await UserDialogs.Instance.AlertAsync("Du musst der Datenschutzerklärung und den Nutzungsbedingungen zustimmen wenn Du die App benutzen möchtest.", "Zustimmung erforderlich");
            }
        }

        /// <summary>
        /// Tries to auto swipe to the next page of the carousel.
        /// </summary>
        /// <returns>True if page has been switched, false otherweise.</returns>
        public bool SwipeToNextPage()
        {
            bool hasBeenSwiped = false;

            // The next index is derived from the current one. Example: with three children, from
            // index 1 the next index 2 is below 3 and the swipe happens. From index 2, the next
            // index 3 is not below 3, so it returns false.
            int currentPageIndex = Children.IndexOf(CurrentPage);
            _logger.Debug($"Auto-Swipe to next page from current page: {currentPageIndex}.");
            if (!Settings.HasConfirmedAgeVerification)
            {
                _logger.Debug("User has not confirmed Age & Policies so return to first page.");
                // The carousel moves to the first page here, but the method still reports false.
                CurrentPage = Children[0];
            }
            else
            {
                int nextPageIndex = currentPageIndex + 1;
                if (Children.Count > nextPageIndex)
                {
                    _logger.Debug($"Auto-Swipe to page {nextPageIndex} now.");
                    CurrentPage = Children[nextPageIndex];
                    hasBeenSwiped = true;
                }
                else
                {
                    _logger.Debug($"Carousel only has {Children.Count} Pages so could not swipe further.");
                }
            }

            return hasBeenSwiped;
        }

        /// <summary>
        /// Adds all Pages to the carousel and sets the current page to start from, depending on which onboarding step has already been done.
        /// </summary>
        async Task AddCarouselPages()
        {
            _logger.Debug("Adding AgeVerification Page to Carousel.");
            // The order of these three additions fixes the indices 0, 1 and 2 that
            // OnCurrentPageChanged, SwipeToNextPage and OnAppearing depend on.
            Children.Add(new AgeVerificationPage());

            _logger.Debug("Adding Favorite Team Selection Page to Carousel.");
            FavoriteTeamSelectionPage favTeamSelectionPage = new FavoriteTeamSelectionPage();
            // The team list is loaded before the page is added, so a favorite team saved earlier
            // is already selected when the page shows.
            await favTeamSelectionPage.SetDataAsync(); // Get all teams and select if favorite team was selected already
            Children.Add(favTeamSelectionPage);

            _logger.Debug("Adding User Name Input Page to Carousel.");
            Children.Add(new UserNameInputPage());

            // Resumes at the furthest step already done. Confirmed age plus a non-empty MyTeam
            // starts at page 2, confirmed age alone at page 1, and otherwise the carousel stays on
            // the first page. A null CurrentUser counts as having no team.
            if (Settings.HasConfirmedAgeVerification)
            {
                _logger.Debug("User has already confirmed age verification so start at second page.");
                CurrentPage = Children[1];

                if (!string.IsNullOrEmpty(Settings.CurrentUser?.MyTeam))
                {
                    _logger.Debug("User has already favorite team so start at third page.");
                    CurrentPage = Children[2];
                }
            }
        }

        async Task RegisterUserForFirstUsage()
        {
            _logger.Debug("Register User for first usage.");
            // Guid.Empty signals a failed anonymous registration.
            Guid newUserGUID = await App.dbConnectionManager.RegisterUserAnonymous();

            if (newUserGUID == Guid.Empty)
            {
                _logger.Debug("Could not register new user. Maybe anonymous Login was already done on this device id?");
                General.TrackDebugEvent("Could not register new user during onboarding. Maybe anonymous Login was already done on this device id?");
                // The fallback is a login without an explicit ID, and its result is again checked
                // against Guid.Empty.
                newUserGUID = await App.dbConnectionManager.LoginUser();
                if (newUserGUID == Guid.Empty)
                {
                    General.TrackEvent("Could not register new user during onboarding.");

                    _logger.Debug("Could not find existing user for device id " + CrossDeviceInfo.Current.Id + " on server....??");
                    General.TrackDebugEvent("Could not find existing user during onboarding for device id " + CrossDeviceInfo.Current.Id + " on server....??");

                    // Both attempts failed. The offline page is shown modally, and returning here
                    // skips the user options refresh.
                    await Navigation.PushModalAsync(new OfflinePage());
                    return;
                }
                else
                {
                    _logger.Debug("Login was successfull. User ID is '" + newUserGUID.ToString() + "'.");
                    General.TrackDebugEvent("Login was successful during onboarding. User ID is '" + newUserGUID.ToString() + "'.");
                    Settings.UserGUID = newUserGUID;
                }
            }
            else
            {
                _logger.Debug("New user registered successfully. User ID is '" + newUserGUID.ToString() + "'.");
                General.TrackDebugEvent("New user registered successfully during onboarding. User ID is '" + newUserGUID.ToString() + "'.");
                Settings.UserGUID = newUserGUID;
                // The returned ID is discarded; the call only stores the new user ID in the local
                // database.
                _ = await App.dbConnectionManager.LoginUser(newUserGUID); // Update UserId in Local DB
            }

            // The user options refresh can also fail and show the offline page. Either way,
            // control returns to OnAppearing, which goes on to log the ID and reload the team
            // page.
            if (!await General.updateTableAsync(General.UpdateRequests.UserOptions, true, false, false))
            {
                _logger.Debug("Table was not updated");
                await Navigation.PushModalAsync(new OfflinePage());
            }
        }

        public async Task FinishedOnboardingAsync()
        {
            _logger.Debug("Close Onboarding and go to inbox.");

            // Cleared first, so the onboarding state is already off when the root page replaces
            // this carousel.
            Settings.IsInOnboardingProcess = false;

            // Track Onboarding completed
            General.TrackEvent("Onboarding completed.");
            // The null-conditional skips the analytics event when no IFirebaseAnalyticsService
            // implementation is registered with the DependencyService.
            DependencyService.Get<IFirebaseAnalyticsService>()?.LogEvent("lannevia_onboarding_completed");

            App.dbConnectionManager.RegisterAtNotificationHub();

            _logger.Debug("Switch to default Rootpage.");
            // Assigning MainPage replaces this carousel and its navigation stack with a new
            // NavigationPage around RootPage.
            Application.Current.MainPage = new NavigationPage(new RootPage())
            {
                BarTextColor = Color.White,
            };
        }
    }
}
