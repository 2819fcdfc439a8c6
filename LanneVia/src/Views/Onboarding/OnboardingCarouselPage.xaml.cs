/*
 * Runs the onboarding flow as a carousel whose pages are appended step by step rather than
 * declared up front. When the page first appears, it reports a crash from the previous session
 * once. It then builds the pages that fit the current state through RefreshCarouselPagesList and
 * loads the user from the local database or registers a new one. Calls to the public
 * RefreshCarouselPagesList(true) append the pages the current state now allows (age verification,
 * then name selection, then favorite team and an optional Ronaldo-Messi question with its result
 * page) and slide forward. The index fields record where each page landed, with -1 meaning not
 * added, and OnCurrentPageChanged compares the current index against them to drive the video, the
 * swipe hint and the final step. Reaching the final empty page, or finding no page to slide to,
 * ends onboarding by replacing the application's main page.
 */
using LanneVia.Data;
using Microsoft.AppCenter.Crashes;
using NLog;
using Plugin.DeviceInfo;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using LanneVia.Helpers;
using FFImageLoading.Forms;
using Microsoft.AppCenter;
using System.Linq;
using ContentPage = Xamarin.Forms.ContentPage;
using RelativeLayout = Xamarin.Forms.RelativeLayout;
using ScrollView = Xamarin.Forms.ScrollView;

namespace LanneVia.Views.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnboardingCarouselPage : CarouselPage
    {

        #region Properties

        #region Private

        /// <summary>
        /// Cleared at the end of every completed RefreshCarouselPagesList call, so OnAppearing
        /// builds pages and checks the user only on the first appearance that gets that far.
        /// </summary>
        private bool _isFirstStart = true;
        /// <summary>
        /// The name, favorite team and Ronaldo-Messi flags are set when their page is appended and
        /// stop a later RefreshCarouselPagesList call from appending it again.
        /// </summary>
        private bool _showingNameSelection;
        private bool _showingPhotoSelection;
        private bool _showingFavoriteTeamSelection;
        private bool _showingUserProfile;
        private bool _showingRonaldoMessi;
        /// <summary>
        /// True while the welcome video is treated as playing, so leaving the video page knows it
        /// may have to stop it.
        /// </summary>
        private bool _isVideoPlaying;
        /// <summary>
        /// Makes the swipe hint timer start only on the first arrival at the result page, not on
        /// every revisit.
        /// </summary>
        private bool _startedSwipeTimerForRonaldoMessiPage;
        private const bool ShowOnboardingVideo = false;
        private const bool ShowPhotoSelectionPage = false;
        private const bool ShowProfileOverviewPage = false;
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Carousel positions of added pages, with -1 meaning the page is not in Children. They are
        /// compared against Children.IndexOf(CurrentPage), which also yields -1 when the current
        /// page is not found.
        /// </summary>
        private int _videoPageIndex = -1;
        private int _ageVerificationPageIndex = -1;
        private int _nameSelectionPageIndex = -1;
        /// <summary>
        /// Compile-time switch; the Ronaldo-Messi question block in RefreshCarouselPagesList runs
        /// only when this is true.
        /// </summary>
        private const bool ShowRonaldoMessiQuestion = false;
        /// <summary>
        /// Names handed to the name selection page, set by the constructor or by
        /// RegisterUserForFirstUsage; when non-null, the page skips loading its own.
        /// </summary>
        private List<PseudonymNames> _newPseudonymNames;
        #endregion

        #region Public
        private int _photoSelectionPageIndex = -1;
        private int _userProfilePageIndex = -1;
        private int _favoriteTeamPageIndex = -1;
        private int _finalEmptyPageIndex = -1;
        private int _ronaldoMessiAnswerPageIndex = -1;
        /// <summary>
        /// Seconds after the first arrival on the result page before the swipe hint is overlaid.
        /// </summary>
        const int SwipeDelaySeconds = 3;
        #endregion

        #endregion

        #region Construction

        /// <summary>
        /// Leaves the pseudonym list null, so the name selection page built later must load names
        /// itself.
        /// </summary>
        public OnboardingCarouselPage()
        {
            InitializeComponent();
            // Hides the bar when the carousel is shown inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
            _logger.Debug("OnboardingCarouselPage has been called without supplying pseudonym names.");
        }

        /// <summary>
        /// Stores the given list as is; a null list is accepted and behaves like the parameterless
        /// constructor.
        /// </summary>
        public OnboardingCarouselPage(List<PseudonymNames> pseudonymNames)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            _logger.Debug(pseudonymNames == null ? "OnboardingCarouselPage initialized (null) pseudonym names." : $"OnboardingCarouselPage initialized with {pseudonymNames.Count} pseudonym names.");
            _newPseudonymNames = pseudonymNames;
        }

        #endregion

        #region Events and Delegates

        /// <summary>
        /// As an async void override this is not awaited by the framework, so the crash report, the
        /// page build and the user check continue after the call returns, in that order.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            _logger.Debug("Onboarding Carousel OnAppearing Start.");

            #region Check for App-Crash in last Session
            
            //In last Session crashed?
            if (!Settings.CheckedForCrashInLastSession)
            {
                // Set before the first await, so a repeat OnAppearing while the check is still
                // running skips the whole crash block.
                Settings.CheckedForCrashInLastSession = true;
                bool crashedInLastSession = await Crashes.HasCrashedInLastSessionAsync();
                _logger.Debug("App crashed in last session: " + crashedInLastSession + ".");

                if (crashedInLastSession)
                {
                    //Send AppCenter Crash Report to Server.
                    try
                    {
                        // A failure fetching or storing the report is only tracked; the log file
                        // upload below still runs either way.
                        ErrorReport lastSessionCrashReport = await Crashes.GetLastSessionCrashReportAsync();
                        await App.dbConnectionManager.SendCrashReport(lastSessionCrashReport);
                        _logger.Info($"The following crash was detected by AppCenter at {lastSessionCrashReport.AppErrorTime} ({lastSessionCrashReport.Id}):");
                        _logger.Warn(lastSessionCrashReport.StackTrace ?? "");
                    }
                    catch (Exception ex)
                    {
                        General.TrackException("Error storing onboarding crash report in internal database.", ex);
                    }

                    //Trigger Logfile sending
                    if (await General.ZipAndSendLogFilesAsync("Fehler beim Onboarding", "Onboarding"))
                    {
                        _logger.Info("Logfiles have been sent to server.");
                    }
                    else
                    {
                        _logger.Warn("Logfiles were not sent to server.");
                    }
                }
            }

            #endregion

            #region Run OnAppearing on first start

            if (_isFirstStart)
            {
                _logger.Debug("Starting OnAppearing on Onboarding Carousel Page");

                // The pages are built before the user is loaded or registered below, so the name
                // check inside falls back to the user in the local database when Settings holds none.
                await RefreshCarouselPagesList();

                #region Usercheck and Registration if necessary

                // Settings.CurrentUser is filled from the local database only when empty; if the
                // database holds no user either, a new one is registered below.
                if (Settings.CurrentUser == null)
                {
                    _logger.Debug("Get Info about current user from local database.");
                    Settings.CurrentUser = await App.dbConnectionManager.GetCurrentUserAsync();
                    _logger.Debug(Settings.CurrentUser == null ? "No info about current user found in local database." : "Found local user '" + Settings.CurrentUser.UserID + "' (Name: '" + Settings.CurrentUser.Name + "') in database.");
                }

                if (Settings.CurrentUser == null)
                {
                    _logger.Debug("Registering new LanneVia User.");
                    // On success this sets Settings.UserGUID and loads the pseudonym list used by
                    // later page refreshes; on failure it shows a support dialog and returns
                    // without setting a user ID.
                    await RegisterUserForFirstUsage();
                    _logger.Debug("New User ID '" + Settings.UserGUID + "' has been registered.");
                    General.TrackEvent("New User ID registered during onboarding");
                }

                #endregion

            }
            else
            {
                _logger.Debug("Do not run OnAppearing on OnboardingCarouselPage because it's not the first start.");
            }

            _logger.Debug("Onboarding Carousel OnAppearing End.");

            #endregion
        }

        /// <summary>
        /// Runs on every page change, including ones made in code such as the jump in
        /// StoreSelectedOptionOnboarding, and matches the current index against the stored page
        /// indexes.
        /// </summary>
        protected override async void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();

            _logger.Debug("Onboarding Carousel PageChanged.");

            // This position in Children is what every stored page index is compared against.
            int currentCarouselPageIndex = Children.IndexOf(CurrentPage);
            _logger.Debug($"Index of current page: {currentCarouselPageIndex}.");

            //Set video status
            if (currentCarouselPageIndex == _videoPageIndex)
            {
                ((WelcomeVideoSinglePage)Children[0]).SetVideoStatus(true);
                // Arriving on the video page starts playback and records it as playing.
                _isVideoPlaying = true;
            }
            else if (_isVideoPlaying == true && _videoPageIndex >= 0)
            {
                // Leaving the video page: playback that is still running is stopped and counted as
                // swiped away early, and the flag clears in both cases.
                WelcomeVideoSinglePage welcomeVideoPage = (WelcomeVideoSinglePage)Children[_videoPageIndex];
                if (welcomeVideoPage.IsVideoPlaying())
                {
                    welcomeVideoPage.SetVideoStatus(false);
                    General.TrackEvent("Video swiped before finished playing during onboarding.");
                }
                _isVideoPlaying = false;
            }

            _logger.Debug($"Showing page {currentCarouselPageIndex + 1} ({Children[(currentCarouselPageIndex)].Title}) of {Children.Count} carousel pages.");

            //Start Swipe-Timer if first time on Ronaldo-Messi-Result-Page
            if (currentCarouselPageIndex == _ronaldoMessiAnswerPageIndex && !_startedSwipeTimerForRonaldoMessiPage)
            {
                // Device.StartTimer calls AddSwipeInfo after SwipeDelaySeconds, and because
                // AddSwipeInfo returns false the timer fires once; the flag keeps revisits from
                // adding more hints.
                Device.StartTimer(TimeSpan.FromSeconds(SwipeDelaySeconds), AddSwipeInfo);
                _startedSwipeTimerForRonaldoMessiPage = true;
            }
            else if (currentCarouselPageIndex == _finalEmptyPageIndex)
            {
                // Swiping onto the final empty page is what ends onboarding in the normal flow.
                await FinishedOnboardingAsync();
            }
        }

        /// <summary>
        /// Used by OnAppearing for the initial build, which must not slide away from the first
        /// page.
        /// </summary>
        private async Task RefreshCarouselPagesList()
        {
            await RefreshCarouselPagesList(false);
        }

        /// <summary>
        /// Appends the pages the current state allows and, when slideToNextPage is true, moves one
        /// page forward or finishes onboarding if there is none. The method only appends pages, so
        /// earlier pages keep their stored indexes across calls. Until
        /// Settings.HasConfirmedAgeVerification is true, only the age page can be added.
        /// </summary>
        public async Task RefreshCarouselPagesList(bool slideToNextPage)
        {
            _logger.Debug("Refreshing Carousel Pages List (Slide to next page: " + slideToNextPage + ").");

            #region First Start

            // An empty carousel marks the initial build. An AppStartCounter above 1 at that point
            // means an earlier onboarding was left unfinished, so log files are sent; nothing is
            // added here.
            if (Children.Count == 0)
            {
                if (Settings.AppStartCounter <= 1)
                {
                    General.TrackEvent("First start after installation during onboarding.");
                    _logger.Debug("Do not show VideoPage on Onboarding.");
                }
                else
                {
                    General.TrackEvent("Onboarding not completed on last start. Restart onboarding now.");
                    if (await General.ZipAndSendLogFilesAsync("Onboarding nochmal gestartet", "Onboarding"))
                    {
                        _logger.Info("Logfiles have been sent to server.");
                    }
                    else
                    {
                        _logger.Warn("Logfiles were not sent to server.");
                    }
                }

            }

            // The guard on the age page index keeps repeat calls before confirmation from
            // appending a second age page.
            if (Settings.HasConfirmedAgeVerification == false)
            {
                _logger.Debug("User did not confirm age verification yet.");

                //Add age verification page if this is first start of the app
                if (_ageVerificationPageIndex < 0)
                {
                    _logger.Debug("Adding AgeVerification Page to Carousel.");
                    Children.Add(new AgeVerificationPage());
                    _ageVerificationPageIndex = Children.Count - 1;
                }
            }
            else
            {
                _logger.Debug("User has confirmed age and policies.");

                // Read from the local database on every call and used only when
                // Settings.CurrentUser is null.
                User currentUser = await App.dbConnectionManager.GetCurrentUserAsync();

                // Settings.CurrentUser decides this when set, else the user from the local database;
                // a missing, empty or whitespace-only name counts as no name.
                User userForNameCheck = Settings.CurrentUser ?? currentUser;
                bool hasValidUserName = (userForNameCheck != null && !string.IsNullOrWhiteSpace(userForNameCheck.Name));

                _logger.Debug($"User already has selected a name: {hasValidUserName}");


                if (!_showingNameSelection && !hasValidUserName)
                {
                        
                    #region Add Name Selection 

                    _logger.Debug("Creating UserNameSelection Page for Carousel.");
                    _logger.Debug($"Available pseudonym names: {_newPseudonymNames?.Count}.");

                    UserNameSelectionPage nameSelectionPage = new UserNameSelectionPage
                        (_newPseudonymNames);

                    // Short-circuits: a non-null list, even an empty one, counts as having names
                    // and LoadNewPseudonymNamesAsync is not called; otherwise the page tries to
                    // load them itself.
                    bool hasPseudonymNames = _newPseudonymNames != null || await nameSelectionPage.LoadNewPseudonymNamesAsync();

                    // The outer loop only ends once names load. The inner loop repeats the
                    // connection alert until a check passes, each alert waiting for the user to
                    // dismiss it. After that, all tables are synced silently and the load is
                    // retried, so the carousel is not built further while offline.
                    while (!hasPseudonymNames)
                    {
                        LanneVia.Helpers.General.TrackEvent("Could not load pseudonym names in Onboarding. No internet access?");

                        while (!await Data.ConnectivityCheck.IsConnectedAsync())
                        {
                            LanneVia.Helpers.General.TrackEvent("Connectivity check in Onboarding failed. Seems no internet access.");
                            await UserDialogs.Instance.AlertAsync("Leider können aktuell keine Daten geladen werden. Bitte prüfe deine Internetverbindung und probiere es erneut.", "Verbindung prüfen");
                        }

                        UserDialogs.Instance.ShowLoading("Daten werden geladen...");

                        //Start so sync cloud data before trying it again.
                        await General.updateTablesSilentAsync(false);

                        _logger.Debug("Finished loading data from server in Onboarding Carousel.");

                        hasPseudonymNames = await nameSelectionPage.LoadNewPseudonymNamesAsync();
                        UserDialogs.Instance.HideLoading();

                        if (!hasPseudonymNames)
                        {
                            LanneVia.Helpers.General.TrackEvent("Pseudonym Names still missing in Onboarding.");
                            await UserDialogs.Instance.AlertAsync("Leider können aktuell keine Daten geladen werden. Bitte prüfe deine Internetverbindung und probiere es erneut.", "Verbindung prüfen");
                        }
                    }

                    _logger.Debug("Adding UserName Selection Page to Carousel.");
                    Children.Add(nameSelectionPage);
                    _logger.Debug("Finished Adding UserNameSelect Page.");

                    // Set only after the page is added, so a later call skips this block; the
                    // index is the page's position at the end of Children.
                    _showingNameSelection = true;
                    _nameSelectionPageIndex = Children.Count - 1;
                    nameSelectionPage = null;

                    #endregion
                }
                else
                {
                    _logger.Debug($"Do not add User Name Selection Page. Has Name: {hasValidUserName}. Already showing name selection: {_showingNameSelection}.");
                }

                // Favorite team selection and the profile refresh follow only once a valid name
                // exists, so a call made while the user has no name adds nothing after the name
                // page.
                if (hasValidUserName)
                {
                    #region Add Favorite Team Selection

                    if (!_showingFavoriteTeamSelection)
                    {
                        _logger.Debug("Adding Favorite Team Selection Page.");
                        FavoriteTeamSelectionPage favoriteTeamSelectionPage = new FavoriteTeamSelectionPage();
                        // Data is loaded before the page is appended, so the page is complete when
                        // first shown.
                        await favoriteTeamSelectionPage.SetDataAsync();
                        Children.Add(favoriteTeamSelectionPage);
                        _showingFavoriteTeamSelection = true;
                        _favoriteTeamPageIndex = Children.Count - 1;
                        _logger.Debug("Finished adding Favorite Team Selection Page.");
                    }
                    #endregion

                    // Copies a change made on the current page, either photo or favorite team,
                    // onto the profile page if one has been added.
                    await RefreshOtherPagesAsync();
                }
                else
                {
                    _logger.Debug("User has no valid name yet. Do not show pages after Username seletion.");
                }

                #region Show Ronaldo Messi Question

                // The question needs the favorite team and profile pages shown, no earlier
                // question page and the ShowRonaldoMessiQuestion switch; the question ID comes
                // from ConfigValues and the question from the local database.
                if (_showingFavoriteTeamSelection)
                {
                    if (_showingUserProfile && !_showingRonaldoMessi && ShowRonaldoMessiQuestion)
                    {
                        Guid ronaldoMessiQuestionId = LanneVia.Data.ConfigValues.OnboardingMessiRonaldoQuestionID();
                        Questions ronaldoMessiQuestion = await App.dbConnectionManager.GetQuestionAsync(ronaldoMessiQuestionId);

                        if (ronaldoMessiQuestion == null)
                        {
                            LanneVia.Helpers.General.TrackEvent("Could not find Ronaldo Messi Question '" + ronaldoMessiQuestionId + "' in Questions DB during onboarding.");
                            _logger.Warn("Ronaldo Messi Question with ID '" + ronaldoMessiQuestionId + "' was not found in local DB. Skip onboarding Question.");
                        }
                        else
                        {
                            _logger.Debug($"Found Ronaldo Messi Question '{ronaldoMessiQuestion.Question}' in local database.");

                            // A null AnsweredByCurrentUser means unanswered, so an editable
                            // question page is built; an answered question goes straight to its
                            // result page and the final page.
                            if (ronaldoMessiQuestion.AnsweredByCurrentUser == null) //not yet answered by this user
                            {
                                _logger.Debug("Ronaldo Messi Question is not yet answered by current user.");

                                try
                                {
                                    List<QuestionOptions> options = await App.dbConnectionManager.GetAllQuestionOptionsAsync(ronaldoMessiQuestionId);

                                    //Data inconsitency....is answered but options are missing. Reload questions from cloud
                                    if (options.Count == 0)
                                    {
                                        // With no local options, the Questions table is
                                        // force-reloaded and the options read again; if there are
                                        // still none, the question page is skipped with a warning
                                        // below.
                                        _logger.Debug($"No Options for Ronaldo-Messi-Question found. Try to load again now.");
                                        var reloadResult = await LanneVia.Helpers.General.updateTableAsync(LanneVia.Helpers.General.UpdateRequests.Questions, true, true);
                                        _logger.Debug($"Reloaded questions: {reloadResult}");
                                        options = await App.dbConnectionManager.GetAllQuestionOptionsAsync(ronaldoMessiQuestionId);
                                    }


                                    if (options.Count > 0)
                                    {
                                        _logger.Debug("Found " + options.Count + " options for current question '" + ronaldoMessiQuestionId + "'");

                                        // qcp serves only to build the view; the page appended
                                        // later is a separate ContentPage.
                                        QuestionCarouselPage qcp = new QuestionCarouselPage() { Title = "Ronaldo Messi Question" };

                                        Xamarin.Forms.ScrollView ronaldoMessiQuestionScrollView = qcp.CreateEditableOptionsView(ronaldoMessiQuestion, 6, 7);

                                        if (ronaldoMessiQuestion == null)
                                        {
                                            _logger.Info("Ronaldo-Messi-Question was not created.");
                                        }
                                        else
                                        {

                                            //Redesign question view for two options horiontally
                                            Xamarin.Forms.Grid questionViewGrid = (Xamarin.Forms.Grid)ronaldoMessiQuestionScrollView.Content;
                                            // The reshaping assumes the content is a Grid whose
                                            // child 1 is a StackLayout and whose child 3 is a
                                            // Grid. Any other shape makes a cast throw, which the
                                            // catch below turns into a tracked exception with no
                                            // question page added.
                                            Xamarin.Forms.StackLayout optionsLayout = (Xamarin.Forms.StackLayout)questionViewGrid.Children[1];
                                            optionsLayout.Children.RemoveAt(0);
                                            optionsLayout.Children.Insert(0, new StackLayout() { WidthRequest = 40 }); //Remove heart-icon and replace with empty stacklayout for spacing.
                                            Xamarin.Forms.Grid optionsGrid = (Xamarin.Forms.Grid)questionViewGrid.Children[3];
                                            // The options grid is taken out, emptied of its
                                            // buttons, refilled, and then re-added at column 0,
                                            // row 3.
                                            questionViewGrid.Children.RemoveAt(3);

                                            //Remove existing buttons from this grid
                                            optionsGrid.Children.Clear();

                                            //Add grid with 2 options horizontally
                                            int elementsPerLine = options.Count == 3 ? 3 : 2;

                                            // Options fill rows left to right, three per row when
                                            // there are exactly three and otherwise two. With four
                                            // options they land at (column,row) (0,0), (1,0),
                                            // (0,1), (1,1); with five, the last sits alone at
                                            // (0,2).
                                            int currentLine = 0;
                                            int currentColumn = 0;
                                            foreach (QuestionOptions qo in options)
                                            {
                                                Label frameLabel = new Label() { Text = qo.OptionText, TextColor = Color.White, HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center, VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center, HorizontalOptions = LayoutOptions.CenterAndExpand };
                                                frameLabel.BackgroundColor = Color.Transparent;

                                                // Each option is a label inside a frame, and the
                                                // frame, not the label, carries the tap recognizer.
                                                Frame frame = new Frame() { Content = frameLabel, Margin = 2, CornerRadius = 0, BorderColor = Color.White, BackgroundColor = Color.FromHex("#A0000000") };

                                                TapGestureRecognizer tgr = new TapGestureRecognizer();
                                                // Each handler captures its own option and frame. A
                                                // tap highlights the frame first, then posts the
                                                // answer, which on success jumps to the result page.
                                                tgr.Tapped += async (sender, e) =>
                                                {
                                                    frame.BackgroundColor = Color.FromHex("#30FFFFFF");
                                                    await StoreSelectedOptionOnboarding(qo.OptionID, qo.OptionText, ronaldoMessiQuestionId);
                                                };
                                                frame.GestureRecognizers.Add(tgr);

                                                optionsGrid.Children.Add(frame, currentColumn, currentLine);
                                                currentColumn++;

                                                if (currentColumn == elementsPerLine)
                                                {
                                                    currentColumn = 0;
                                                    currentLine++;
                                                }

                                            }

                                            questionViewGrid.Children.Add(optionsGrid, 0, 3);
                                            ronaldoMessiQuestionScrollView.Content = questionViewGrid;

                                            // The page shell comes from
                                            // QuestionCarouselPage.CreateContentPage and receives
                                            // the reshaped ScrollView as its content.
                                            ContentPage qcPage = QuestionCarouselPage.CreateContentPage();
                                            qcPage.Content = ronaldoMessiQuestionScrollView;
                                            qcPage.Title = "Ronaldo Messi Question";

                                            // Only the question page is appended here and its
                                            // index is not stored; StoreSelectedOptionOnboarding
                                            // reads it from CurrentPage when an option is tapped.
                                            Children.Add(qcPage);
                                            _showingRonaldoMessi = true;
                                        }
                                    }
                                    else
                                    {
                                        LanneVia.Helpers.General.TrackEvent("No options in local database found. Could not display options for Ronaldo Messi question during onboarding.");
                                        _logger.Warn("RonaldoMessi-Question was found, but not options. Could not display question in Onboarding.");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Any exception while building the question, including the
                                    // casts above, is tracked and the question page is left out,
                                    // while the rest of the refresh continues.
                                    LanneVia.Helpers.General.TrackException("Error creating editable RonaldoMessi-Question during Onboarding.", ex);
                                    _logger.Warn("Stacktrace: " + ex.StackTrace);
                                }
                            }
                            else //already answered by current user
                            {
                                _logger.Debug($"Ronaldo Messi Question is already answered by current user so show result page.");

                                // The result page and the final page are appended directly, with
                                // no question page in front of them.
                                await AddRonaldoMessiResultPageAsync();

                                _showingRonaldoMessi = true;

                                AddFinalEmptyPage();

                            }
                        }

                    }


                }
                else
                {
                    _logger.Debug("Not showing favorite team selection.");
                }
                #endregion

            }

            #endregion

            #region Slide to next page if requested
            // If the current page is already the last one, onboarding finishes instead of sliding,
            // for example when no question or result page could be added.
            if (slideToNextPage)
            {
                if (SlideToNextPage() == false)
                {
                    _logger.Warn("There is no next page to slide to. Probably Messi-Ronaldo not available? Go To LanneVia Inbox now");
                    await FinishedOnboardingAsync();
                }
            }
            #endregion

            _logger.Debug($"Showing {Children.Count} Carousel Pages.");
            _isFirstStart = false;
        }

        /// <summary>
        /// Moves CurrentPage one step forward and returns true, or returns false at the end. With 4
        /// pages and the current page at index 3, the next index 4 is not below 4, so it returns
        /// false. If CurrentPage is not in Children, IndexOf gives -1 and the slide goes to page 0.
        /// </summary>
        public bool SlideToNextPage()
        {
            //Check for out of bounds before swiping..
            int nextPageIndex = Children.IndexOf(CurrentPage) + 1;

            if (nextPageIndex < Children.Count)
            {
                _logger.Debug($"Slide to next page {nextPageIndex + 1} of {Children.Count}.");
                CurrentPage = Children[nextPageIndex];
                return true;
            }

            _logger.Warn($"Next Page Index ({nextPageIndex + 1}) would be out of bounds ({Children.Count} pages available) so could not slide to next page.");
            return false;
        }


        /// <summary>
        /// Looks at which page is current and copies the change made there onto the user profile
        /// page, reading the user fresh from the local database each time.
        /// </summary>
        private async Task RefreshOtherPagesAsync()
        {
            _logger.Debug("Refresh Other Carousel Pages.");

            // A current page that is not found gives -1, which matches an unset
            // _photoSelectionPageIndex; that branch then only logs while _userProfilePageIndex is
            // unset as well.
            int currentPageindex = Children.IndexOf(CurrentPage);

            //If name has been selected, refresh user image host user profile if already created
            if (currentPageindex == _photoSelectionPageIndex)
            {
                if (_userProfilePageIndex < 0)
                {
                    _logger.Debug("User Profile is not shown yet so no need to refresh user profile photo on user profile.");
                }
                else
                {
                    _logger.Debug("Refreshing new user image also on other pages if necessary.");

                    User currentUser = await App.dbConnectionManager.GetCurrentUserAsync();
                    _logger.Debug("ImageURL of current users profile photo is '" + currentUser.ImageURL + "'.");

                    UserProfilePage up = (UserProfilePage)Children[_userProfilePageIndex];
                    up.UpdateUserProfilePhoto(currentUser.ImageURL);
                }

            }
            else if (currentPageindex == _favoriteTeamPageIndex)
            {
                if (_userProfilePageIndex >= 0)
                {
                    _logger.Debug("Refreshing new favorite team also on other pages if necessary.");

                    User currentUser = await App.dbConnectionManager.GetCurrentUserAsync();
                    _logger.Debug("Favorite team is '" + currentUser.MyTeam + "'.");

                    UserProfilePage up = (UserProfilePage)Children[ _userProfilePageIndex];
                    up.UpdateFavoriteTeam(currentUser);
                }
            }
        }

        /// <summary>
        /// Tries anonymous registration first, where Guid.Empty means it failed; a plain login is
        /// then tried instead. Only a non-empty GUID is written to Settings.UserGUID.
        /// </summary>
        private async Task RegisterUserForFirstUsage()
        {
            _logger.Debug("Register User for first usage.");

            Guid newUserGuid = await App.dbConnectionManager.RegisterUserAnonymous();

            if (newUserGuid == Guid.Empty)
            {
                _logger.Debug("Could not register new user. Maybe anonymous Login was already done on this device id?");
                General.TrackDebugEvent("Could not register new user during onboarding. Maybe anonymous Login was already done on this device id?");

                //Localy restored user registry may be empty, so try login instead.
                newUserGuid = await App.dbConnectionManager.LoginUser();

                // Both attempts failed: the user is asked to contact support, and choosing OK
                // opens a feedback message before the method returns.
                if (newUserGuid == Guid.Empty)
                {
                    General.TrackEvent("Could not register new user during onboarding.");
                    _logger.Debug("Could not find existing user for device id " + CrossDeviceInfo.Current.Id + " on server....??");
                    General.TrackDebugEvent("Could not find existing user during onboarding for device id " + CrossDeviceInfo.Current.Id + " on server....??");
                    bool result = await UserDialogs.Instance.ConfirmAsync("Deine Anmeldung war leider nicht erfolgreich. Bitte wende dich an den Support!", "Fehler bei Anmeldung", "OK", "Später");
                    if (result == true)
                    {
                        await General.SendFeedbackAsync("Problem beim Login");
                    }
                }
                else 
                {
                    _logger.Debug("Login was successfull. User ID is '" + newUserGuid.ToString() + "'.");
                    General.TrackDebugEvent("Login was successful during onboarding. User ID is '" + newUserGuid.ToString() + "'.");
                    Settings.UserGUID = newUserGuid;
                }
                
            }
            else //newUserGuid not empty
            {
                _logger.Debug("New user registered successfully. User ID is '" + newUserGuid.ToString() + "'.");
                General.TrackDebugEvent("New user registered successfully during onboarding. User ID is '" + newUserGuid.ToString() + "'.");

                Settings.UserGUID = newUserGuid;

                #region Placeholder Data for new userid
                // Logs in with the new ID before any data is loaded for it.
                await App.dbConnectionManager.LoginUser(newUserGuid);
                #endregion

                #region Load pseudonym names
                // Kept for the name selection page built by a later RefreshCarouselPagesList call,
                // which then need not load names itself.
                _newPseudonymNames = await App.dbConnectionManager.RetrievePseudonymNamesAsync();
                #endregion

                // ----> Refresh Questions and user options
                await General.updateTableAsync(General.UpdateRequests.Questions);
                await General.updateTableAsync(General.UpdateRequests.UserOptions);

            }
        }

        /// <summary>
        /// Posts the chosen option and, on success, appends the result and final pages and jumps to
        /// the result page; returns whether the post succeeded. A thrown exception is tracked and
        /// handled like a null result.
        /// </summary>
        private async Task<bool> StoreSelectedOptionOnboarding(int selectedOption, string selectedText, Guid questionId)
        {
            _logger.Debug("Store new selection '{0}' ({1}) for current question '{2}'.", selectedOption.ToString(), selectedText, questionId);

            UserDialogs.Instance.ShowLoading("Deine Antwort wird gespeichert...");
            IEnumerable<QuestionAnswers> allAnswers;

            try
            {
                allAnswers = await App.dbConnectionManager.PostQuestionAnswerAsync
                    (questionId, selectedOption, false);
            }
            catch (Exception ex)
            {
                General.TrackException("Error posting answer to server during onboarding.", ex);
                allAnswers = null;
            }

            if (allAnswers != null)
            {
                _logger.Debug("Selection was sent to server successfully.");

                LanneVia.Helpers.General.TrackEvent("Ronaldo-Messi-Question answered during onboarding.");

                // Read before any page is appended: this is the question page the user tapped on,
                // disabled further down.
                int ronaldoMessiQuestionIndex = Children.IndexOf(CurrentPage);
                _logger.Debug("Index of current page is " + ronaldoMessiQuestionIndex + ".");

                await AddRonaldoMessiResultPageAsync();

                // Taken right after the result page is added and before the final page. For
                // example, with the question at 3, the result goes to 4 and the final page to 5,
                // and the carousel jumps to 4.
                int ronaldoMessiAnswerPageIndex = Children.Count - 1;
                _logger.Debug("Index of Ronaldo Messi Result page is " + ronaldoMessiAnswerPageIndex + ".");

                AddFinalEmptyPage();

                UserDialogs.Instance.HideLoading();
                // Setting CurrentPage raises OnCurrentPageChanged, which starts the swipe hint
                // timer on this first visit.
                CurrentPage = Children[ronaldoMessiAnswerPageIndex];

                _logger.Debug("Set current page to Ronaldo Messi Answer Page " + ronaldoMessiAnswerPageIndex + " of " + Children.Count + " pages.");

                // The answered question page stays in the carousel but is disabled.
                Children[ronaldoMessiQuestionIndex].IsEnabled = false;
            }
            else
            {
                // On failure, the loading dialog is hidden before the alert and the user stays on
                // the question page, where the options can be tapped again.
                UserDialogs.Instance.HideLoading();
                _logger.Debug("Error appeared while sending selected option to the server.");
                await UserDialogs.Instance.AlertAsync("Es trat leider ein Fehler beim Speichern auf. Bitte prüfe deine Internetverbindung und probiere es später erneut.", "Fehler beim Speichern");
            }

            return (allAnswers != null);
        }

        /// <summary>
        /// Builds the read-only result view for the Ronaldo-Messi question, appends it as a page,
        /// records its index and marks onboarding as completed.
        /// </summary>
        private async Task AddRonaldoMessiResultPageAsync()
        {
            Guid ronaldoMessiQuestionId = LanneVia.Data.ConfigValues.OnboardingMessiRonaldoQuestionID();
            Questions ronaldoMessiQuestion = await App.dbConnectionManager.GetQuestionAsync(ronaldoMessiQuestionId);

            QuestionCarouselPage qcp = new QuestionCarouselPage();
            Xamarin.Forms.ScrollView ronaldoMessiQuestionScrollView = (Xamarin.Forms.ScrollView)qcp.CreateReadonlyOptionsView(ronaldoMessiQuestion, 0, 0);

            // Each pass syncs all tables silently, retries the view and alerts the user if data is
            // still missing, so the method does not continue without a result view.
            while (ronaldoMessiQuestionScrollView == null)
            {
                General.TrackEvent("Data missing in Onboarding. Loading data now...");
                UserDialogs.Instance.ShowLoading("Daten werden geladen...");
                await General.updateTablesSilentAsync(false);
                _logger.Debug("Finished loading data from server in Onboarding Carousel.");

                ronaldoMessiQuestionScrollView = (Xamarin.Forms.ScrollView)qcp.CreateReadonlyOptionsView(ronaldoMessiQuestion, 0, 0);
                UserDialogs.Instance.HideLoading();

                //Still missing? Show error.
                if (ronaldoMessiQuestionScrollView == null)
                {
                    General.TrackEvent("Data still missing in Onboarding.");
                    await UserDialogs.Instance.AlertAsync("Leider können aktuell keine Daten geladen werden. Bitte prüfe deine Internetverbindung und probiere es erneut.", "Verbindung prüfen");
                }
            }

            // Same reshaping as the editable view: child 1 of the content Grid must be a
            // StackLayout whose first child is swapped for a spacer 40 units wide.
            Xamarin.Forms.Grid questionViewGrid = (Xamarin.Forms.Grid)ronaldoMessiQuestionScrollView.Content;
            Xamarin.Forms.StackLayout optionsLayout = (Xamarin.Forms.StackLayout)questionViewGrid.Children[1];
            optionsLayout.Children.RemoveAt(0);
            optionsLayout.Children.Insert(0, new StackLayout() { WidthRequest = 40 }); //Remove heart-icon and replace with empty stacklayout for spacing.

            // The ScrollView is wrapped in a one-cell Grid because AddSwipeInfo casts this page's
            // Content to Grid and overlays the hint in cell (0,0).
            Grid grdResults = new Grid();
            grdResults.Children.Add(ronaldoMessiQuestionScrollView, 0, 0);

            ContentPage resultsCarouselPage = QuestionCarouselPage.CreateContentPage();
            resultsCarouselPage.Title = "RonaldoMessi Results Page";
            resultsCarouselPage.Content = grdResults;

            Children.Add(resultsCarouselPage);
            _ronaldoMessiAnswerPageIndex = Children.Count - 1;
            _logger.Debug("Added Ronaldo-Messi-Result.");

            #region Onboarding completed v3 implementation

            // Onboarding counts as completed once the result page exists, even before the final
            // page is reached; FinishedOnboardingAsync sets the flag and logs the event again
            // later.
            Settings.IsInOnboardingProcess = false;
            LanneVia.Helpers.General.TrackEvent("Onboarding completed.");
            // DependencyService.Get returns null when no implementation is registered, and the
            // null-conditional then skips the event.
            DependencyService.Get<LanneVia.Interfaces.IFirebaseAnalyticsService>()?.LogEvent("lannevia_onboarding_completed");

            #endregion
        }

        /// <summary>
        /// Timer callback that overlays the swipe hint on the result page in cell (0,0), on top of
        /// the scroll view, using the index stored by AddRonaldoMessiResultPageAsync.
        /// </summary>
        private bool AddSwipeInfo()
        {
            LanneVia.Helpers.General.TrackEvent("Show Swipe Info in Onboarding.");
            Grid grdRonaldoMessiResultsPage = (Grid)Children[_ronaldoMessiAnswerPageIndex].Content;
            grdRonaldoMessiResultsPage.Children.Add(LanneVia.Helpers.General.CreateSwipeInfo(), 0, 0);
            return false; //Destroy timer after 3 seconds
        }

        /// <summary>
        /// Appends a page that holds only a background image and records its index, so that swiping
        /// onto it makes OnCurrentPageChanged finish onboarding.
        /// </summary>
        private void AddFinalEmptyPage()
        {
            Grid grdFinalEmptyPage = new Grid() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            grdFinalEmptyPage.RowDefinitions.Add(new RowDefinition() { Height = 20 }); //Status Bar Iphone
            grdFinalEmptyPage.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) }); //Last row
            grdFinalEmptyPage.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            CachedImage fillerBackground = new CachedImage()
            {
                Source = "imageloadinglarge.jpg",
                ErrorPlaceholder = "imageerrorlarge.jpg",
                LoadingPlaceholder = "imageloadinglarge.jpg",
                DownsampleToViewSize = false,
                Aspect = Aspect.AspectFill
            };
            // Spans columns 0 to 1 and rows 0 to 2 with exclusive end values, so the image covers
            // both rows, including the 20-unit top row.
            grdFinalEmptyPage.Children.Add(fillerBackground, 0, 1, 0, 2);

            ContentPage finalPage = QuestionCarouselPage.CreateContentPage();
            finalPage.Title = "Final Empty Page";
            finalPage.Content = grdFinalEmptyPage;

            Children.Add(finalPage);
            _finalEmptyPageIndex = Children.Count - 1;
            _logger.Debug($"Added final empty page to onboarding carousel as page {_finalEmptyPageIndex}.");
        }

        /// <summary>
        /// Clears the onboarding flag, logs completion, registers for notifications, then replaces
        /// the application's main page with the root page inside a NavigationPage. The welcome
        /// alert is awaited after the switch, so it appears over the new root page.
        /// </summary>
        private async Task FinishedOnboardingAsync()
        {
            _logger.Debug("Reached Final Page. Close Onboarding and go to inbox.");
            Settings.IsInOnboardingProcess = false;
            General.TrackEvent("Onboarding completed.");
            DependencyService.Get<LanneVia.Interfaces.IFirebaseAnalyticsService>()?.LogEvent("lannevia_onboarding_completed");

            App.dbConnectionManager.RegisterAtNotificationHub();

            _logger.Debug("Switch to default Rootpage.");
            Application.Current.MainPage = new NavigationPage(new RootPage())
            {
                BarTextColor = Color.White
            };

            await UserDialogs.Instance.AlertAsync("Hier siehst du immer deine offenen Fragen. Klicke auf eine Frage und du kannst sie beantworten.", "Willkommen bei LanneVia!");
        }

        #endregion
        
    }
}
