/*
 * Shows the ranking of one quiz round: a top list, a friends list, a ticker for a recently changed
 * question and a delayed swipe hint. The constructor draws the lists it is handed. OnAppearing
 * pulls fresh tables from the server, reloads the round from the local database and redraws. While
 * a round is neither a countdown quiz nor finished or archived, a timer calls
 * RefreshDisplayIfNecessary every ten seconds; it posts "Update QuizRankingPage" when the stored
 * rankings change, and the subscription made in SetBindings answers with RefreshDisplay on the
 * main thread. _stopTimer, set by both back actions, ends that timer on its next tick.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LanneVia.Helpers;
using LanneVia.Views.Templates;
using LanneVia.Data;
using NLog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace LanneVia.Views.Quiz
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuizRankingPage
    {
        /// <summary>
        /// Read and cleared only by SetRankingAsync, so only its first call can skip the redraw.
        /// </summary>
        private bool _firstRefresh = true;
        private QuizRounds _currentQuiz;
        /// <summary>
        /// Delay before the swipe hint appears, used by ShowSwipe.
        /// </summary>
        private const int SwipeDelaySeconds = 3;
        /// <summary>
        /// Keeps SetBindings from starting a second refresh timer on the same page instance.
        /// </summary>
        private bool _startedRefreshTimer;
        /// <summary>
        /// Period of the scheduled ranking refresh; the same value is also passed to
        /// UserListCreator.SetupRankingList.
        /// </summary>
        private const int RefreshEverySeconds = 10;
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set by both back handlers; the timer callback checks it first and returns false, so the
        /// timer ends on its next tick.
        /// </summary>
        private bool _stopTimer;
        /// <summary>
        /// A null list means "not loaded yet": SetRankingAsync then fetches from the server, and
        /// IsNewRankingAvailable treats it as changed. An empty list only hides its section.
        /// </summary>
        private List<QuizRanking> _topRanking;
        private List<QuizRanking> _friendsRanking;
        private List<QuizRoundSponsors> _quizRoundSponsors;
        private QuizQuestions _lastUpdatedQuestion;
        /// <summary>
        /// Passed to UserListCreator.SetupRankingList to pick the kind of list built; switched by
        /// the two tab handlers, and SetRanking redraws after each switch.
        /// </summary>
        private bool isCategory = false; //Ranking with true

        /// <summary>
        /// Order matters: _currentQuiz must be set before SetBindings and ShowTicker read it, and
        /// the list fields before SetRanking draws them. SetBindings may start the timer before the
        /// lists are assigned, but its first tick comes ten seconds later.
        /// </summary>
        public QuizRankingPage(QuizRounds quiz, List<QuizRanking> Top10Ranking, List<QuizRanking> FriendsRanking, List<QuizRoundSponsors> QuizRoundSponsors, QuizQuestions latestQuestionUpdated)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            _currentQuiz = quiz;
            setData();
            SetBindings(quiz);
            _topRanking = Top10Ranking;
            _friendsRanking = FriendsRanking;
            _quizRoundSponsors = QuizRoundSponsors;
            _lastUpdatedQuestion = latestQuestionUpdated;
            SetRanking();
            if (ShowTicker(latestQuestionUpdated))
            {
                SetTicker();
            }

            AllQuestionSummaryButton.IsVisible = ConfigValues.ShowQuizQuestionsSummary();
        }

        /// <summary>
        /// Wires the page to the refresh message, sets binding contexts and starts the scheduled
        /// refresh when the round still needs it.
        /// </summary>
        private void SetBindings(QuizRounds quiz)
        {
            // Update Ranking when refresh requested via messaging center.
            MessagingCenter.Subscribe<App>(this, "Update QuizRankingPage", sender =>
            {
                _logger.Debug("Refreshing QuizRanking as requested by MessagingCenter.");
                General.TrackDebugEvent("Refreshing QuizRanking as requested by MessagingCenter.");
                Device.BeginInvokeOnMainThread(async () => await RefreshDisplay());
                //Don't await RefreshDisplay since last Ranking update may have been 3 seconds later and display then fails completly.
            });

            // The page and MainGrid show the round; pull-to-refresh gets its own context object.
            BindingContext = quiz;
            PullToRefresh.BindingContext = new PullToRefreshQuiz();
            MainGrid.BindingContext = quiz;
            // Countdown rounds and rounds whose evaluation is Finished or Archived get no timer,
            // because their ranking does not change while the page is shown.
            if (!quiz.IsCountdownQuiz && !_startedRefreshTimer)
            {
                _logger.Debug($"Current Quiz status: '{_currentQuiz.ScoreEvaluation}'.");
                if (_currentQuiz.ScoreEvaluation != "Finished" && _currentQuiz.ScoreEvaluation != "Archived") //no need to refresh ranking page if evaluation is completed
                {
                    _startedRefreshTimer = true;
                    StartTimer();
                }
                else
                {
                    _logger.Debug($"Current Quiz is {_currentQuiz.ScoreEvaluation} so no need to start scheduled refresh.");
                }
            }
        }

        /// <summary>
        /// Runs on every appearance, so a round can be fetched and redrawn several times while the
        /// page lives. Server data is pulled first so that RefreshDisplay reads fresh local rows.
        /// </summary>
        protected override async void OnAppearing()
        {
            _logger.Debug("QuizRankingPage OnAppearing -> Start.");
            base.OnAppearing();

            // Retrieve QuizData from Server.
            if (_currentQuiz.ScoreEvaluation != "Finished" && _currentQuiz.ScoreEvaluation != "Archived")
            {
                if (_currentQuiz.IsCountdownQuiz)
                {
                    _logger.Debug($"Score Evaluation is '{_currentQuiz.ScoreEvaluation}' but it's a countdown quiz so no need to retrieve quiz data.");
                }
                else
                {
                    _logger.Debug($"Retrieve QuizData from Server because status is '{_currentQuiz.ScoreEvaluation}'.");
                    await retrieveQuizDataFromServer(_currentQuiz.QuizRoundID);
                }
            }

            // Display Data.
            if (_currentQuiz.ScoreEvaluation == "Archived") //This is necessary when selection Archived Quiz from quiz list and RefreshDisplay() will display Not started.
            {
                MainGrid.BindingContext = _currentQuiz;
                SetRanking();
            }
            else
            {
                await RefreshDisplay();
                // The swipe hint appears only to users who have never swiped in a quiz, and only
                // once the round has started.
                bool displaySwipe = !Settings.HasUsedSwipeInQuiz && _currentQuiz.ScoreEvaluation != "Not started";
                ShowSwipe(displaySwipe);
            }

            if (Settings.ShowQuizRankingCategory) //May be set to true by notification
            {
                // Switches to the category tab and redraws; the setting is then cleared so the
                // switch happens once per notification.
                CategoryRankListTapped(this, null);
                Settings.ShowQuizRankingCategory = false;
            }

            _logger.Debug("QuizRankingPage OnAppearing -> End.");
        }

        /// <summary>
        /// Called from the timer on a worker task. It skips the server while the round's earliest
        /// question end is still ahead in UTC. Example: with the earliest end at 12:00:30 UTC, a
        /// tick at 12:00:20 does nothing, and ticks from 12:00:30 on fetch data. After a fetch,
        /// IsNewRankingAvailable stores any changed lists; only then is the page told through the
        /// MessagingCenter to redraw.
        /// </summary>
        private async Task RefreshDisplayIfNecessary()
        {
            _logger.Debug($"RefreshDisplayIfNecessary -> Start. {DateTime.Now}");
            if (_currentQuiz != null)
            {
                if (_currentQuiz.EarliestQuestionEnd > DateTime.UtcNow)
                {
                    _logger.Debug($"Earliest Question end is at {_currentQuiz.EarliestQuestionEnd} so no need to check for updates now {DateTime.UtcNow}.");
                }
                else
                {
                    await retrieveQuizDataFromServer(_currentQuiz.QuizRoundID);
                    bool IsNewRanking = await IsNewRankingAvailable(_currentQuiz.QuizRoundID);
                    if (IsNewRanking)
                    {
                        _logger.Debug("Ranking has changed so we need to refresh quiz ranking page display via MessagingCenter.");
                        //Let Main App decide if Refresh is nessary. Should be ok when Ranking was retrieved.
                        MessagingCenter.Send((App)Xamarin.Forms.Application.Current, "Update QuizRankingPage");
                    }
                    else
                    {
                        _logger.Debug("Ranking did not change. No display update necessary.");
                    }
                }
            }
            else
            {
                _logger.Debug("Current quiz is not set on Ranking Page.");
            }
            _logger.Debug("RefreshDisplayIfNecessary -> End.");
        }

        /// <summary>
        /// Reloads the round from the local database, keeping the old object when the row is
        /// missing. It then rebinds the grid, redraws the rankings through SetRankingAsync, and
        /// shows or hides the ticker according to the newest question update.
        /// </summary>
        private async Task RefreshDisplay()
        {
            if (_currentQuiz == null)
            {
                _logger.Debug("Current quiz is not set (null). Could not display quiz ranking.");
            }
            else
            {
                _logger.Debug($"Refresh Ranking for current quiz '{_currentQuiz?.QuizRoundTitle}'.");

                var previousLoad = _currentQuiz;
                _currentQuiz = await App.dbConnectionManager.GetQuizRoundAsync(_currentQuiz.QuizRoundID); //Reload current entry to show recent data.
                if (_currentQuiz == null)
                {
                    _logger.Debug($"Current quiz '{previousLoad?.QuizRoundID}' not found in local DB so show previous load.");
                    _currentQuiz = previousLoad;
                }
                MainGrid.BindingContext = _currentQuiz;
                await SetRankingAsync(_currentQuiz.QuizRoundID);

                var latestUpdate = await App.dbConnectionManager.GetLatestQuizQuestionUpdate(_currentQuiz.QuizRoundID);
                if (ShowTicker(latestUpdate))
                {
                    _lastUpdatedQuestion = latestUpdate;
                    SetTicker();
                }
                else
                {
                    LatestUpdate.IsVisible = false;
                    _logger.Debug("No latest update found. Hide Ticker on Ranking Page.");
                }
            }
        }

        /// <summary>
        /// Needs a non-null _lastUpdatedQuestion; each caller checks it through ShowTicker first.
        /// </summary>
        private void SetTicker()
        {
            LatestUpdate.BindingContext = _lastUpdatedQuestion;
            LatestUpdate.IsVisible = true;
            _logger.Debug($"Show latest update on question '{_lastUpdatedQuestion.Question}' on Ticker on Ranking Page.");
        }

        /// <summary>
        /// Check if latest question update was less than one hour ago.
        /// </summary>
        /// <returns></returns>
        private bool ShowTicker(QuizQuestions lastQuestionUpdated)
        {
            // The update time is compared with UtcNow. Example: a question modified at 14:20 shows
            // at 15:10 (15:20 is later than 15:10) but not at 15:25. Unstarted and countdown
            // rounds never show the ticker, and an exception gives false after being tracked.
            bool ShowTicker = false;
            try
            {
                if (lastQuestionUpdated != null && _currentQuiz != null)
                {
                    if (lastQuestionUpdated.LastModifiedAt.AddHours(1) > DateTime.UtcNow)
                    {
                        if (_currentQuiz.ScoreEvaluation != "Not started" && !_currentQuiz.IsCountdownQuiz)
                        {
                            ShowTicker = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                General.TrackException("Error checking whether to show ticker.", ex);
            }
            return ShowTicker;
        }

        /// <summary>
        /// Each tick returns true to keep Device.StartTimer running and false to end it. Ticks end
        /// when _stopTimer is set, when no round is set, or when the round's evaluation is
        /// Finished.
        /// </summary>
        private void StartTimer()
        {
            _logger.Debug("StartTimer -> Start.");
            Device.StartTimer(TimeSpan.FromSeconds(RefreshEverySeconds), () =>
            {
                if (_stopTimer) //Set when User left Ranking Page. Guess it's save to assume we don't enter more than 10 Secs again.
                {
                    //One extra time is okay so no need for synchronization.
                    _logger.Debug("Timer on Ranking Page should be stopped.");
                    return false;
                }

                if (_currentQuiz == null)
                {
                    _logger.Debug("CurrentQuiz is not set so timer could be stopped now.");
                    return false; //Stop timer.
                }

                // The refresh is not awaited, so the callback returns at once. The Finished check
                // below reads the round before this refresh completes, so a change to Finished
                // stops the timer one tick later.
                Task.Run(async () =>
                {
                    _logger.Debug($"Starting scheduled refresh of Quiz Ranking Page for quiz '{_currentQuiz?.QuizRoundTitle}' ({_currentQuiz?.QuizRoundID})'");
                    await RefreshDisplayIfNecessary();
                    _logger.Debug($"Finished scheduled refresh of Quiz Ranking Page for quiz '{_currentQuiz?.QuizRoundTitle}' ({_currentQuiz?.QuizRoundID})'");
                });

                //Check if quiz is current.
                if (_currentQuiz.ScoreEvaluation == "Finished")
                {
                    _logger.Debug($"Current quiz status is '{_currentQuiz.ScoreEvaluation}' so no need to start timer.");
                    return false; //Stop timer.
                }
                return true;
            });
            _logger.Debug($"Timer to refresh quiz ranking every {RefreshEverySeconds} seconds has been started.");
            _logger.Debug("StartTimer -> Finished.");
        }

        /// <summary>
        /// Falls back to the bundled "usericon.png" when there is no current user or the user has
        /// no picture.
        /// </summary>
        private void setData()
        {
            User userMasterPage = App.dbConnectionManager.GetCurrentUser();
            if (userMasterPage == null)
            {
                HeaderUserImage.Source = "usericon.png";
            }
            else if (String.IsNullOrEmpty(userMasterPage.Picture))
            {
                HeaderUserImage.Source = "usericon.png";
            }
            else
            {
                HeaderUserImage.Source = userMasterPage.Picture;
            }
        }

        private async Task retrieveQuizDataFromServer(Guid quizRoundID)
        {
            // IsBusy brackets the server update so the page's busy state covers it.
            IsBusy = true;

            //Temporary solution
            Settings.LastRetrievalQuizRankings = Settings.MinDate;
            Settings.LastRetrievalQuizRounds = Settings.MinDate;
            Settings.LastRetrievalQuizRoundSponsors = Settings.MinDate;
            await General.updateTablesSilentAsync(false);

            IsBusy = false;
        }

        private async Task SetRankingAsync(Guid quizRoundID)
        {
            // Any missing list triggers a full fetch: server tables, then sponsors from the local
            // database, then IsNewRankingAvailable, which fills each null list because null counts
            // as changed. Its return value is not needed here. Clearing _firstRefresh makes the
            // branch below draw the new lists.
            if (_topRanking == null || _friendsRanking == null || _quizRoundSponsors == null) //No sponsors is empty list not null.
            {
                await retrieveQuizDataFromServer(_currentQuiz.QuizRoundID);
                _quizRoundSponsors = await App.dbConnectionManager.GetAllQuizRoundSponsorsAsync();
                await IsNewRankingAvailable(_currentQuiz.QuizRoundID);
                _firstRefresh = false;
            }
            // The constructor has already drawn the lists it was given, so the first call only
            // clears the flag; lists fetched above are drawn at once.
            // Every later call redraws from whatever IsNewRankingAvailable stored.
            if (_firstRefresh == false)
            {
                SetRanking();
            }
            else
            {
                _firstRefresh = false;
                //No ranking update required because the constructor has drawn the lists it was given.
            }
        }

        /// <summary>
        /// Rebuilds both sections from the stored lists without touching the database. Sponsors are
        /// passed only for the top list and only when there is at least one. An error while
        /// building the top list is logged and leaves that section as far as it got.
        /// </summary>
        private void SetRanking()
        {
            _logger.Debug($"Found {_topRanking?.Count} Top 10 Rankings in internal list.");
            if (_topRanking == null || _topRanking.Count == 0)
            {
                UserRankingTop10StackLayout.IsVisible = false;
            }
            else
            {
                try
                {
                    _logger.Debug("Refresh display of top 10 ranking.");
                    UserRankingTop10StackLayout.Children.Clear();
                    // The top list is cleared before being refilled, so a redraw never duplicates
                    // rows.
                    UserRankingTop10StackLayout.Padding = new Thickness(-10);

                    List<View> views;
                    if (_quizRoundSponsors != null && _quizRoundSponsors.Count > 0)
                    {
                        views = UserListCreator.SetupRankingList(_topRanking, _quizRoundSponsors, isCategory, false, RefreshEverySeconds);
                    }
                    else
                    {
                        views = UserListCreator.SetupRankingList(_topRanking, null, isCategory, false, RefreshEverySeconds);
                    }
                    foreach (View view in views)
                    {
                        UserRankingTop10StackLayout.Children.Add(view);
                    }

                    UserRankingTop10StackLayout.IsVisible = true;
                }
                catch (Exception ex)
                {
                    _logger.Debug("Error updating Ranking Top 10: " + ex.Message + ".");
                    _logger.Debug(ex.StackTrace ?? "");
                }
            }

            _logger.Debug($"Found {_friendsRanking?.Count} friend Quiz-Rankings in internal list outside top 10.");
            if (_friendsRanking == null || _friendsRanking.Count == 0)
            {
                UserRankingFriendsHeader.IsVisible = false;
                UserRankingFriendsStackLayout.IsVisible = false;
            }
            else
            {
                _logger.Debug("Refresh display of friends ranking.");
                UserRankingFriendsStackLayout.Children.Clear();
                var views = UserListCreator.SetupRankingList(_friendsRanking, null, isCategory, true, RefreshEverySeconds);
                foreach (View view in views)
                {
                    UserRankingFriendsStackLayout.Children.Add(view);
                }
                UserRankingFriendsHeader.IsVisible = true;
                UserRankingFriendsStackLayout.IsVisible = true;
            }
            // The outer block stays visible if either section is; the friends header stands for
            // the friends section.
            UserRankingStackLayout.IsVisible = UserRankingTop10StackLayout.IsVisible || UserRankingFriendsHeader.IsVisible;
        }

        /// <summary>
        /// Loads the rankings from the local database and stores any list that differs from the one
        /// on screen. Rounds needing a promo code use the full ranking as the top list and leave
        /// the friends list untouched. Returns true when either list was replaced; in that case all
        /// quiz questions are reloaded so the ticker can show the latest answers.
        /// </summary>
        private async Task<bool> IsNewRankingAvailable(Guid quizRoundID)
        {
            _logger.Debug("IsNewRankingAvailable -> Start.");

            bool showAllUsers = (_currentQuiz != null && _currentQuiz.NeedPromoCode);

            //New Top 10 Ranking
            List<QuizRanking> newTopRanking;
            List<QuizRanking> newFriendsRanking;
            if (showAllUsers)
            {
                newTopRanking = await App.dbConnectionManager.GetQuizRankingAsync(quizRoundID);
                newFriendsRanking = null;
            } else
            {
                newTopRanking = await App.dbConnectionManager.GetQuizRankingTopAsync(quizRoundID, _quizRoundSponsors);
                newFriendsRanking = await App.dbConnectionManager.GetQuizRankingFriendsAsync(quizRoundID, _quizRoundSponsors);
            }

            //Top 10 ranking
            bool refreshDisplayTop10;
            // A list never loaded counts as changed, so the first call always stores and draws it.
            if (_topRanking == null)
            {
                _logger.Debug("TopRanking is not displayed yet. Add now.");
                refreshDisplayTop10 = true;
            }
            else
            {
                refreshDisplayTop10 = IsListUpdated(_topRanking, newTopRanking);
            }
            if (refreshDisplayTop10)
            {
                _topRanking = newTopRanking;
            }

            //Friends ranking
            bool refreshDisplayFriends;
            // In the full-ranking mode the friends list is not compared and keeps its current
            // value.
            if (showAllUsers)
            {
                refreshDisplayFriends = false;
            }
            else
            {
                if (_friendsRanking == null)
                {
                    _logger.Debug("Friends Ranking is not displayed yet. Add now.");
                    refreshDisplayFriends = true;
                }
                else
                {
                    refreshDisplayFriends = IsListUpdated(_friendsRanking, newFriendsRanking);
                }
                if (refreshDisplayFriends)
                {
                    _friendsRanking = newFriendsRanking;
                }
            }

            _logger.Debug($"Need to update Ranking Top 10: {refreshDisplayTop10}. Need to updated Ranking Friends: {refreshDisplayFriends}.");
            //If evaluation and finalization occurs after last update was checked, then new question updates might not be available a new question update to show which answers are correct / false is not available. Therefore update.
            if (refreshDisplayTop10 || refreshDisplayFriends)
            {
                _logger.Debug("Reloading quiz questions to update ticker.");
                await App.dbConnectionManager.RetrieveAllQuizQuestionsAsync();

                //quiz rounds should  have been already updated since score has changed but LastAnsweredQuestionID has not changed.
            }

            return refreshDisplayTop10 || refreshDisplayFriends;
        }

        /// <summary>
        /// Lists of different length always count as changed. Equal lengths are compared position
        /// by position on UserID and Score. Example: old [A 50, B 40] and new [B 55, A 50] differ
        /// at position 0, giving true; identical users, scores and order give false. Changes to
        /// other fields are not detected.
        /// </summary>
        private bool IsListUpdated(List<QuizRanking> oldRanking, List<QuizRanking> newRanking)
        {
            if (oldRanking.Count > newRanking.Count)
            {
                _logger.Debug($"Old Ranking has more members ({oldRanking.Count}) than new ranking ({newRanking.Count}) so list is updated.");
                return true;
            }
            else if (oldRanking.Count < newRanking.Count)
            {
                _logger.Debug($"Old Ranking has less members ({oldRanking.Count}) than new ranking ({newRanking.Count}) so list is updated.");
                return true;
            }
            else
            {
                for (int i = 0; i < oldRanking.Count; i++)
                {
                    //Order may have changed or score may have changed.
                    if (oldRanking[i].UserID != newRanking[i].UserID || oldRanking[i].Score != newRanking[i].Score)
                    {
                        _logger.Debug("New ranking has been supplied by server.");
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// With true, a one-shot timer shows the hint after SwipeDelaySeconds; with false, both
        /// swipe views are hidden at once.
        /// </summary>
        public void ShowSwipe(bool displaySwipe)
        {
            _logger.Debug($"Show Swipe on QuizRanking: {displaySwipe}.");
            if (displaySwipe)
            {
                Device.StartTimer(TimeSpan.FromSeconds(SwipeDelaySeconds), AddSwipeInfo);
                _logger.Debug($"Timer started. Swipe on QuizRanking will be shown in {SwipeDelaySeconds} seconds.");
            }
            else
            {
                if (SwipeAnimation.IsVisible == true)
                {
                    _logger.Debug("Do not show Swipe Animation on Ranking Page anymore.");
                }
                SwipeAnimation.IsVisible = false;
                SwipeLottie.IsVisible = false;
            }
        }

        /// <summary>
        /// Runs on the timer; returning false makes Device.StartTimer call it only once.
        /// </summary>
        private bool AddSwipeInfo()
        {
            _logger.Debug("Show Swipe on Ranking Page now (called by Timer).");
            SwipeLottie.IsVisible = true;
            SwipeAnimation.IsVisible = true;
            return false; //don't recall this async method
        }

        /// <summary>
        /// Stopping the timer comes first so no refresh is started after leaving. All modal pages
        /// are popped before PopToRootAsync, which works on the main page's navigation stack; both
        /// run without animation.
        /// </summary>
        private void OnHeaderBackImageTapped(object sender, EventArgs e)
        {
            _stopTimer = true;
            Device.InvokeOnMainThreadAsync(async () =>
            {
                // Remove stacked modal pages
                while (Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                {
                    await Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync(false);
                }
                // Remove all pages under the root page
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopToRootAsync(false);
            });
        }

        /// <summary>
        /// Does the same as the header back image. Returning true consumes the hardware back press
        /// so the default navigation does not also pop a page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            _logger.Debug("User clicked Android hardware back button.");
            _stopTimer = true;

            Device.InvokeOnMainThreadAsync(async () =>
            {
                // Remove stacked modal pages
                while (Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                {
                    await Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync(false);
                }
                // Remove all pages under the root page
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopToRootAsync(false);
            });

            return true;
        }

        /// <summary>
        /// The rules page is told whether the round is a countdown quiz and whether it needs a
        /// promo code.
        /// </summary>
        private async void OnRulesTapped(object sender, EventArgs e)
        {
            _logger.Debug("Show Quiz Rules.");
            // push a new page onto the window navigation stack
            await Navigation.PushModalAsync(new QuizRulesPage(_currentQuiz.IsCountdownQuiz, _currentQuiz.NeedPromoCode));
        }

        /// <summary>
        /// Archived rounds skip the local database and always ask the server; other rounds use the
        /// local questions and go to the server only when none are stored. A loading dialog covers
        /// the server call, and an alert is shown when no questions can be found either way.
        /// </summary>
        private async void OnAllQuestionsTapped(object sender, EventArgs e)
        {
            General.TrackEvent("Open Quiz Questions Summary Overview.");
            // Show All Questions Page for current Quiz Round
            // get quiz questions for current round
            List<QuizQuestions> questions = null;
            if (_currentQuiz.ScoreEvaluation != "Archived")
            {
                questions = await App.dbConnectionManager.GetQuizQuestionsAsync(_currentQuiz.QuizRoundID);
            }
            if (questions?.Count > 0)
            {
                _logger.Debug($"Found {questions.Count} quiz questions in local database.");
            }
            else
            {
                _logger.Debug("Retrieving quiz questions from server...");
                UserDialogs.Instance.ShowLoading("Fragen werden geladen...");
                questions = await App.dbConnectionManager.RetrieveAllQuizQuestionsAsync(_currentQuiz.QuizRoundID);
                UserDialogs.Instance.HideLoading();
            }
            if (questions?.Count > 0)
            {
                _logger.Debug($"Found {questions?.Count} quiz questions for current {_currentQuiz.ScoreEvaluation} quiz round '{_currentQuiz.QuizRoundID}'");
                await Navigation.PushModalAsync(new QuizQuestionsSummaryPage(questions, _currentQuiz));
            }
            else
            {
                _logger.Debug($"No quiz questions found for current {_currentQuiz.ScoreEvaluation} quiz round '{_currentQuiz.QuizRoundID}'");
                await UserDialogs.Instance.AlertAsync(
                    "Es konnten leider keine Fragen geladen werden. Bitte probiere es später erneut.",
                    "Keine Fragen gefunden"
                );
            }
        }

        private void ShowAnswerOverview_OnTapped(object sender, EventArgs e)
        {
            try
            {
                // Walks four parents up from MainGrid to the carousel holding this page. Index 1
                // is the first answer page, so the jump happens only when the carousel has more
                // than one child. A failed cast or a missing parent is caught and logged.
                var carouselPage = (CarouselPage)MainGrid.Parent.Parent.Parent.Parent;  //Quiz carousel page.
                if (carouselPage.Children.Count > 1)
                {
                    carouselPage.CurrentPage = carouselPage.Children[1];
                }
            }
            catch (Exception ex)
            {
                _logger.Debug("Could not swipe to first answer with button: " + ex.Message);
            }
        }
        /// <summary>
        /// Marks the overall ranking tab active, then redraws from the stored lists without a
        /// fetch.
        /// </summary>
        void RankListTapped(System.Object sender, System.EventArgs e)
        {
            rankLabel.TextDecorations = TextDecorations.Underline;
            rankLabel.FontAttributes = FontAttributes.Bold;
            categoryRankLabel.TextDecorations = TextDecorations.None;
            categoryRankLabel.FontAttributes = FontAttributes.None;
            isCategory = false;
            SetRanking();
        }

        /// <summary>
        /// Marks the category tab active and redraws the stored lists as category ranking.
        /// OnAppearing also calls this when a notification has asked for the category view.
        /// </summary>
        void CategoryRankListTapped(System.Object sender, System.EventArgs e)
        {

            rankLabel.TextDecorations = TextDecorations.None;
            rankLabel.FontAttributes = FontAttributes.None;
            categoryRankLabel.TextDecorations = TextDecorations.Underline;
            categoryRankLabel.FontAttributes = FontAttributes.Bold;
            isCategory = true;
            SetRanking();

        }
    }
}
