/*
 * Shows completed questions in the allCompletedQuestions list and routes taps on its entries to
 * the matching page. A caller feeds lists through SetItemsSource, which remembers the last list so
 * that an unchanged list only restores the scroll position to Settings.LastSeenQuestionId, while
 * pull-to-refresh reloads by the tab stored in Settings.SelectedTabResultSort and sets ItemsSource
 * directly. The tap handlers first look the tapped ID up as a quiz round: quiz rounds go to
 * NavigationService.OpenQuizCarousel, and standalone questions go either to a popup (search tab,
 * and for item taps also myteam) or to a QuestionCarouselPage over a filtered copy of the list.
 * Scrolling is queued to the main thread and reads ItemsSource when it runs. Settings carries the
 * shared state: this view reads the tab, writes ScrollToThisQuestionID on question taps and clears
 * LastSeenQuestionId after each SetItemsSource.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using LanneVia.Data;
using LanneVia.Helpers;
using LanneVia.Views.Quiz;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Results
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResultsListView : ContentView
    {
        /// <summary>
        /// NLog logger named after this class; every handler writes its Debug trace through it.
        /// </summary>
        readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Question ID compared against entries before a QuestionCarouselPage is built; the entry
        /// with this ID is removed from the list handed to the carousel.
        /// </summary>
        Guid AdvertID = Guid.Parse("00000000-1111-0000-0000-000000000000");

        /// <summary>
        /// The last list applied by SetItemsSource, which is the only place that writes it. It
        /// holds the same list object the caller passed, not a copy, so passing that same object
        /// again after changing it counts as unchanged. Refresh sets ItemsSource without touching
        /// this field.
        /// </summary>
        List<Questions> oldQuestions;

        public ResultsListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lets the owner show or hide the list's pull-to-refresh indicator, for example while it
        /// loads data itself.
        /// </summary>
        public void SetIsRefreshing(bool isRefreshing)
        {
            allCompletedQuestions.IsRefreshing = isRefreshing;
        }

        /// <summary>
        /// Binds a new list only when it differs from the previous one, comparing element by
        /// element with SequenceEqual. The first call always binds, because oldQuestions starts as
        /// null. The item template is created once, on the first call, and reused after that.
        /// </summary>
        public void SetItemsSource(List<Questions> completedQuestions)
        {
            if (allCompletedQuestions.ItemTemplate == null)
                allCompletedQuestions.ItemTemplate = new DataTemplate(typeof(Templates.CompletedQuestionsListItemView));

            if (oldQuestions == null || !oldQuestions.SequenceEqual(completedQuestions))
            {
                allCompletedQuestions.ItemsSource = completedQuestions;

                // A new non-empty list is scrolled to its first entry at the start, without
                // animation; an empty list leaves the scroll position alone.
                if ((allCompletedQuestions.ItemsSource as List<Questions>).FirstOrDefault() != null)
                {
                    ScrollToAnswer((allCompletedQuestions.ItemsSource as List<Questions>).FirstOrDefault().ID, ScrollToPosition.Start, false);
                    ScrollToAnswer((allCompletedQuestions.ItemsSource as List<Questions>).FirstOrDefault().ID, ScrollToPosition.Start, false);
                }

                oldQuestions = completedQuestions;
            }
            else
            {
                // Same list as before: the view restores the position the user last saw by
                // animating the remembered question into view. When that ID is Guid.Empty, nothing
                // scrolls.
                ScrollToAnswer(Settings.LastSeenQuestionId, ScrollToPosition.MakeVisible, true);
            }

            // Clearing runs on both branches, so the restore happens at most once per stored ID.
            // This does not cancel the scroll queued above, because ScrollToAnswer captured the ID
            // as a parameter value before this reset.
            Settings.LastSeenQuestionId = Guid.Empty;
        }

        /// <summary>
        /// Pull-to-refresh handler. It first updates tables through General.updateTablesSilentAsync
        /// and then reloads the list for the current tab. Tabs other than current, popular and
        /// myteam (for example search) reload nothing and only stop the indicator. The new list is
        /// set straight on ItemsSource, so oldQuestions and the scroll restore in SetItemsSource
        /// are bypassed.
        /// </summary>
        public async void OnRefreshingCompletedQuestions(object sender, EventArgs e)
        {
            Logger.Debug("OnRefreshingCompletedQuestions (PullToRefresh) -> Start.");
            General.TrackDebugEvent("OnRefreshingCompletedQuestions -> Start.");
            if (Settings.SelectedTabResultSort == "current")
            {
                await General.updateTablesSilentAsync(true);
                // The current and popular queries differ only in the third boolean argument passed
                // to GetAllQuestionsAsync.
                this.allCompletedQuestions.ItemsSource = await App.dbConnectionManager.GetAllQuestionsAsync(true, true, false, false, Guid.Empty, true, false, false);
            }
            else if (Settings.SelectedTabResultSort == "popular")
            {
                await General.updateTablesSilentAsync(true);
                this.allCompletedQuestions.ItemsSource = await App.dbConnectionManager.GetAllQuestionsAsync(true, true, true, false, Guid.Empty, true, false, false);
            }
            else if (Settings.SelectedTabResultSort == "myteam")
            {
                await General.updateTablesSilentAsync(true);
                // The myteam tab is filled by a search on the current user's MyTeam value instead
                // of by GetAllQuestionsAsync.
                this.allCompletedQuestions.ItemsSource = await App.dbConnectionManager.SearchQuestionsAsQuestionsAsync(Settings.CurrentUser.MyTeam);
            }
            // Reached on every tab value, so the refresh indicator always stops once the awaited
            // calls return.
            this.allCompletedQuestions.IsRefreshing = false;
            Logger.Debug("OnRefreshingCompletedQuestions -> End.");
            General.TrackDebugEvent("OnRefreshingCompletedQuestions -> End.");
        }

        /// <summary>
        /// Tap handler driven by a TappedEventArgs whose Parameter must hold the question's Guid.
        /// Unlike allCompletedQuestions_ItemTapped, it has no re-entry guard, and only the search
        /// tab, not myteam, takes the popup path.
        /// </summary>
        public async void OnCompletedQuestionTapped(object sender, EventArgs e)
        {
            Logger.Debug("OnCompletedQuestionTapped");

            var tappedEvent = e as TappedEventArgs;
            // Clears the selection so the row does not stay highlighted and can be tapped again.
            this.allCompletedQuestions.SelectedItem = null;

            Guid questionID = (Guid)tappedEvent.Parameter;
            // A non-null result means the ID belongs to a quiz round, which opens the quiz
            // carousel in the last branch instead of a single question.
            var quiz = App.dbConnectionManager.GetQuizRound(questionID);
            if (quiz == null)
            {
                Logger.Debug($"Tapped Question ID '{questionID}' is a single question, not a quiz round.");
                // Stored before any branch runs, so whichever page opens next can read which
                // question was tapped.
                Settings.ScrollToThisQuestionID = questionID;

                var isSearchPage = Settings.SelectedTabResultSort == "search";
                if (isSearchPage)
                {
                    Logger.Debug($"User is currently on Search Page so open Page in Popup.");
                    UserDialogs.Instance.ShowLoading("Daten werden geladen...");

                    // On the search tab the question is fetched by ID through
                    // RetrieveQuestionAsync rather than taken from the bound list; a null result
                    // triggers a second lookup as a quiz round.
                    Questions question = await App.dbConnectionManager.RetrieveQuestionAsync(questionID);
                    if (question == null)
                    {
                        Logger.Debug($"Could not retrieve question '{questionID}' from Server.");
                        Logger.Debug($"Maybe it's a quiz round? Try to load from server...");
                        QuizRounds quizround = await App.dbConnectionManager.RetrieveQuizroundAsync(questionID);
                        UserDialogs.Instance.HideLoading();
                        if (quizround == null)
                        {
                            Logger.Debug($"It's also not a quizround. Don't know what to do....");
                            await UserDialogs.Instance.AlertAsync("Diese Frage kann leider nicht geladen werden. Bitte probiere es später erneut.", "Frage nicht gefunden");
                        }
                        else
                        {
                            Logger.Debug($"Quizround found with ID '{questionID}'. Open Quiz Carousel.");
                            // Whatever status the fetched round has is overwritten with "Archived"
                            // before it is opened.
                            if (quizround.ScoreEvaluation != "Archived")
                            {
                                Logger.Debug("Score Evaluation is '" + quizround.ScoreEvaluation + "' so setting manually to 'Archived' now.");
                                quizround.ScoreEvaluation = "Archived";
                            }

                            await NavigationService.OpenQuizCarousel(quizround);
                        }
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        await OpenQuestionInPopup(question);
                    }
                }
                else
                {
                    Logger.Debug($"User is currently not on Search Page.");

                    // Builds the carousel list from a copy of the bound list, so filtering here
                    // leaves the displayed rows unchanged.
                    List<Questions> questions = (this.allCompletedQuestions.ItemsSource as List<Questions>).ToList();

                    Logger.Debug($"Remove quiz questions from currently {questions.Count} questions.");
                    // Drops every entry that belongs to a quiz round, so the carousel pages only
                    // through standalone questions. Example: 12 rows, 3 of them with a
                    // QuizRoundID, plus the AdvertID entry, leave 8.
                    questions.RemoveAll(q => q.QuizRoundID != null);

                    questions.RemoveAll(q => q.ID == AdvertID);

                    // In this branch isSearchPage is always false; the carousel opens at
                    // questionID within the filtered list.
                    var questionCarouselPage = new QuestionCarouselPage(
                        questionID: questionID,
                        filteredCompletedQuestions: questions,
                        isCompletedQuestion: true,
                        isCurrentResult: true,
                        isQuizMode: false,
                        isPopularQuestion: Settings.SelectedTabResultSort == "popular",
                        isSearchResult: isSearchPage);
                    
                    await this.Navigation.PushModalAsync(questionCarouselPage);
                }
            }
            else
            {
                Logger.Debug($"Tapped ID '{questionID}' is a quizround, not a single question.");
                await NavigationService.OpenQuizCarousel(quiz);
            }
        }

        /// <summary>
        /// Loads everything a QuizCarouselPage needs for a round and pushes it modally; a null
        /// round only shows an alert. Archived rounds are loaded from the server through the
        /// Retrieve calls, while other rounds read the local store first and fall back to the
        /// server when it is empty.
        /// </summary>
        async Task OpenQuizCarousel(QuizRounds quiz)
        {
            if (quiz != null)
            {
                // A round the user has not fully answered opens with only its open questions; a
                // fully answered one shows all of them.
                var openQuestionsOnly = !quiz.AllQuestionsAnsweredByCurrentUser;

                List<Questions> allQuestions;

                List<QuizRoundSponsors> currentQuizRoundSponsors;

                if (quiz.ScoreEvaluation == "Archived")
                {
                    UserDialogs.Instance.ShowLoading("Rangliste wird geladen...");
                    Logger.Debug($"Given Quiz Round '{quiz.QuizRoundTitle}' is already archived so retrieve all data from server.");
                    // For archived rounds the questions, the sponsors and the complete ranking all
                    // come from the Retrieve calls, with no local read first.
                    allQuestions = await App.dbConnectionManager.RetrieveAllQuestionsAsync(quizRoundID: quiz.QuizRoundID);

                    // With zero questions the loading dialog is hidden before the alert, and no
                    // page opens.
                    if (allQuestions.Count == 0)
                    {
                        UserDialogs.Instance.HideLoading();
                        Logger.Debug($"After loading questions from server, still no questions found for selected quizround '{quiz.QuizRoundTitle}' ({quiz.QuizRoundID})");
                        General.TrackEvent($"No questions found for quiz '{quiz.QuizRoundTitle}' ({quiz.QuizRoundID})");
                        await UserDialogs.Instance.AlertAsync("Es konnten leider keine Fragen für diese Quizrunde geladen werden. Bitte probiere es später erneut.", "Keine Fragen");
                    }
                    else
                    {
                        currentQuizRoundSponsors = await App.dbConnectionManager.RetrieveQuizRoundSponsorsAsync(quiz.QuizRoundID);
                        var top10Ranking = await App.dbConnectionManager.RetrieveAllQuizRankingsAsync(quiz.QuizRoundID); //get complete ranking here

                        var maxRankCount = 10;
                        if (currentQuizRoundSponsors != null)
                            foreach (var quizRoundSponsor in currentQuizRoundSponsors)
                            {
                                if (quizRoundSponsor.EndRank > maxRankCount)
                                    maxRankCount = quizRoundSponsor.EndRank;
                            }

                        UserDialogs.Instance.HideLoading();
                        // The complete ranking from RetrieveAllQuizRankingsAsync fills both
                        // ranking arguments, and no latest-updated question is passed.
                        var quizCarouselPage = new QuizCarouselPage(quiz, allQuestions, openQuestionsOnly, top10Ranking, top10Ranking, currentQuizRoundSponsors, null);
                        await this.Navigation.PushModalAsync(quizCarouselPage);
                    }
                }
                else
                {
                    Logger.Debug($"Get quiz questions for " + quiz.ScoreEvaluation + " quiz from local DB.");
                    // Local read filtered by openQuestionsOnly. An empty list triggers the server
                    // reload below; a null result skips it, because null?.Count == 0 is false.
                    allQuestions = await App.dbConnectionManager.GetAllQuizQuestionsAsync(quiz.QuizRoundID, openQuestionsOnly);

                    if (allQuestions?.Count == 0)
                    {
                        Logger.Debug($"No questions found for selected quizround '{quiz.QuizRoundTitle}' ({quiz.QuizRoundID})");
                        allQuestions = await App.dbConnectionManager.RetrieveAllQuestionsAsync(quizRoundID: quiz.QuizRoundID);

                        if (allQuestions.Count == 0)
                        {
                            Logger.Debug($"After reloading questions from server, still no questions found for selected quizround '{quiz.QuizRoundTitle}' ({quiz.QuizRoundID})");
                            General.TrackEvent($"No questions found for quiz '{quiz.QuizRoundTitle}' ({quiz.QuizRoundID})");
                            await UserDialogs.Instance.AlertAsync("Es konnten leider keine Fragen für diese Quizrunde geladen werden. Bitte probiere es später erneut.", "Keine Fragen");
                        }
                        else
                        {
                            Logger.Debug($"After reloading from server, found {allQuestions.Count}  questions for selected quizround '{quiz.QuizRoundTitle}' ({quiz.QuizRoundID})");
                        }
                    }

                    // The page opens only when questions exist, whether they came from the local
                    // read or from the reload. A null list is skipped here too, since null?.Count
                    // > 0 is false.
                    if (allQuestions?.Count > 0)
                    {
                        // Marks the round as participating only while it is running in UTC.
                        // Example: StartDate yesterday, EndDate tomorrow and IsParticipating false
                        // marks it; a round that has ended is left as it is.
                        if (!quiz.IsParticipating &&
                             quiz.StartDate < DateTime.UtcNow &&
                             quiz.EndDate > DateTime.UtcNow)
                        {
                            Logger.Debug("Mark quiz '" + quiz.QuizRoundTitle + "' as participating.");
                            // The returned round replaces the local variable, so the page receives
                            // the state as SetQuizRoundParticipatingAsync returns it.
                            quiz = await App.dbConnectionManager.SetQuizRoundParticipatingAsync(quiz);
                        }

                        Logger.Debug($"Opening QuizCarousel '{quiz.QuizRoundTitle}' ({quiz.QuizRoundID}) to show {allQuestions.Count} questions.");

                        // The value returned here is not used; the rankings shown are read further
                        // down through GetQuizRankingTopAsync and GetQuizRankingFriendsAsync.
                        await App.dbConnectionManager.RetrieveAllQuizRankingsAsync(quiz.QuizRoundID);
                        currentQuizRoundSponsors = await App.dbConnectionManager.GetQuizRoundSponsorsAsync(quiz.QuizRoundID);
                        if (currentQuizRoundSponsors.Count == 0)
                        {
                            // Sponsors are read locally again only when the table update reports
                            // true; otherwise the empty list is kept.
                            if (await General.updateTableAsync(General.UpdateRequests.QuizRoundSponsors))
                            {
                                Logger.Debug("Sponsors for quiz '" + quiz.QuizRoundTitle + "' is currently empty so retrieve from server now.");
                                currentQuizRoundSponsors = await App.dbConnectionManager.GetQuizRoundSponsorsAsync(quiz.QuizRoundID);
                            }
                        }
                        // The top ranking is resolved in up to three steps: a local read, then a
                        // server retrieve followed by a second local read, and finally the
                        // complete ranking list from the server.
                        List<QuizRanking> currentTop10Ranking = await App.dbConnectionManager.GetQuizRankingTopAsync(quiz.QuizRoundID, currentQuizRoundSponsors);

                        if (currentTop10Ranking == null || currentTop10Ranking.Count == 0)
                        {
                            Logger.Debug("Top 10 for quiz '" + quiz.QuizRoundTitle + "' is currently empty so retrieve from server now.");
                            await App.dbConnectionManager.RetrieveAllQuizRankingsAsync(quiz.QuizRoundID);
                            currentTop10Ranking = await App.dbConnectionManager.GetQuizRankingTopAsync(quiz.QuizRoundID, currentQuizRoundSponsors);
                            if (currentTop10Ranking == null || currentTop10Ranking.Count == 0)
                            {
                                currentTop10Ranking = await App.dbConnectionManager.RetrieveAllQuizRankingsAsync(quiz.QuizRoundID); //get complete ranking here
                            }
                        }

                        // The friends ranking has no fallback and may be null; the log below
                        // guards its count with ?. for that reason.
                        List<QuizRanking> currentFriendRanking = await App.dbConnectionManager.GetQuizRankingFriendsAsync(quiz.QuizRoundID, currentQuizRoundSponsors);
                        Logger.Debug($"Ranking Entries retrieved. Top 10: {currentTop10Ranking.Count}. Friends: {currentFriendRanking?.Count}.");
                        // Passed to the page together with the questions and both rankings.
                        QuizQuestions latestUpdatedQuestion = await App.dbConnectionManager.GetLatestQuizQuestionUpdate(quiz.QuizRoundID);
                        var quizCarouselPage = new QuizCarouselPage(quiz, allQuestions, openQuestionsOnly, currentTop10Ranking, currentFriendRanking, currentQuizRoundSponsors, latestUpdatedQuestion);
                        await this.Navigation.PushModalAsync(quizCarouselPage);
                    }
                }
            }
            else
            {
                await UserDialogs.Instance.AlertAsync("Das Quiz konnte leider nicht geladen werden. Bitte prüfe deine Verbindung und probiere es später erneut.", "Nicht gefunden");
            }
        }

        /// <summary>
        /// Shows a single question in a modal popup after loading its options and answers by ID.
        /// The loading dialog is hidden before any alert, so it never covers one.
        /// </summary>
        async Task OpenQuestionInPopup(Questions q)
        {
            if (q == null)
            {
                await UserDialogs.Instance.AlertAsync("Die Frage konnte leider nicht geladen werden. Bitte prüfe deine Verbindung und probiere es später erneut.", "Nicht gefunden");
            }
            else
            {
                UserDialogs.Instance.ShowLoading("Frage wird geladen...");
                Logger.Debug($"Question '{q.Question}' retrieved from server.");
                List<Data.QuestionOptions> allOptions = await App.dbConnectionManager.RetrieveQuestionOptionsAsync(q.ID);
                Logger.Debug($"Options found for question: {allOptions?.Count}.");

                List<Data.QuestionAnswers> answers = await App.dbConnectionManager.RetrieveQuestionAnswersAsync(q.ID);
                Logger.Debug($"Answers found for question: {answers?.Count}.");

                UserDialogs.Instance.HideLoading();

                // Non-short-circuit ORs; evaluating every operand is harmless because a null
                // allOptions makes allOptions?.Count == 0 false rather than throwing. An empty
                // answers list still opens the popup, while no options or null answers show an
                // alert. Example: 4 options and 0 answers opens the popup.
                if (allOptions == null | allOptions?.Count == 0 | answers == null)
                {
                    await UserDialogs.Instance.AlertAsync("Die Daten zu dieser Frage konnten leider nicht geladen werden. Bitte prüfe deine Verbindung und probiere es später erneut.", "Daten nicht vorhanden");
                }
                else
                {
                    var questionSinglePopupPage = new QuestionSinglePopupPage(q, allOptions, answers);
                    await Navigation.PushModalAsync(questionSinglePopupPage);
                }
            }
        }

        /// <summary>
        /// Re-entry guard for allCompletedQuestions_ItemTapped; while it is true, further item taps
        /// are ignored.
        /// </summary>
        bool questionTapped = false;

        /// <summary>
        /// ListView item-tap handler that routes the tapped Questions the same way as
        /// OnCompletedQuestionTapped, but also sends the myteam tab to the popup path and ignores
        /// taps while an earlier one is still being handled.
        /// </summary>
        async void allCompletedQuestions_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            Logger.Debug("allCompletedQuestions_ItemTapped");

            this.allCompletedQuestions.SelectedItem = null;

            if (!questionTapped)
            {
                // Set before the first await, so a second tap arriving while a page loads finds
                // the flag already raised and does nothing.
                this.questionTapped = true;

                var question = (Questions)e.Item;
                var questionID = question.ID;
                Logger.Debug($"Tapped Question ID is '{questionID}'.");
                var quiz = App.dbConnectionManager.GetQuizRound(questionID);
                if (quiz == null)
                {
                    Logger.Debug($"Tapped Question ID '{questionID}' is a single question, not a quiz round.");
                    Settings.ScrollToThisQuestionID = questionID;

                    var isSearchPage = Settings.SelectedTabResultSort == "search";
                    // Search and myteam both fetch the question by ID and open the popup, instead
                    // of paging through the bound list.
                    if (isSearchPage || Settings.SelectedTabResultSort == "myteam")
                    {
                        Logger.Debug($"User is currently on Search Page so open Page in Popup.");
                        UserDialogs.Instance.ShowLoading("Daten werden geladen...");

                        Questions q = await App.dbConnectionManager.RetrieveQuestionAsync(questionID);
                        if (q == null)
                        {
                            Logger.Debug($"Could not retrieve question '{questionID}' from Server.");
                            Logger.Debug($"Maybe it's a quiz round? Try to load from server...");
                            QuizRounds quizround = await App.dbConnectionManager.RetrieveQuizroundAsync(questionID);
                            UserDialogs.Instance.HideLoading();
                            if (quizround == null)
                            {
                                Logger.Debug($"It's also not a quizround. Don't know what to do....");
                                await UserDialogs.Instance.AlertAsync("Diese Frage kann leider nicht geladen werden. Bitte probiere es später erneut.", "Frage nicht gefunden");
                            }
                            else
                            {
                                Logger.Debug($"Quizround found with ID '{questionID}'. Open Quiz Carousel.");
                                if (quizround.ScoreEvaluation != "Archived")
                                {
                                    Logger.Debug("Score Evaluation is '" + quizround.ScoreEvaluation + "' so setting manually to 'Archived' now.");
                                    // Any status other than "Archived" is overwritten before the
                                    // round is opened.
                                    quizround.ScoreEvaluation = "Archived";
                                }

                                await NavigationService.OpenQuizCarousel(quizround);
                            }
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            await OpenQuestionInPopup(q);
                        }
                    }
                    else
                    {
                        Logger.Debug($"User is currently not on Search Page.");

                        // A copy of the list bound as ItemsSource, so removing the quiz and advert
                        // entries below leaves the bound list and its snapshot as they are.
                        List<Questions> questions = (this.allCompletedQuestions.ItemsSource as List<Questions>).ToList();

                        Logger.Debug($"Remove quiz questions from currently {questions.Count} questions.");
                        // Only standalone questions stay in the list handed to the carousel;
                        // entries whose ID equals AdvertID are removed on the next line.
                        questions.RemoveAll(q => q.QuizRoundID != null);

                        questions.RemoveAll(q => q.ID == AdvertID);

                        var questionCarouselPage = new QuestionCarouselPage(
                            questionID: questionID,
                            filteredCompletedQuestions: questions,
                            isCompletedQuestion: true,
                            isCurrentResult: true,
                            isQuizMode: false,
                            isPopularQuestion: Settings.SelectedTabResultSort == "popular",
                            isSearchResult: isSearchPage);
                        
                        await this.Navigation.PushModalAsync(questionCarouselPage);
                    }
                }
                else
                {
                    Logger.Debug($"Tapped ID '{questionID}' is a quizround, not a single question.");
                    await NavigationService.OpenQuizCarousel(quiz);
                }

                // Reset only after the awaited navigation returns, so taps stay blocked for the
                // whole time this handler runs.
                this.questionTapped = false;
            }
        }

        /// <summary>
        /// Opens the comments page for a tapped standalone question. A tap on a quiz round opens
        /// the quiz carousel instead, and a missing TappedEventArgs is only tracked as an event.
        /// The lookup uses GetQuizRoundAsync, not the synchronous GetQuizRound used by the other
        /// tap handlers.
        /// </summary>
        async void OnCompletedCommentsTapped(object sender, EventArgs e)
        {
            this.allCompletedQuestions.SelectedItem = null;
            General.TrackEvent("User opens CommentPage from results page");
            var tappedEvent = e as TappedEventArgs;

            if (tappedEvent == null)
                General.TrackEvent("Error: Could not open commentpage because TappedEvent is not found.");
            else
            {
                // The tap's Parameter must hold the question Guid; this cast expects exactly that
                // type.
                Guid questionID = (Guid)tappedEvent.Parameter;

                var quiz = await App.dbConnectionManager.GetQuizRoundAsync(questionID);
                if (quiz == null)
                {
                    Logger.Debug($"Tapped Question ID '{questionID}' is a single question, not a quiz round.");
                    await Navigation.PushModalAsync(new QuestionCommentsPage(questionID));
                }
                else
                {
                    Logger.Debug($"Tapped ID '{questionID}' is a quizround, not a single question.");
                    await NavigationService.OpenQuizCarousel(quiz);
                }
            }
        }

        /// <summary>
        /// Scrolls the list so the question with the given ID sits at the requested position.
        /// Nothing happens when no entry matches or when ItemsSource is not a
        /// List&lt;Questions&gt;.
        /// </summary>
        public void ScrollToAnswer(Guid id, ScrollToPosition scrollToPosition, bool animated)
        {
            Logger.Debug($"Scroll to question '{id}'.");
            // The scroll is queued on the UI thread, so the lookup below uses whatever ItemsSource
            // holds when the queued action runs, not when this method is called.
            Device.BeginInvokeOnMainThread(() =>
            {
                var allQuestions = this.allCompletedQuestions.ItemsSource as List<Questions>;
                // Nothing scrolls for an empty id, such as no last seen question.
                if (allQuestions != null && id != Guid.Empty)
                {
                    // Linear search; only the first entry with a matching ID is scrolled to, and
                    // the return ends the loop there.
                    foreach (Questions q in allQuestions)
                    {
                        if (q.ID == id)
                        {
                            this.allCompletedQuestions.ScrollTo(q, scrollToPosition, animated);
                            Logger.Debug($"Scrolled to Question '{q.ID}'.");
                            return;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Also reports true when ItemsSource holds something other than a List&lt;Questions&gt;,
        /// since the as cast then yields null.
        /// </summary>
        public bool IsListNullOrEmpty()
        {
            var allQuestions = this.allCompletedQuestions.ItemsSource as List<Questions>;
            return allQuestions == null || allQuestions.Count() == 0;
        }
    }
}
