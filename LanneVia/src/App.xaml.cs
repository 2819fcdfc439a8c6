/*
 * Sets up and runs the app's lifetime. The constructor opens the database through a static
 * ConnectionManager and updates the persisted Settings for this start: version, device id, daily
 * retention events and per-session resets. It starts a version check and a server login without
 * waiting for either, derives the inbox tile height from the screen, and shows the registration
 * page or a NavigationPage rooted at RootPage. OnStart, OnSleep and OnResume share onSleepAt and
 * Settings.IsAppInForeground to decide what to reload after time away. HandlePushReceivedAsync
 * routes push data by its "type" key and sets isFromPushTap, which OnResume reads to skip its own
 * refresh; the quiz helpers pick a promo-code page or a quiz carousel with rankings and sponsors.
 */
using Acr.UserDialogs;
using LanneVia.Data;
using LanneVia.Helpers;
using LanneVia.Interfaces;
using LanneVia.Views;
using LanneVia.Views.Inbox;
using LanneVia.Views.Onboarding;
using LanneVia.Views.Quiz;
using LanneVia.Views.Static;
using LanneVia.Views.UserProfile;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LanneVia
{
    public partial class App : Application
    {
        /// <summary>
        /// Static so any page can read the display values without a reference to App. All of them
        /// start at 0, and only InboxTileHeight is given a value in this class, once, in the
        /// constructor.
        /// </summary>
        public static double DisplayScreenWidth = 0;
        public static double DisplayScreenHeight = 0;
        public static double DisplayScaleFactor = 0;
        public static int InboxTileHeight = 0;
        /// <summary>
        /// Inputs to the inbox tile height formula in the constructor: the base plus the factor
        /// scaled by the screen's height-to-width ratio.
        /// </summary>
        private const int inboxTileHeightFactor = 85;
        private const int inboxTileBase = 130;

        /// <summary>
        /// One NLog logger for the whole class. The static methods use it as well.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Static so the static GetQuestionsForCarousel and other code can reach the database. It
        /// is assigned only in the constructor, so it stays null until the first App is built.
        /// </summary>
        public static ConnectionManager dbConnectionManager { get; private set; }
        /// <summary>
        /// Written in OnSleep and read in OnResume to measure time in the background. While it
        /// still holds MinValue, for example on a resume without an earlier sleep, MinValue plus
        /// one or thirty minutes is always earlier than now, so both time-based resets in OnResume
        /// run.
        /// </summary>
        private DateTime onSleepAt = DateTime.MinValue;

        /// <summary>
        /// True only while HandlePushReceivedAsync is handling a push that came from a tap. It is
        /// reset at the end of that method, and OnResume checks it to avoid reloading the root page
        /// over the page the push handler is opening.
        /// </summary>
        private bool isFromPushTap = false;

        /// <summary>
        /// The order of steps matters: the connection manager must exist before the current user is
        /// loaded, before the login and before the database path is logged. MainPage is assigned
        /// only at the very end.
        /// </summary>
        public App(string dbPath)
        {
            InitializeComponent();
            dbConnectionManager = new ConnectionManager(dbPath);

            // The stored version is compared with the version literal. On a mismatch the new value
            // is saved and the flag forces a server login below. For example, a stored "6.1.0"
            // makes isNewAppVersion true, so the call is Login(true).
            bool isNewAppVersion = Settings.CurrentAppVersion != "6.2.0";
            if (isNewAppVersion)
            {
                Settings.CurrentAppVersion = "6.2.0";
            }

            Logger.Info("\n\n\nStarting application " + Settings.CurrentAppVersion + " for current user '" + Settings.UserGUID.ToString() + "'.");

            // Guid.Empty marks a device id that was never generated. A new GUID is created once
            // and kept in Settings for later starts.
            if (Settings.LanneViaDeviceID == Guid.Empty)
            {
                Settings.LanneViaDeviceID = Guid.NewGuid();
                Logger.Info("LanneVia Unique Device ID was empty. Is now set to '" + Settings.LanneViaDeviceID.ToString() + "'.");
                General.TrackDebugEvent("LanneVia Unique Device ID was empty. Is now set to '" + Settings.LanneViaDeviceID.ToString() + "'.");
            }
            else
            {
                Logger.Info("LanneVia Unique Device ID is already set correct: '" + Settings.LanneViaDeviceID.ToString() + "'.");
                General.TrackDebugEvent("LanneVia Unique Device ID is already set correct: '" + Settings.LanneViaDeviceID.ToString() + "'.");
            }

            // Null when no user is stored locally, for example on a first start before
            // registration. Later code only logs about this case.
            Settings.CurrentUser = dbConnectionManager.GetCurrentUser();

            if (Settings.CurrentUser == null)
            {
                Logger.Debug("No username found in settings yet. Is it a new user?");
            }
            else
            {
                Logger.Info("Current Username: '" + Settings.CurrentUser.Name + "'");
            }


            // Runs only on the first start of a new local calendar day, and not at all while
            // LastApplicationStart still holds Settings.MinDate. This block neither reads nor
            // writes LastApplicationStart itself.
            if (Settings.LastApplicationStart.Date != DateTime.Now.Date)
            {
                if (Settings.LastApplicationStart.Date != Settings.MinDate.Date)
                {
                    // Reset to false once per new day, together with AddRetrievalDays below.
                    Settings.HousekeepingJobsDone = false;
                    if (Settings.AddRetrievalDays > 0)
                    {
                        Logger.Debug($"Clear AddRetrievalDays (was {Settings.AddRetrievalDays}) because " +
                                    $"last application start date was {Settings.LastApplicationStart.Date}.");
                        Settings.AddRetrievalDays = 0;
                    }

                    if (!Settings.HasRetention2ndDay)
                    {
                        // Compares only the day of the year. For example, a first start on day 40
                        // and a start on day 41 of the same year fire the event. The
                        // HasRetention2ndDay flag makes it fire once.
                        if (Settings.FirstApplicationStart.DayOfYear < DateTime.Now.DayOfYear)
                        {
                            General.TrackEvent("Retention2ndDay");
                            DependencyService.Get<IFirebaseAnalyticsService>()?.LogEvent("lannevia_retention_second_day");
                            Settings.HasRetention2ndDay = true;
                        }
                    }

                    if (!Settings.HasRetention2ndWeek)
                    {
                        // Compares full timestamps: the event fires on the first new-day start
                        // more than seven days after the first start. For example, a first start
                        // on the 1st at 10:00 fires on any later new-day start after the 8th at
                        // 10:00. It is recorded once through HasRetention2ndWeek.
                        if (Settings.FirstApplicationStart.AddDays(7) < DateTime.Now)
                        {
                            General.TrackEvent("Retention2ndWeek");
                            DependencyService.Get<IFirebaseAnalyticsService>()?.LogEvent("lannevia_retention_second_week");
                            Settings.HasRetention2ndWeek = true;
                        }
                    }
                }
            }

            Settings.ShowLatestCommentsFromFriends = true;

            // The counter is incremented on every construction. HandleQuiz therefore reads 1 as
            // the first launch.
            Settings.AppStartCounter = Settings.AppStartCounter + 1;
            Settings.CurrentApplicationStart = DateTime.UtcNow;
            // These values are reset on each start, so downloads, the last question and the quiz
            // block counter from the previous session are never carried over.
            Settings.OngoingDownloads = new List<string>();
            Settings.LastQuestionID = string.Empty;
            Settings.AppLastQuestionIDChangeQuiz = string.Empty;
            Settings.AppMax20QuestionBlockCount = 1;
            Logger.Debug($"Appstarts: {Settings.AppStartCounter}.");

            // The selected tab survives a restart only if it changed within the last minute in
            // UTC. For example, a change 30 seconds ago is kept, and one two minutes ago clears
            // it.
            if (Settings.SelectedTabChangeDate < DateTime.UtcNow.AddMinutes(-1))
            {
                Settings.SelectedTab = string.Empty;
            }
            Settings.SelectedTabResultSort = "popular";

            Settings.CheckedForCrashInLastSession = false;

            // The task is discarded, so the constructor does not wait. The version check and any
            // page it pushes complete later, alongside the rest of startup.
            _ = IsVersionAllowed();

            // Login is async void, so the constructor continues at once. A new app version forces
            // the login even if the last one was recent.
            Login(isNewAppVersion);

            DisplayInfo mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            Logger.Debug($"Screen Size Height: {mainDisplayInfo.Height} px. Width: {mainDisplayInfo.Width} px. " +
                         $"Density: {mainDisplayInfo.Density}. ");
            // Height and Width are doubles, so the ratio is floating point and the cast truncates
            // the scaled part. For example, 1920 by 1080 px gives 130 + (int)(163200 / 1080) = 130
            // + 151 = 281.
            InboxTileHeight = inboxTileBase + (int)(mainDisplayInfo.Height * inboxTileHeightFactor / mainDisplayInfo.Width);
            Logger.Debug($"Set Inbox Tile Height to {InboxTileHeight}.");

            Logger.Debug("Database location: " + dbConnectionManager.PathToDb());

            Logger.Debug($"DeviceID: {Plugin.DeviceInfo.CrossDeviceInfo.Current.Id}; Platform: {Plugin.DeviceInfo.CrossDeviceInfo.Current.Platform}; " +
                         $"Model: {Plugin.DeviceInfo.CrossDeviceInfo.Current.Model}; Local time: {new DateTimeOffset(DateTime.Now).ToString()}");

            Logger.Debug("Connected: " + Plugin.Connectivity.CrossConnectivity.Current.IsConnected.ToString() +
                         "; Connections: " + string.Join(",", Plugin.Connectivity.CrossConnectivity.Current.ConnectionTypes.ToArray()) +
                         "; Bandwidths: " + string.Join(",", Plugin.Connectivity.CrossConnectivity.Current.Bandwidths) + " bps");

            // The notifications service is read through DependencyService and its registration
            // state is only logged here.
            Logger.Debug($"Push notifications enabled: {DependencyService.Get<Helpers.INotificationsService>().registeredForNotifications()}");

            // Theme and log level are applied before the first page is created.
            General.SetTheme();
            General.SetLogLevel();

            // During onboarding the root is a bare RegistrationPage. Otherwise it is a
            // NavigationPage whose first stack entry is RootPage, which OnSleep, OnResume and the
            // push handler rely on when they look for NavigationStack[0] or for modal pages.
            if (Settings.IsInOnboardingProcess)
            {
                Logger.Info("User is in registration process.");
                MainPage = new RegistrationPage();
            }
            else
            {
                Logger.Info("Registration process is already completed.");

                MainPage = new NavigationPage(new RootPage())
                {
                    BarTextColor = Color.White
                };
            }
        }

        /// <summary>
        /// Checks the version twice at most. If the first check fails, the config values are
        /// fetched from the server and the check runs again. If it still fails, a modal
        /// AppOutdatedPage is shown when online and an OfflinePage when offline. The result is
        /// returned, but the callers in this class discard it.
        /// </summary>
        private async Task<bool> IsVersionAllowed()
        {
            bool isAllowed = await ConfigValues.IsVersionAllowedAsync();
            if (isAllowed)
            {
                Logger.Debug("Current app version '" + Settings.CurrentAppVersion + "' is a valid version.");
                General.TrackDebugEvent("Current app version '" + Settings.CurrentAppVersion + "' is a valid version.");
            }
            else
            {
                Logger.Debug("Current app version '" + Settings.CurrentAppVersion + "' is NOT a valid version.");
                General.TrackDebugEvent("Current app version '" + Settings.CurrentAppVersion + "' is NOT a valid version.");

                // Current app version is not a valid anymore. Retrieve latest config-table data and check again.
                await dbConnectionManager.RetrieveAllConfigValuesAsync();
                Logger.Debug("Retrieved latest config data from Server.");
                General.TrackDebugEvent("Retrieved latest config data from Server.");

                // This second check runs against the config values just fetched from the server.
                isAllowed = await ConfigValues.IsVersionAllowedAsync();
                if (isAllowed)
                {
                    Logger.Debug("Current app version '" + Settings.CurrentAppVersion + "' is a valid version.");
                    General.TrackDebugEvent("Current app version '" + Settings.CurrentAppVersion + "' is a valid version.");
                }
                else
                {
                    Logger.Debug("Current app version '" + Settings.CurrentAppVersion + "' is still NOT a valid version.");
                    General.TrackEvent("Current " + Xamarin.Forms.Device.RuntimePlatform + " app version '" + Settings.CurrentAppVersion + "' is not valid anymore.");

                    if (await ConnectivityCheck.IsConnectedAsync(true))
                    {
                        await MainPage.Navigation.PushModalAsync(new AppOutdatedPage());
                    }
                    else
                    {
                        await MainPage.Navigation.PushModalAsync(new OfflinePage());
                    }
                }
            }
            return (isAllowed);
        }

        /// <summary>
        /// Contacts the server only when Settings.isUpdateNecessary reports that LastLoginOnServer
        /// is older than the given 30, or when force is set, and only when a non-empty UserGUID is
        /// stored. An empty id from the server only gets logged. A different id logs the user out
        /// and shows an alert asking them to sign in again.
        /// </summary>
        private async void Login(bool force = false)
        {
            if (Settings.isUpdateNecessary(Settings.LastLoginOnServer, 30) | force)
            {
                if (Settings.UserGUID != Guid.Empty)
                {
                    Logger.Debug("It's necessary to login user to server because last login is more than 30 minutes ago.");
                    General.TrackDebugEvent("It's necessary to login user to server because last login is more than 30 minutes ago.");
                    Guid loggedInUserId = await dbConnectionManager.LoginUser(Settings.UserGUID);

                    if (loggedInUserId == Guid.Empty)
                    {
                        Logger.Debug("Server did not return a user id. It's initial start of the app and user has to login or decide to stay anonymous.");
                        General.TrackDebugEvent("Server did not return a user id. It's initial start of the app and user has to login or decide to stay anonymous.");
                    }
                    else
                    {
                        // The server accepted a different user than the one stored locally. The
                        // local session is cleared with LogOut before the alert, so the user has
                        // to sign in again.
                        if (loggedInUserId != Settings.UserGUID)
                        {
                            General.TrackEvent("Server returned another user id '" + loggedInUserId.ToString() + "' than currently stored locally '" + Settings.UserGUID.ToString() + "'....?");
                            await dbConnectionManager.LogOut();
                            await UserDialogs.Instance.AlertAsync("Leider ist bei Ihrer Anmeldung am Server etwas schiefgegangen, das tut uns leid :-( Bitte melde dich neu an.", "Login fehlgeschlagen", "OK");
                        }
                        else
                        {
                            Logger.Debug("Login was successfull.");
                            General.TrackDebugEvent("Login was successfull.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks the app as being in the foreground and clears the iOS badge. It then starts App
        /// Center with Analytics and Crashes, tags it with a custom property and sets a few values
        /// from ConfigValues. Install-id checks, the configuration refresh and the user id run in a
        /// background task that OnStart does not wait for.
        /// </summary>
        protected override void OnStart()
        {
            Settings.IsAppInForeground = true;

            if (Device.RuntimePlatform == "iOS")
            {
                DependencyService.Get<Helpers.INotificationsService>().ResetBadge();
            }

            // Handle when your app starts
            AppCenter.LogLevel = Microsoft.AppCenter.LogLevel.Warn;
            // Both branches start App Center with the same secret string and the same two
            // services.
            if (Settings.IsInOnboardingProcess)
            {
                AppCenter.Start("android=<android-app-secret>;ios=<ios-app-secret>;", typeof(Analytics), typeof(Crashes));
            }
            else
            {
                AppCenter.Start("android=<android-app-secret>;ios=<ios-app-secret>;",
                    typeof(Analytics),
                    typeof(Crashes)
                    );
            }


            // The "questioninfo" custom property is taken from ConfigValues.PushQuestionInfo and
            // set after AppCenter.Start.
            CustomProperties props = new CustomProperties();
            props.Set("questioninfo", ConfigValues.PushQuestionInfo());
            AppCenter.SetCustomProperties(props);


            // Runs off the UI thread, and OnStart does not wait for it. The Settings values read
            // from ConfigValues after this block are therefore read before this task's
            // configuration refresh finishes.
            Task.Run(async () =>
            {
                // Check whether new Installation so that refresh data from server.
                Guid? installationId = await AppCenter.GetInstallIdAsync();
                Logger.Debug("InstallationId: " + installationId?.ToString());
                // Compares only when both ids are known. A stored empty InstallationId never
                // triggers a logout; it takes the first known id instead.
                if (installationId != null && Settings.InstallationId != Guid.Empty)
                {
                    // A known stored id that differs from App Center's id is treated as a new
                    // installation. The user is logged out, the new id is stored and the app goes
                    // back to registration. For example, stored A and reported B leads to a
                    // logout, and the next start sees B on both sides.
                    if (Settings.InstallationId != installationId)
                    {
                        Logger.Debug($"InstallationId is updated '{Settings.InstallationId}' vs. '{installationId}'. Logout.");
                        await dbConnectionManager.LogOut();
                        Settings.InstallationId = (Guid)installationId;
                        // MainPage is replaced through BeginInvokeOnMainThread because this code
                        // runs inside Task.Run.
                        Device.BeginInvokeOnMainThread(() => { MainPage = null; MainPage = new RegistrationPage(); });
                    }
                }
                else if (installationId != null)
                    Settings.InstallationId = (Guid)installationId;
                // Configuration data is refreshed after the install-id check, on every start.
                await General.updateTableAsync(General.UpdateRequests.Configuration, false, false, false);

                // The App Center user id is set after any logout above, so it reflects whatever
                // UserGUID holds at that moment.
                AppCenter.SetUserId(Settings.UserGUID.ToString());
                var isEnabled = await AppCenter.IsEnabledAsync();
                Logger.Debug("AppCenter is enabled: " + isEnabled + ".");
            });


            // Membership and the minimum top-question priority are copied into Settings from
            // ConfigValues. The transfer error count restarts at 0.
            Settings.IsLanneViaMember = ConfigValues.IsLanneViaMember();
            Settings.PrioMinTopQuestions = ConfigValues.GetPrioMinTopQuestions();
            Settings.TransferErrors = 0;

            General.TrackEvent("Starting App.");
        }

        /// <summary>
        /// Records when the app went to the background in onSleepAt and marks it as not in the
        /// foreground. If a QuestionCommentsPage is the top modal, its isOpen flag is cleared;
        /// OnResume sets it back and refreshes the page.
        /// </summary>
        protected override void OnSleep()
        {
            Logger.Info("App fallen asleep.");
            // Handle when your app sleeps
            Settings.IsAppInForeground = false;
            onSleepAt = DateTime.Now;

            General.TrackEvent("App fallen asleep.");

            // Skipped when the root is not a NavigationPage, for example during registration.
            if (Application.Current.MainPage is NavigationPage navigationPage)
            {
                // Only the topmost modal is checked. A comments page lower in the modal stack is
                // left unchanged.
                if (navigationPage.Navigation.ModalStack.LastOrDefault() is QuestionCommentsPage oQuestionCommentsPage)
                {
                    oQuestionCommentsPage.isOpen = false;
                }
            }
        }

        /// <summary>
        /// Logs in again when due, clears state based on how long the app slept, refreshes the root
        /// page unless a tapped push is being handled, and reopens a visible comments page.
        /// IsAppInForeground is set back to true only at the end, so it still reads false while
        /// these steps run.
        /// </summary>
        protected override void OnResume()
        {
            // Handle when your app resumes
            Logger.Info("OnResume -> Start.");

            // Not forced here, so the server is contacted only when isUpdateNecessary says the
            // last login is old enough.
            Login();

            // For example, a sleep at 10:00:00 and a resume at 10:00:40 keep LastQuestionID, while
            // a resume at 10:02 clears it.
            if (onSleepAt.AddMinutes(1) < DateTime.Now)
            {
                Settings.LastQuestionID = string.Empty;
            }

            // After more than 30 minutes away the version is checked again without waiting, and
            // RootPage switches to the Questions tab.
            if (onSleepAt.AddMinutes(30) < DateTime.Now)
            {
                _ = IsVersionAllowed();

                if (Application.Current.MainPage is NavigationPage navigationPage)
                {
                    // Reached only when the root is a NavigationPage whose first stack entry is
                    // RootPage.
                    if (navigationPage.Navigation.NavigationStack[0] is RootPage rootPage)
                    {
                        rootPage.SetActiveTab(RootPage.activeTab.Questions, false);
                    }
                }
            }

            if (Device.RuntimePlatform == "iOS")
            {
                DependencyService.Get<Helpers.INotificationsService>().ResetBadge();
            }

            // During registration there is no RootPage to refresh, so only a log entry is written.
            if (Settings.IsInOnboardingProcess)
            {
                Logger.Debug("Resumed during registration process. Do not reload data from server.");
            }
            else
            {
                General.TrackEvent("App resumed.");

                // isFromPushTap is true only while HandlePushReceivedAsync is running for a tap.
                // In that case the root refresh is skipped so it does not compete with the page
                // the push handler is opening.
                if (!isFromPushTap)
                {
                    if (Application.Current.MainPage is NavigationPage navigationPage)
                    {
                        if (navigationPage.Navigation.NavigationStack[0] is RootPage rootPage)
                        {
                            rootPage.RefreshOnAppearing();
                        }
                    }
                }
            }

            if (Application.Current.MainPage is NavigationPage navigationPage2)
            {
                // Undoes what OnSleep did for the top comments modal. The comments reload starts
                // without being awaited.
                if (navigationPage2.Navigation.ModalStack.LastOrDefault() is QuestionCommentsPage questionCommentsPage)
                {
                    questionCommentsPage.isOpen = true;
                    _ = questionCommentsPage.RefreshCommentsAsync();
                }
            }

            // Transfer errors are reset on each resume as well as in OnStart.
            Settings.IsAppInForeground = true;
            Settings.TransferErrors = 0;

            Logger.Info("OnResume -> End.");
            General.TrackDebugEvent("OnResume -> End.");
        }

        /// <summary>
        /// Logs the custom data and reads the type, id, news_date and anh_id keys. Outside
        /// registration it switches on the type. For a tap it clears all modals, pops to root,
        /// pushes a placeholder PushPage, refreshes tables, opens the target page and then removes
        /// the placeholder. Without a tap it only refreshes tables. Tapped pushes that carry a
        /// news_date are then marked as read.
        /// </summary>
        public async Task HandlePushReceivedAsync(IDictionary<string, string> notificationData, bool fromTap)
        {
            Logger.Info("HandlePushReceived -> Start.");

            Logger.Info($"Push from Tap: {fromTap}");
            // Both flags are evaluated, and true here means a second tapped push arrived while an
            // earlier tapped one was still being handled, because the flag is reset only at the
            // end of this method.
            if (isFromPushTap & fromTap)
            {
                General.TrackDebugEvent("Error opened app after push twice.");
            }
            isFromPushTap = fromTap;

            // Builds one tab-indented line per key. For example, {type: comment, id: X} gives
            // "\n\tCustom data:\n\t\ttype : comment\n\t\tid : X\n".
            string logDetail = "";
            if (notificationData != null)
            {
                logDetail += "\n\tCustom data:\n";
                foreach (string key in notificationData.Keys)
                {
                    logDetail += "\t\t" + key + " : " + notificationData[key] + "\n";
                }
            }
            Logger.Debug(logDetail);
            Logger.Debug($"App is running in foreground: {Settings.IsAppInForeground}.");

            // A push without custom data is read as one with none of the keys below.
            notificationData = notificationData ?? new Dictionary<string, string>();

            // A missing "type" leaves type null. A null type matches no case of the switch, so
            // only the news-read step below can still run.
            notificationData.TryGetValue("type", out string type);

            // Extract id from notificationData
            Guid id = getGuidFromPushCustomData(notificationData, "id");

            // Both keys are optional. news_date is used to find the news entry to mark as read,
            // and anh_id appears only in the error report when that fails.
            notificationData.TryGetValue("news_date", out string newsDateString);
            notificationData.TryGetValue("anh_id", out string anhId);

            //Open apropiate page
            if (!Settings.IsInOnboardingProcess)
            {
                // The whole routing is wrapped so that any exception is tracked and swallowed.
                // Execution then reaches the isFromPushTap reset at the end.
                try
                {
                    switch (type)

                    {
                        // On a tap the comment opens as a QuestionCommentsPage modal for the id,
                        // and news is refreshed first. Without a tap only the news table is
                        // refreshed.
                        case "comment":
                            if (fromTap)
                            {
                                Logger.Info($"Comment Id supplied by push notification: '{id}'.");
                                using (UserDialogs.Instance.Loading("Kommentar wird geöffnet..."))
                                {
                                    // Modals are popped one at a time, without animation, until
                                    // none are left, so the new target page opens on a clean
                                    // stack.
                                    while (MainPage.Navigation.ModalStack.Count > 0)
                                    {
                                        await MainPage.Navigation.PopModalAsync(false);
                                    }
                                    await MainPage.Navigation.PopToRootAsync(false);
                                    // The placeholder PushPage is shown while the tables refresh.
                                    // Each tapped branch removes it again once its target is up.
                                    PushPage oPushPage = new PushPage();
                                    await MainPage.Navigation.PushAsync(oPushPage, false);
                                    await General.updateTableAsync(General.UpdateRequests.News, true, false, true);

                                    // Pushing and removing are posted to the main thread. The
                                    // removal runs after the modal push has been awaited.
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        await MainPage.Navigation.PushModalAsync(new QuestionCommentsPage(Guid.Empty, id));
                                        // The placeholder is removed only if it is still in the
                                        // navigation stack, since other navigation may have taken
                                        // it off in the meantime.
                                        if (MainPage.Navigation.NavigationStack.Contains(oPushPage))
                                        {
                                            MainPage.Navigation.RemovePage(oPushPage);
                                        }
                                    });
                                }
                                // Tracked after the loading dialog's using block has ended.
                                General.TrackEvent($"User clicked on comment-push: '{id}'.");
                            }
                            else
                            {
                                Logger.Info($"Comment Id supplied by push notification: '{id}'.");
                                await General.updateTableAsync(General.UpdateRequests.News, true, false, false);
                            }
                            break;

                        // Refreshes questions, options and news, then looks for the id among the
                        // unanswered, priority-sorted carousel questions. A local quiz question
                        // goes to HandleQuiz and a local regular one opens the carousel. Otherwise
                        // the question is fetched from the server.
                        case "question":
                            if (fromTap)
                            {
                                Logger.Info($"Question Id supplied by push notification: '{id}'.");
                                using (UserDialogs.Instance.Loading("Frage wird geöffnet..."))
                                {
                                    while (MainPage.Navigation.ModalStack.Count > 0)
                                    {
                                        await MainPage.Navigation.PopModalAsync(false);
                                    }
                                    await MainPage.Navigation.PopToRootAsync(false);
                                    PushPage oPushPage = new PushPage();
                                    await MainPage.Navigation.PushAsync(oPushPage, false);
                                    await General.updateTableAsync(General.UpdateRequests.Questions, true, false, true);
                                    await General.updateTableAsync(General.UpdateRequests.Options, true, false, true);
                                    await General.updateTableAsync(General.UpdateRequests.News, true, false, true);
                                    // Check whether question is within 30 day range.

                                    bool isLocal = false;
                                    bool isQuiz = false;
                                    // Starts as an empty Questions object and is replaced only
                                    // when the match is a quiz question. HandleQuiz is called only
                                    // in that case.
                                    Data.Questions quiz = new Data.Questions();
                                    // Passes includeUnanswered true, includeAnswered false,
                                    // sortByPriority true and sortByPopularity false, plus the
                                    // pushed id as the current question.
                                    List<Questions> allQuestions = await GetQuestionsForCarousel(true, false, true, false, id);
                                    foreach (Questions question in allQuestions)
                                    {
                                        if (question.ID == id)
                                        {
                                            Logger.Debug("Has question local");
                                            isLocal = true;
                                            // A question counts as a quiz question only when
                                            // QuizRoundID is non-null and not Guid.Empty. The same
                                            // test is used for server-fetched questions below.
                                            if (question.QuizRoundID != null && question.QuizRoundID != Guid.Empty)
                                            {
                                                Logger.Debug("Question is quiz");
                                                isQuiz = true;
                                                quiz = question;
                                            }
                                            break;
                                        }
                                    }

                                    if (isLocal)
                                    {
                                        if (isQuiz)
                                        {
                                            // HandleQuiz is async void and is not awaited, so the
                                            // placeholder removal below runs while the quiz page
                                            // is still being opened.
                                            HandleQuiz(quiz);
                                        }
                                        else
                                        {
                                            // Opens the carousel on the pushed id with the whole
                                            // local list.
                                            await MainPage.Navigation.PushModalAsync(new QuestionCarouselPage(id, allQuestions, true, false, true, false, false, false, 0, 99999));
                                        }
                                    }
                                    else
                                    {
                                        // Not found locally, so the question is fetched from the
                                        // server. A null result opens nothing, and only the
                                        // placeholder is removed.
                                        Data.Questions question = await dbConnectionManager.RetrieveQuestionAsync(id);
                                        if (question != null)
                                        {
                                            Logger.Debug("Question '" + question.Question + "' retrieved from server.");
                                            List<QuestionOptions> allOptions = await dbConnectionManager.RetrieveQuestionOptionsAsync(question.ID);
                                            Logger.Debug($"Options found for question: {allOptions?.Count}.");
                                            List<QuestionAnswers> allAnswers = await dbConnectionManager.RetrieveQuestionAnswersAsync(question.ID);
                                            Logger.Debug($"Answers found for question: {allAnswers?.Count}.");
                                            // A page opens only when the options list is non-null
                                            // and non-empty and the answers list is non-null.
                                            // Otherwise no page opens for this push.
                                            if (allOptions != null && allOptions?.Count != 0)
                                            {
                                                if (allAnswers != null)
                                                {
                                                    if (question.QuizRoundID != null && question.QuizRoundID != Guid.Empty)
                                                    {
                                                        Logger.Debug("Question is quiz");
                                                        HandleQuiz(question);
                                                    }
                                                    else
                                                    {
                                                        var questionPage = new QuestionSinglePopupPage(question, allOptions, allAnswers);
                                                        await MainPage.Navigation.PushModalAsync(questionPage);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Runs for every outcome of the tapped question branch,
                                    // including those where no page was opened.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        if (MainPage.Navigation.NavigationStack.Contains(oPushPage))
                                        {
                                            MainPage.Navigation.RemovePage(oPushPage);
                                        }
                                    });
                                }
                                General.TrackEvent($"User clicked on question-push: '{id}'.");
                            }
                            else
                            {
                                Logger.Info($"Question Id supplied by push notification: '{id}'.");
                                await General.updateTableAsync(General.UpdateRequests.Questions, true, false, false);
                                await General.updateTableAsync(General.UpdateRequests.News, true, false, true);
                            }
                            break;

                        // On a tap the user's own id opens UserPage with the current user from the
                        // database, and any other id opens OtherUserPage. Friends and news are
                        // refreshed first.
                        case "user":
                            if (fromTap)
                            {
                                Logger.Info($"User Id supplied by push notification: '{id}'.");
                                using (UserDialogs.Instance.Loading("Profil wird geöffnet..."))
                                {
                                    while (MainPage.Navigation.ModalStack.Count > 0)
                                    {
                                        await MainPage.Navigation.PopModalAsync(false);
                                    }
                                    await MainPage.Navigation.PopToRootAsync(false);
                                    PushPage oPushPage = new PushPage();
                                    await MainPage.Navigation.PushAsync(oPushPage, false);
                                    await General.updateTableAsync(General.UpdateRequests.Friends, true, false, true);
                                    await General.updateTableAsync(General.UpdateRequests.News, true, false, true);
                                    ContentPage userPage;
                                    // When the push has no usable id, id is Guid.Empty. If the
                                    // stored UserGUID is also empty, this comparison picks the
                                    // own-profile page.
                                    if (id == Settings.UserGUID)
                                    {
                                        User currentUser = await dbConnectionManager.GetCurrentUserAsync();
                                        userPage = new UserPage(currentUser);
                                    }
                                    else
                                    {
                                        // The page is built here, before the main-thread block,
                                        // and only pushed inside it.
                                        userPage = new Views.UserProfile.OtherUserPage(id);
                                    }

                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        await MainPage.Navigation.PushModalAsync(userPage);
                                        if (MainPage.Navigation.NavigationStack.Contains(oPushPage))
                                        {
                                            MainPage.Navigation.RemovePage(oPushPage);
                                        }
                                    });
                                }
                                General.TrackEvent($"User clicked on follower-push: '{id}'.");
                            }
                            else
                            {
                                await General.updateTableAsync(General.UpdateRequests.Friends, true, false, false);
                                await General.updateTableAsync(General.UpdateRequests.News, true, false, true);
                                Logger.Info($"User Id supplied by push notification: '{id}'.");
                            }
                            break;

                        case "questions_tab":
                            if (fromTap)
                            {
                                Logger.Info($"Inbox Id supplied by push notification: '{id}'.");
                                using (UserDialogs.Instance.Loading("Fragen werden geladen..."))
                                {
                                    while (MainPage.Navigation.ModalStack.Count > 0)
                                    {
                                        await MainPage.Navigation.PopModalAsync(false);
                                    }
                                    await MainPage.Navigation.PopToRootAsync(false);
                                    PushPage oPushPage = new PushPage();
                                    await MainPage.Navigation.PushAsync(oPushPage, false);
                                    await General.updateTableAsync(General.UpdateRequests.Questions, true, false, true);
                                    await General.updateTableAsync(General.UpdateRequests.News, true, false, true);

                                    // The questions tab opens no modal. It records the tab and the
                                    // question to scroll to in Settings and shows the tab on the
                                    // running root page.
                                    Settings.SelectedTab = RootPage.activeTab.Questions.ToString();
                                    // Holds Guid.Empty when the push had no usable id.
                                    Settings.QuestionIdToScroll = id;
                                    (MainPage.Navigation.NavigationStack.FirstOrDefault() as RootPage)?.SetActiveTab(RootPage.activeTab.Questions, false);
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        if (MainPage.Navigation.NavigationStack.Contains(oPushPage))
                                        {
                                            MainPage.Navigation.RemovePage(oPushPage);
                                        }
                                    });
                                }
                                General.TrackEvent($"User clicked on question_tab-push: '{id}'.");
                            }
                            else
                            {
                                await General.updateTableAsync(General.UpdateRequests.Questions, true, false, false);
                                await General.updateTableAsync(General.UpdateRequests.News, true, false, true);
                                Logger.Info($"Inbox Id supplied by push notification: '{id}'.");
                            }
                            break;

                        // The tapped branch opens the NewsPage modal. The id is only logged and
                        // does not choose a page.
                        case "community_tab":
                            if (fromTap)
                            {
                                Logger.Info($"Community supplied by push notification: '{id}'.");
                                using (UserDialogs.Instance.Loading("Benachrichtigungen werden geöffnet..."))
                                {
                                    while (MainPage.Navigation.ModalStack.Count > 0)
                                    {
                                        await MainPage.Navigation.PopModalAsync(false);
                                    }
                                    await MainPage.Navigation.PopToRootAsync(false);
                                    PushPage oPushPage = new PushPage();
                                    await MainPage.Navigation.PushAsync(oPushPage, false);
                                    await General.updateTableAsync(General.UpdateRequests.News, true, false, true);

                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        await MainPage.Navigation.PushModalAsync(new NewsPage());
                                        if (MainPage.Navigation.NavigationStack.Contains(oPushPage))
                                        {
                                            MainPage.Navigation.RemovePage(oPushPage);
                                        }
                                    });
                                }
                                General.TrackEvent($"User clicked on community_tab-push.");
                            }
                            else
                            {
                                await General.updateTableAsync(General.UpdateRequests.News, true, false, false);
                                Logger.Info($"Community supplied by push notification: '{id}'.");
                            }
                            break;

                        // On a tap, media news and news are refreshed and the entry is looked up
                        // in the local media news list.
                        case "medianews":
                            if (fromTap)
                            {
                                Logger.Info($"Medianews Id supplied by push notification: '{id}'.");
                                using (UserDialogs.Instance.Loading("Medien werden geöffnet..."))
                                {
                                    while (MainPage.Navigation.ModalStack.Count > 0)
                                    {
                                        await MainPage.Navigation.PopModalAsync(false);
                                    }
                                    await MainPage.Navigation.PopToRootAsync(false);
                                    PushPage oPushPage = new PushPage();
                                    await MainPage.Navigation.PushAsync(oPushPage, false);
                                    await General.updateTableAsync(General.UpdateRequests.MediaNews, true, false, true);
                                    await General.updateTableAsync(General.UpdateRequests.News, true, false, true);

                                    List<MediaNews> mediaNewsList = await dbConnectionManager.GetAllMediaNewsAsync();
                                    // The stored ID string is compared with id.ToString(), which
                                    // gives the lowercase hyphenated GUID form. An entry matches
                                    // only if its ID is stored in exactly that form.
                                    MediaNews mediaNews = mediaNewsList.Where(x => x.ID == id.ToString()).FirstOrDefault();
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        // When no entry matches, no modal opens and only the
                                        // placeholder is removed.
                                        if (mediaNews != null)
                                        {
                                            await MainPage.Navigation.PushModalAsync(new MediaNewsPage(mediaNews));
                                        }

                                        if (MainPage.Navigation.NavigationStack.Contains(oPushPage))
                                        {
                                            MainPage.Navigation.RemovePage(oPushPage);
                                        }
                                    });
                                }
                                General.TrackEvent($"User clicked on medianews-push: '{id}'.");
                            }
                            else
                            {
                                Logger.Info($"Comment Id supplied by push notification: '{id}'.");
                                await General.updateTableAsync(General.UpdateRequests.MediaNews, true, false, false);
                                await General.updateTableAsync(General.UpdateRequests.News, true, false, true);
                            }
                            break;
                    }

                    //Mark news from push as readed. Only mark as readed once user tap the push in the dashboard
                    if (!string.IsNullOrEmpty(newsDateString))
                    {
                        // Only tapped pushes carrying a news_date are marked as read.
                        // Convert.ToDateTime parses with the current culture, and a parse failure
                        // goes to the catch below, which reports anh_id.
                        if (fromTap)
                        {
                            try
                            {
                                DateTime newsDate = Convert.ToDateTime(newsDateString);
                                var news = await dbConnectionManager.GetAllNewsAsync(false);

                                foreach (var newsItem in news)
                                {
                                    // The action date must equal the parsed value exactly,
                                    // including the time, and the pushed id must match the entry's
                                    // comment, question or user id. For example, two entries at
                                    // the same instant, one for the comment id and one for another
                                    // comment, mark only the first. Each match is saved in its own
                                    // call.
                                    if (newsItem.ActionDate == newsDate && (newsItem.CommentID == id||newsItem.QuestionID==id||newsItem.UserID==id))
                                    {
                                        Logger.Info("Add News '" + newsItem.Id + "' into ReadedNews");
                                        await dbConnectionManager.AddNewsToReadedNewsAsync(new List<News> { newsItem });
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                General.TrackException("Can't save push '"+anhId+"' in ReadedNews",ex);
                            }
                        }
                    }
                    
                }
                catch (Exception oE)
                {
                    // Failures anywhere in routing end up here. The news-read step above has its
                    // own catch, so a failure there does not skip the rest.
                    General.TrackException("Catched Exception on push handeling", oE);
                }
            }
            else
            {
                Logger.Info("Registration is in progress. Do nothing.");
            }

            // Reset on every path, including during registration, so OnResume again refreshes
            // normally afterwards.
            isFromPushTap = false;

            Logger.Info("HandlePushReceived -> End.");
        }

        /// <summary>
        /// Returns the GUID stored under the key, or Guid.Empty when the key is missing, the value
        /// is null or empty, or Guid.TryParse rejects it. Each case is logged differently. For
        /// example, "not-a-guid" logs a warning and returns Guid.Empty. TryParse also accepts forms
        /// without hyphens or with braces.
        /// </summary>
        private Guid getGuidFromPushCustomData(IDictionary<string, string> e, string key)
        {
            if (e.ContainsKey(key))
            {
                Logger.Info("Custom Data of received Push contains Key '" + key + "'.");
                if (e.TryGetValue(key, out string value))
                {
                    Logger.Debug("Extracted " + key + " from push notification: '" + value + "'.");
                    if (!string.IsNullOrEmpty(value))
                    {
                        if (Guid.TryParse(value, out Guid guid))
                        {
                            Logger.Debug($"'{guid}' is a valid GUID.");
                            return (guid);
                        }
                        else
                        {
                            Logger.Warn("Error converting supplied " + key + " '" + value + "' into a valid GUID.");
                        }
                    }
                    else
                    {
                        Logger.Warn("Key " + key + " is null or empty: '" + value + "'");
                    }
                }
                else
                {
                    Logger.Warn("Error extracting value of key '" + key + "'.");
                }
            }
            else
            {
                Logger.Debug("No key '" + key + "' supplied by Push notification.");
            }
            return (Guid.Empty);
        }

        /// <summary>
        /// A static wrapper around the connection manager's question query that adds logging.
        /// sortByPopularity is passed before sortByPriority in this call. The count is logged on
        /// the returned list.
        /// </summary>
        public static async Task<List<Questions>> GetQuestionsForCarousel(bool includeUnansweredQuestions, bool includeAnsweredQuestions, bool sortByPriority, bool sortByPopularity, Guid currentQuestionId)
        {
            Logger.Debug($"All current questions (not search results) should be shown.");
            List<Questions> allQuestions = await dbConnectionManager.GetAllQuestionsAsync(includeUnansweredQuestions, includeAnsweredQuestions,
                                                                                   sortByPopularity, sortByPriority, currentQuestionId);
            Logger.Debug($"Found {allQuestions.Count} questions to show in carousel.");
            return (allQuestions);
        }

        /// <summary>
        /// Async void, so callers cannot await it; its exceptions are caught here and tracked. It
        /// loads the quiz round from the local database, or from the server if it is missing there.
        /// It then opens the promo-code page or the quiz carousel, or a modal ReloadAllDataPage
        /// when the round is found in neither place.
        /// </summary>
        internal async void HandleQuiz(Data.Questions q)
        {
            // AppStartCounter is incremented in every constructor, so 1 means this is the first
            // launch.
            if (Settings.AppStartCounter == 1)
            {
                General.TrackEvent("User opened Quiz on his first visit.");
            }
            else
            {
                General.TrackEvent("User opened Quiz.");
            }

            Logger.Debug("It's a quiz. So let's see what to do...");

            try
            {
                // QuizRoundID.Value requires a non-null id. The callers in this class check
                // QuizRoundID before they call in.
                QuizRounds quizRound = dbConnectionManager.GetQuizRound(q.QuizRoundID.Value);
                if (quizRound == null)
                {
                    Logger.Debug("No Quizrounds in local are database found. Retrieve them from server.");
                    quizRound = await dbConnectionManager.RetrieveQuizroundAsync((Guid)q.QuizRoundID);
                }

                if (quizRound != null)
                {
                    bool showQuestion = true;
                    bool showPromoCodePage = false;
                    // For example, IsParticipating false and NeedPromoCode true shows the promo
                    // page. IsParticipating true shows the questions whatever NeedPromoCode holds.
                    if (!quizRound.IsParticipating && quizRound.NeedPromoCode)
                    {
                        showPromoCodePage = true;
                        showQuestion = false;
                    }
                    Logger.Debug($"Quiz: '{quizRound.QuizRoundID}': Show PromoCode Page: {showPromoCodePage}. " +
                        $"Show First Open Question: {showQuestion}. Is Participating: {quizRound.IsParticipating}. " +
                        $"Need Promo Code: {quizRound.NeedPromoCode}.");
                    if (showPromoCodePage)
                    {
                        // The promo page is pushed onto the navigation stack, not as a modal like
                        // the other quiz pages.
                        await MainPage.Navigation.PushAsync(new EnterPromoCodePage(quizRound));
                    }
                    else if (showQuestion)
                    {
                        Logger.Debug("Check whether there are any quiz questions for selected quizround.");
                        await NavigationService.OpenQuizCarousel(quizRound);
                    }
                    else
                    {
                        Logger.Debug("Nothing to do...?");
                    }
                }
                else
                {
                    Logger.Debug($"Quiz '{q.QuizRoundID}' was not found. Maybe reload data?");
                    await MainPage.Navigation.PushModalAsync(new ReloadAllDataPage());
                }
            }
            catch (Exception ex)
            {
                General.TrackException("Error opening open quiz: ", ex);
            }
        }

        /// <summary>
        /// openQuestionsOnly is true while the user has not answered every question. Archived
        /// rounds are loaded entirely from the server, with rankings split by the sponsored rank
        /// limit. Other rounds use local questions first and local rankings and sponsors, fetching
        /// from the server only when the local data is empty.
        /// </summary>
        internal async Task OpenQuizCarousel(QuizRounds quiz)
        {
            bool openQuestionsOnly = !quiz.AllQuestionsAnsweredByCurrentUser;

            List<Questions> allQuizQuestions;
            List<QuizRoundSponsors> currentQuizRoundSponsors;

            // The loading dialog is hidden on both outcomes of this branch: before the alert when
            // no questions are found, and before the carousel otherwise.
            if (quiz.ScoreEvaluation == "Archived")
            {
                UserDialogs.Instance.ShowLoading("Rangliste wird geladen...");
                Logger.Debug($"Given Quiz Round '{quiz.QuizRoundTitle}' is already archived so retrieve all data from server.");
                allQuizQuestions = await dbConnectionManager.RetrieveAllQuestionsAsync(Guid.Empty, quiz.QuizRoundID);
                if (allQuizQuestions.Count == 0)
                {
                    UserDialogs.Instance.HideLoading();
                    Logger.Debug($"After loading questions from server, still no questions found for selected quizround '{quiz.QuizRoundTitle}' ({quiz.QuizRoundID})");
                    General.TrackEvent($"No questions found for quiz '{quiz.QuizRoundTitle}' ({quiz.QuizRoundID})");
                    await UserDialogs.Instance.AlertAsync($"Es konnten leider keine Fragen für diese Quizrunde geladen werden. Bitte probiere es später erneut.", "Keine Fragen");
                }
                else
                {
                    // Reload Sponsor and Ranking Data
                    currentQuizRoundSponsors = await dbConnectionManager.RetrieveQuizRoundSponsorsAsync(quiz.QuizRoundID);
                    List<QuizRanking> allRankings = await dbConnectionManager.RetrieveAllQuizRankingsAsync(quiz.QuizRoundID);

                    // Top ranks reach at least down to the last sponsored rank
                    int maxTop10Rank = 10;
                    // For example, sponsors with EndRank 3 and 15 raise the limit to 15. Ranks 1
                    // to 15 then go to the top list and the rest to the friend list. With no
                    // sponsors, or none past rank 10, the limit stays at 10.
                    if (currentQuizRoundSponsors != null)
                    {
                        foreach (QuizRoundSponsors sponsor in currentQuizRoundSponsors)
                        {
                            if (sponsor.EndRank > maxTop10Rank)
                            {
                                maxTop10Rank = sponsor.EndRank;
                            }
                        }
                    }

                    List<QuizRanking> currentTop10Ranking = null;
                    List<QuizRanking> currentFriendRanking = null;
                    if (allRankings != null)
                    {
                        // Sorted by rank and then by display name, so entries with the same rank
                        // appear in name order. When allRankings is null, both lists stay null and
                        // are passed to the page that way.
                        currentTop10Ranking = allRankings.Where(r => r.Rank <= maxTop10Rank).OrderBy(r => r.Rank).ThenBy(r => r.DisplayName).ToList();
                        currentFriendRanking = allRankings.Where(r => r.Rank > maxTop10Rank).OrderBy(r => r.Rank).ThenBy(r => r.DisplayName).ToList();
                    }

                    Logger.Debug($"Ranking Entries retrieved. Top 10: {currentTop10Ranking?.Count}. Friends: {currentFriendRanking?.Count}.");
                    UserDialogs.Instance.HideLoading();
                    // The archived path passes null as the latest quiz question update.
                    await MainPage.Navigation.PushModalAsync(new QuizCarouselPage(quiz, allQuizQuestions, openQuestionsOnly, currentTop10Ranking, currentFriendRanking, currentQuizRoundSponsors, null));
                }
            }
            else
            {
                // Non-archived rounds read their questions from the local database and fall back
                // to the server only when the local list is empty.
                Logger.Debug("Get quiz questions for " + quiz.ScoreEvaluation + " quiz from local DB.");
                allQuizQuestions = await dbConnectionManager.GetAllQuizQuestionsAsync(quiz.QuizRoundID, openQuestionsOnly);
                // Only an empty list triggers the server reload. A null list skips it, and the
                // Count > 0 check below then opens nothing.
                if (allQuizQuestions?.Count == 0)
                {
                    Logger.Debug($"No questions found for selected quizround '{quiz.QuizRoundTitle}' ({quiz.QuizRoundID})");
                    allQuizQuestions = await dbConnectionManager.RetrieveAllQuestionsAsync(Guid.Empty, quiz.QuizRoundID);
                    if (allQuizQuestions.Count == 0)
                    {
                        Logger.Debug($"After reloading questions from server, still no questions found for selected quizround '{quiz.QuizRoundTitle}' ({quiz.QuizRoundID})");
                        General.TrackEvent($"No questions found for quiz '{quiz.QuizRoundTitle}' ({quiz.QuizRoundID})");
                        await UserDialogs.Instance.AlertAsync($"Es konnten leider keine Fragen für diese Quizrunde geladen werden. Bitte probiere es später erneut.", "Keine Fragen");
                    }
                    else
                    {
                        Logger.Debug($"After reloading from server, found {allQuizQuestions.Count}  questions for selected quizround '{quiz.QuizRoundTitle}' ({quiz.QuizRoundID})");
                    }
                }

                if (allQuizQuestions?.Count > 0)
                {
                    // The round is marked as participating only between its UTC start and end
                    // dates, and only if it is not yet marked. The returned object replaces quiz
                    // for the rest of the method.
                    if (!quiz.IsParticipating && quiz.StartDate < DateTime.UtcNow && quiz.EndDate > DateTime.UtcNow)
                    {
                        Logger.Debug("Mark quiz '" + quiz.QuizRoundTitle + "' as participating.");
                        quiz = await dbConnectionManager.SetQuizRoundParticipatingAsync(quiz);
                    }

                    Logger.Debug($"Opening QuizCarousel '{quiz.QuizRoundTitle}' ({quiz.QuizRoundID}) to show {allQuizQuestions.Count} questions.");
                    // The returned rankings are discarded here. The lists shown come from the
                    // local GetQuizRanking calls below.
                    await dbConnectionManager.RetrieveAllQuizRankingsAsync(quiz.QuizRoundID);
                    currentQuizRoundSponsors = await dbConnectionManager.GetQuizRoundSponsorsAsync(quiz.QuizRoundID);
                    // With no local sponsors the sponsor table is refreshed, and the sponsors are
                    // read again only if that refresh returns true.
                    if (currentQuizRoundSponsors.Count == 0)
                    {
                        if (await General.updateTableAsync(General.UpdateRequests.QuizRoundSponsors, false, false, false))
                        {
                            Logger.Debug("Sponsors for quiz '" + quiz.QuizRoundTitle + "' is currently empty so retrieve from server now.");
                            currentQuizRoundSponsors = await dbConnectionManager.GetQuizRoundSponsorsAsync(quiz.QuizRoundID);
                        }
                    }
                    List<QuizRanking> currentTop10Ranking = await dbConnectionManager.GetQuizRankingTopAsync(quiz.QuizRoundID, currentQuizRoundSponsors);
                    // An empty top list triggers one more ranking fetch from the server and a
                    // second local read. The friend list is read once, after this.
                    if (currentTop10Ranking.Count == 0)
                    {
                        Logger.Debug("Top 10 for quiz '" + quiz.QuizRoundTitle + "' is currently empty so retrieve from server now.");
                        await dbConnectionManager.RetrieveAllQuizRankingsAsync(quiz.QuizRoundID);
                        currentTop10Ranking = await dbConnectionManager.GetQuizRankingTopAsync(quiz.QuizRoundID, currentQuizRoundSponsors);
                    }
                    List<QuizRanking> currentFriendRanking = await dbConnectionManager.GetQuizRankingFriendsAsync(quiz.QuizRoundID, currentQuizRoundSponsors);
                    Logger.Debug($"Ranking Entries retrieved. Top 10: {currentTop10Ranking.Count}. Friends: {currentFriendRanking?.Count}.");

                    // Unlike the archived path, this path passes the latest quiz question update
                    // to the carousel page.
                    QuizQuestions latestQuizQuestionUpdate = await dbConnectionManager.GetLatestQuizQuestionUpdate(quiz.QuizRoundID);
                    await MainPage.Navigation.PushModalAsync(new QuizCarouselPage(quiz, allQuizQuestions, openQuestionsOnly, currentTop10Ranking, currentFriendRanking, currentQuizRoundSponsors, latestQuizQuestionUpdate));
                }
            }
        }
    }
}
