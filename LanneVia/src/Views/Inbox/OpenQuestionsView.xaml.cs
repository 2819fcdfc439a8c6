/*
 * Shows the user's open questions as a grouped list, or an "all done" panel when none are left,
 * and routes taps on list rows to the matching page. SetActiveTabAsync fetches the questions and
 * rebuilds the groups when the list has changed or a rebuild is forced. Each rebuild is capped at
 * 20 rows per block (Settings.AppMax20QuestionBlockCount) and cut off after the row whose ID is in
 * Settings.LastQuestionID. OnOpenQuestionTappedAsync writes that cut-off ID back into Settings, so
 * it shapes the next rebuild. Pull-to-refresh, both load-more buttons and RefreshOnAppearing all
 * end in SetActiveTabAsync. SetAllDoneView fills the empty state with a quote, friends' comments,
 * a rotating comment carousel and a short-lived checkmark.
 */
using LanneVia.Data;
using LanneVia.Helpers;
using LanneVia.Views.Quiz;
using LanneVia.Views.Static;
using LanneVia.Views.Templates;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NLog;
using System.Collections.Generic;
using System;
using Xamarin.Essentials;
using System.Collections.ObjectModel;
using System.Linq;
using Acr.UserDialogs;
using System.Threading.Tasks;
using Lottie.Forms;

namespace LanneVia.Views.Inbox
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpenQuestionsView : ContentView
    {
        /// <summary>
        /// One logger for this view, named after its class.
        /// </summary>
        private readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Question list from the latest database read in SetActiveTabAsync, before grouping,
        /// adverts or the block cap are applied.
        /// </summary>
        private List<Questions> currentQuestionsUnGrouped = null;
        /// <summary>
        /// Question list the shown groups were last built from; SetActiveTabAsync compares a new
        /// read against it and skips the rebuild when the two sequences match. Null or empty also
        /// makes the all-done path clear LastQuestionID.
        /// </summary>
        private List<Questions> oldQuestionsUnGrouped = null;
        /// <summary>
        /// Quote shown on the all-done panel, kept so later calls to SetAllDoneView reuse it
        /// instead of picking a new one.
        /// </summary>
        private Quotes currentQuote = null;
        /// <summary>
        /// Row ID that marks an advert row: taps on it are handled apart, and it is left out of the
        /// open-question counters and the question carousel list.
        /// </summary>
        private Guid AdvertID = new Guid("00000000-1111-0000-0000-000000000000");
        /// <summary>
        /// Row ID that marks a separator row: taps on it do nothing, and it is not counted as an
        /// open question.
        /// </summary>
        private Guid QuestionSeparatorID = new Guid("00000000-2222-0000-0000-000000000000");
        /// <summary>
        /// Comments the rotating carousel on the all-done panel cycles through; ShowNextComment
        /// indexes into it.
        /// </summary>
        private List<QuestionComments> latestCommentsForCarousel;
        /// <summary>
        /// Index of the comment the carousel currently shows. It is -1 until the first
        /// ShowNextComment call, and SetAllDoneView starts the carousel timer only while it is
        /// still negative.
        /// </summary>
        private int lastCommentCounter = -1;
        /// <summary>
        /// Set while a tap is being handled, so taps that arrive before the awaited navigation
        /// finishes are ignored.
        /// </summary>
        private bool questionTapped = false;

        public OpenQuestionsView()
        {
            // Must run first: it creates the named XAML elements (allOpenQuestions,
            // AllDonePullToRefresh and the rest) that the following lines use.
            InitializeComponent();
            AllDonePullToRefresh.BindingContext = new PullToRefreshViewModel();
            // Fills the list with placeholder rows so something is visible before
            // SetActiveTabAsync has loaded real questions.
            LoadSkeleton();
        }

        /// <summary>
        /// Builds one group holding four rows whose only data is the skeleton image in each inbox
        /// image slot. The template selector then renders them like real questions until the first
        /// rebuild replaces the ItemsSource.
        /// </summary>
        private void LoadSkeleton()
        {
            QuestionsGrouped skeletonQuestionGroup = new QuestionsGrouped("LanneVia Fragen");
            for (int i = 0; i < 4; i++)
            {
                skeletonQuestionGroup.Add(new Questions
                {
                    ImageUrlInboxBreaking = "question_skeleton.png",
                    ImageUrlInboxHighlight = "question_skeleton.png",
                    ImageUrlInbox = "question_skeleton.png"
                });
            }
            ObservableCollection<QuestionsGrouped> skeletonGroupedQuestions = new ObservableCollection<QuestionsGrouped>();
            if (skeletonQuestionGroup.Count > 0)
            {
                skeletonGroupedQuestions.Add(skeletonQuestionGroup);
            }
            allOpenQuestions.ItemsSource = skeletonGroupedQuestions;
            // The template selector is set only once; the rebuild in SetActiveTabAsync checks the
            // same way, so whichever runs first assigns it.
            if (allOpenQuestions.ItemTemplate == null)
            {
                allOpenQuestions.ItemTemplate = new Templates.OpenQuestionsTemplateSelector();
            }
        }

        /// <summary>
        /// Shows the correct state first from the current list, then reads the questions, rebuilds
        /// the groups if needed, checks the state again against the rebuilt list and finally
        /// scrolls. force rebuilds even when the list is unchanged; scrollToTop false keeps the
        /// scroll position, which RefreshOnAppearing uses.
        /// </summary>
        public async Task SetActiveTabAsync(bool force = false, bool scrollToTop = true)
        {
            // The same test runs again after the rebuild. This first pass uses the list as it is
            // shown before fetching, so the correct panel appears while the update is awaited. The
            // marker "LastQuestionOfBlockAnswered" in LastQuestionID forces the all-done panel
            // even when rows remain.
            if ((allOpenQuestions.ItemsSource != null && ((ObservableCollection<QuestionsGrouped>)allOpenQuestions.ItemsSource).Count == 0) || Settings.LastQuestionID == "LastQuestionOfBlockAnswered")
            {
                Logger.Debug("No open questions. Show AllDone View.");
                // The checkmark flag and the cut-off ID are reset only when no question list has
                // been built yet, or the last one was empty.
                if (oldQuestionsUnGrouped == null || oldQuestionsUnGrouped.Count == 0)
                {
                    // With the marker set, the checkmark counts as not yet shown, so
                    // SetAllDoneView plays it. Any other LastQuestionID marks it as already shown.
                    Settings.HasShownAnimatedCheckmark = Settings.LastQuestionID != "LastQuestionOfBlockAnswered";
                    Settings.LastQuestionID = string.Empty;
                }
                allOpenQuestions.IsVisible = false;
                AllDonePullToRefresh.IsVisible = true;
                // Load-more is offered only when the marker is still in LastQuestionID and rows
                // exist. If the block above has just cleared LastQuestionID, this argument is
                // false.
                SetAllDoneView(Settings.LastQuestionID == "LastQuestionOfBlockAnswered" && allOpenQuestions.ItemsSource != null && ((ObservableCollection <QuestionsGrouped>)allOpenQuestions.ItemsSource).Count != 0);
                General.TrackEvent("Show AllDone View");
                // Once everything is answered, the cap goes back to one block of 20 rows.
                Settings.AppMax20QuestionBlockCount = 1;
            } else
            {
                allOpenQuestions.IsVisible = true;
                AllDonePullToRefresh.IsVisible = false;
                Settings.HasShownAnimatedCheckmark = false;

                // The "first time in question inbox" event is tracked only once, and only for
                // users for whom HasUsedSwipe is false.
                if (Settings.DidQuestionsSeen == false && Settings.HasUsedSwipe == false)
                {
                    LanneVia.Helpers.General.TrackEvent("User is first time in question inbox");
                    Settings.DidQuestionsSeen = true;
                }
            }

            // Both spinners run only while Settings.isUpdateNecessary reports that the last
            // question retrieval is older than Constants.questionsUpdateInterval, and both are
            // turned off once the read below finishes.
            allOpenQuestions.IsRefreshing = Settings.isUpdateNecessary(Settings.LastRetrievalQuestions, Constants.questionsUpdateInterval);
            AllDonePullToRefresh.IsRefreshing = Settings.isUpdateNecessary(Settings.LastRetrievalQuestions, Constants.questionsUpdateInterval);
            await General.updateTableAsync(LanneVia.Helpers.General.UpdateRequests.Questions, false, true);
            // The result becomes currentQuestionsUnGrouped; the rebuild below and the load-more
            // check compare against its Count.
            currentQuestionsUnGrouped = await App.dbConnectionManager.GetAllQuestionsAsync(true, false, false, true);
            allOpenQuestions.IsRefreshing = false;
            AllDonePullToRefresh.IsRefreshing = false;

            // SequenceEqual compares element by element with the element type's own equality. An
            // unchanged list therefore skips the whole rebuild, footer and scroll-to-top unless
            // force is set.
            if ((oldQuestionsUnGrouped == null || !oldQuestionsUnGrouped.SequenceEqual(currentQuestionsUnGrouped)) || force)
            {
                // Stored before building, so the next call compares against this read.
                oldQuestionsUnGrouped = currentQuestionsUnGrouped;

                QuestionsGrouped groupOpenQuestionsOutcomeOriented = new QuestionsGrouped("LanneVia Fragen");
                QuestionsGrouped groupOpenQuestionsProductOriented = new QuestionsGrouped("Fan Fragen");

                // OnOpenQuestionTappedAsync fills AppLastQuestionIDChangeQuiz when the last listed
                // row was a quiz, because quizzes are removed from the carousel list. Copying it
                // here restores that quiz row as the cut-off point.
                if (Settings.AppLastQuestionIDChangeQuiz != string.Empty)
                {
                    Settings.LastQuestionID = Settings.AppLastQuestionIDChangeQuiz;
                }

                // Every fetched question goes into the "LanneVia Fragen" group; the "Fan Fragen"
                // group is only added when it has rows.
                foreach (Questions item in currentQuestionsUnGrouped)
                {
                    groupOpenQuestionsOutcomeOriented.Add(item);
                }

                ObservableCollection<QuestionsGrouped> currentQuestionsGrouped = new ObservableCollection<QuestionsGrouped>();

                if (groupOpenQuestionsOutcomeOriented.Count > 0)
                {
                    currentQuestionsGrouped.Add(groupOpenQuestionsOutcomeOriented);
                }

                if (groupOpenQuestionsProductOriented.Count > 0)
                {
                    currentQuestionsGrouped.Add(groupOpenQuestionsProductOriented);
                }

                Logger.Debug("Found " + currentQuestionsUnGrouped.Count + " open questions for current user.");
                General.TrackDebugEvent("Found " + currentQuestionsUnGrouped.Count + " open questions for current user.");

                // The advert rows below are inserted only while showAdMobInbox is true; otherwise
                // adInboxCurrentPosition is -1 and adInboxRow is null.
                bool showAdMobInbox = false;
                int advertsInBlockCount = 0;
                int currentQuestionCounter = 0;

                int adInboxCurrentPosition;
                Questions adInboxRow;
                if (showAdMobInbox)
                {
                    Logger.Debug("Show Advert in Inbox.");
                    General.TrackDebugEvent("Show Advert in Inbox.");

                    // adInboxCurrentPosition is a 1-based row number; after each insert it moves
                    // on by ConfigValues.AdvertInboxRowRepeat().
                    adInboxCurrentPosition = ConfigValues.AdvertInboxRowPosition();
                    adInboxRow = new Questions { Question = string.Empty, ID = AdvertID, ImageURLResult = "Google AdMob", ImageCopyrightResult = "Google AdMob" };
                }
                else
                {
                    adInboxCurrentPosition = -1;
                    adInboxRow = null;
                }
                
                // Holds the questions in order, with advert rows placed at their configured
                // positions; the capped groups are rebuilt from this list.
                List<Questions> articlesWithAdvert = new List<Questions>();

                foreach (Questions article in groupOpenQuestionsOutcomeOriented)
                {
                    // The advert goes in when the next row to be added would land on its position.
                    // Example: position 3 puts it after two questions, as row 3.
                    if (showAdMobInbox && articlesWithAdvert.Count + 1 == adInboxCurrentPosition)
                    {
                        Logger.Debug($"Added Advert at Row {adInboxCurrentPosition}.");
                        articlesWithAdvert.Add(adInboxRow);

                        // An advert is counted in advertsInBlockCount only if it falls inside the
                        // visible block. This lets the advert take a row without displacing a
                        // question.
                        if (adInboxCurrentPosition <= (Settings.AppMax20QuestionBlockCount * 20) + advertsInBlockCount)
                        {
                            advertsInBlockCount++;
                        }

                        adInboxCurrentPosition += ConfigValues.AdvertInboxRowRepeat();
                    }

                    articlesWithAdvert.Add(article);
                }

                // Both are emptied so the same group objects can be refilled, this time capped and
                // cut off at LastQuestionID.
                groupOpenQuestionsOutcomeOriented.Clear();
                currentQuestionsGrouped.Clear();

                // Counted adverts lower the start of the counter, so they do not use up question
                // slots. Example: one block (limit 20) with one advert inside it gives
                // advertsInBlockCount 1. The counter starts at 0, so 21 rows fit: 20 questions plus the
                // advert.
                int questionCounter = 1 - advertsInBlockCount;

                // Walks the rows in order. Each row is kept while questionCounter is within the
                // cap. The row whose ID equals LastQuestionID is always kept and ends the walk.
                foreach (Questions article in articlesWithAdvert)
                {
                    // LastQuestionID holds Guid.ToString() output, set in
                    // OnOpenQuestionTappedAsync, so the string formats match.
                    if (article.ID.ToString() != Settings.LastQuestionID)
                    {
                        // Example with one block and no adverts: the counter starts at 1, so rows
                        // 1 to 20 are kept. Rows 21 and later are skipped but still counted, and
                        // the loop carries on in case the cut-off row comes later.
                        if (questionCounter <= (Settings.AppMax20QuestionBlockCount * 20))
                        {
                            // currentQuestionCounter counts only real questions; it becomes the
                            // number in the footer text.
                            if (article.ID != AdvertID && article.ID != QuestionSeparatorID)
                            {
                                currentQuestionCounter++;
                            }

                            groupOpenQuestionsOutcomeOriented.Add(article);
                        }
                    }
                    else
                    {
                        if (article.ID != AdvertID && article.ID != QuestionSeparatorID)
                        {
                            currentQuestionCounter++;
                        }
                        Console.WriteLine("Found last question");
                        groupOpenQuestionsOutcomeOriented.Add(article);
                        // Rows after the last question the user reached stay hidden until
                        // LastQuestionID is cleared, for example by a load-more button.
                        break;
                    }
                    
                    questionCounter++;
                }

                if (groupOpenQuestionsOutcomeOriented.Count > 0)
                {
                    currentQuestionsGrouped.Add(groupOpenQuestionsOutcomeOriented);
                }

                // The "Fan Fragen" group is filled only while the first list is shorter than the
                // cap, and it continues the row count from there.
                if (groupOpenQuestionsProductOriented.Count > 0 && articlesWithAdvert.Count < Settings.AppMax20QuestionBlockCount * 20)
                {
                    // Row numbering for this group continues from the length of the first list, so
                    // both groups share one cap.
                    int currentRow = articlesWithAdvert.Count;
                    QuestionsGrouped groupOpenQuestionsProductOrientedCopy = new QuestionsGrouped("Fan Fragen");

                    foreach (Questions item in groupOpenQuestionsProductOriented)
                    {
                        if (item.ID.ToString() != Settings.LastQuestionID)
                        {
                            if (currentRow <= Settings.AppMax20QuestionBlockCount * 20)
                            {
                                if (item.ID != AdvertID && item.ID != QuestionSeparatorID)
                                {
                                    currentQuestionCounter++;
                                }
                                groupOpenQuestionsProductOrientedCopy.Add(item);
                            }
                        }
                        else
                        {
                            if (item.ID != AdvertID && item.ID != QuestionSeparatorID)
                            {
                                currentQuestionCounter++;
                            }
                            Console.WriteLine("Found last question");
                            groupOpenQuestionsProductOrientedCopy.Add(item);
                            break;
                        }
                        currentRow++;
                    }

                    // The copy is added even when no row was kept, unlike the first group, which
                    // is added only when it has rows.
                    currentQuestionsGrouped.Add(groupOpenQuestionsProductOrientedCopy);
                }

                // Assigning a new collection replaces the skeleton or the previous list in one
                // step.
                allOpenQuestions.ItemsSource = currentQuestionsGrouped;
                if (allOpenQuestions.ItemTemplate == null)
                {
                    allOpenQuestions.ItemTemplate = new Templates.OpenQuestionsTemplateSelector();
                }

                General.TrackEvent("User shown Admob inbox advert.");
                General.TrackEvent("Show open Questions");

                Label footerText = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(10, 30),
                    TextColor = (Color)Application.Current.Resources["AppTextColor"]
                };

                StackLayout footerView = new StackLayout();
                footerView.Children.Add(footerText);

                int allItemsCount = 0;

                // allItemsCount is the number of rows shown, advert rows included. With no groups
                // it stays 0.
                switch (currentQuestionsGrouped.Count)
                {
                    case 1:
                        allItemsCount = currentQuestionsGrouped[0].Count;
                        break;
                    case 2:
                        allItemsCount = currentQuestionsGrouped[0].Count;
                        allItemsCount += currentQuestionsGrouped[1].Count;
                        break;
                }

                // Example: 1 gives the singular text; 0 or 5 give "Du hast noch 0 offene Fragen"
                // or "Du hast noch 5 offene Fragen".
                footerText.Text = currentQuestionCounter == 1 ? "Du hast eine offene Frage" : $"Du hast noch {currentQuestionCounter} offene Fragen";

                // The button appears when fewer rows are shown than were fetched, for instance 20
                // shown out of 25 because of the block cap.
                if (allItemsCount < currentQuestionsUnGrouped.Count)
                {
                    Logger.Debug("It's the first app start so also show LoadMore-Button.");
                    Button loadMoreButton = new Button
                    {
                        BackgroundColor = (Color)Application.Current.Resources["ButtonSelectedBackgroundColor"],
                        TextColor = (Color)Application.Current.Resources["ButtonSelectedTextColor"],
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Padding = new Thickness(10, 0),
                        Margin = new Thickness(10),
                        Text = "Mehr Fragen laden"
                    };
                    // Raises the cap by 20 rows and clears the cut-off, then rebuilds through
                    // RefreshOnAppearing, which forces the rebuild and keeps the scroll position.
                    loadMoreButton.Clicked += async (sender, e) =>
                    {
                        Logger.Debug("Tapped LoadMore Button.");
                        Settings.AppMax20QuestionBlockCount++;
                        Settings.LastQuestionID = string.Empty;
                        await RefreshOnAppearing();
                    };
                    
                    footerView.Children.Add(loadMoreButton);
                }
                
                // The footer is replaced on every rebuild, so the count and the button always
                // match the current list.
                allOpenQuestions.Footer = footerView;

                if (scrollToTop && allOpenQuestions.ItemsSource != null && ((ObservableCollection<QuestionsGrouped>)allOpenQuestions.ItemsSource).Count > 0)
                {
                    // Scroll to top. If this does not work out, force another time.
                    if (((ObservableCollection<QuestionsGrouped>)allOpenQuestions.ItemsSource).FirstOrDefault().Count > 0) ScrollToQuestion(((ObservableCollection<QuestionsGrouped>)allOpenQuestions.ItemsSource).FirstOrDefault().FirstOrDefault().ID, ScrollToPosition.Start, false);
                    if (((ObservableCollection<QuestionsGrouped>)allOpenQuestions.ItemsSource).FirstOrDefault().Count > 0) ScrollToQuestion(((ObservableCollection<QuestionsGrouped>)allOpenQuestions.ItemsSource).FirstOrDefault().FirstOrDefault().ID, ScrollToPosition.Start, false);
                }

                // Cleared after a rebuild, so the later scroll to the last seen question happens
                // only when the list was left unchanged.
                Settings.LastSeenQuestionId = Guid.Empty;
            }

            // Checked again against the rebuilt list and the LastQuestionID that may have been
            // restored above; the branches match the first check.
            if ((allOpenQuestions.ItemsSource != null && ((ObservableCollection<QuestionsGrouped>)allOpenQuestions.ItemsSource).Count == 0) || Settings.LastQuestionID == "LastQuestionOfBlockAnswered")
            {
                Logger.Debug("No open questions. Show AllDone View.");
                if (oldQuestionsUnGrouped == null || oldQuestionsUnGrouped.Count == 0)
                {
                    Settings.HasShownAnimatedCheckmark = Settings.LastQuestionID != "LastQuestionOfBlockAnswered";
                    Settings.LastQuestionID = string.Empty;
                }
                allOpenQuestions.IsVisible = false;
                AllDonePullToRefresh.IsVisible = true;
                SetAllDoneView(Settings.LastQuestionID == "LastQuestionOfBlockAnswered" && allOpenQuestions.ItemsSource != null && ((ObservableCollection<QuestionsGrouped>)allOpenQuestions.ItemsSource).Count != 0);
                General.TrackEvent("Show AllDone View");
                Settings.AppMax20QuestionBlockCount = 1;
            }
            else
            {
                allOpenQuestions.IsVisible = true;
                AllDonePullToRefresh.IsVisible = false;
                Settings.HasShownAnimatedCheckmark = false;

                if (Settings.DidQuestionsSeen == false && Settings.HasUsedSwipe == false)
                {
                    LanneVia.Helpers.General.TrackEvent("User is first time in question inbox");
                    Settings.DidQuestionsSeen = true;
                }
            }

            // Queued on the main thread so the scroll runs after the list changes above have been
            // applied. QuestionIdToScroll wins over LastSeenQuestionId, and each is reset after
            // use, so each request scrolls only once.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                if (Settings.QuestionIdToScroll != Guid.Empty)
                {
                    ScrollToQuestion(Settings.QuestionIdToScroll, ScrollToPosition.MakeVisible, true);
                    Settings.QuestionIdToScroll = Guid.Empty;
                } else if (Settings.LastSeenQuestionId != Guid.Empty)
                {
                    ScrollToQuestion(Settings.LastSeenQuestionId, ScrollToPosition.MakeVisible, true);
                    Settings.LastSeenQuestionId = Guid.Empty;
                }
            });
        }

        /// <summary>
        /// Wired to list selection. It reads the tapped row, clears the selection so the same row
        /// can be chosen again, then branches on advert, separator, quiz, chat or plain question.
        /// </summary>
        public async void OnOpenQuestionTappedAsync(object sender, EventArgs e)
        {
            Questions q = (Questions)((ListView)sender).SelectedItem;
            ((ListView)sender).SelectedItem = null;

            // Later taps are dropped until questionTapped is reset at the end of this handler.
            if (!questionTapped)
            {
                questionTapped = true;

                // Advert rows are handled here, and the checks below then run for them as well.
                if (q.ID == AdvertID)
                {
                    Logger.Debug("User tapped on advert.");
                    
                    // The AdMob row built in SetActiveTabAsync carries "Google AdMob" as its URL,
                    // so tapping it opens nothing.
                    if (q.ImageURLResult == "Google AdMob")
                    {
                        Logger.Debug("It's a google Admob. Seems user did not tap the advert but the blank space next to it.");
                    }
                    else
                    {
                        LanneVia.Helpers.General.TrackEvent("User tapped inbox advert '" + q.ImageCopyrightResult + "'.");
                        try
                        {
                            // Other advert rows keep their target URL in ImageURLResult; a failing
                            // Uri or launch is only logged.
                            await Launcher.OpenAsync(new Uri(q.ImageURLResult));
                        }
                        catch (Exception ex)
                        {
                            Logger.Debug(ex.Message);
                        }
                    }
                }

                if (q.ID == QuestionSeparatorID)
                {
                    Logger.Debug("User tapped on separator, do nothing.");
                } else if (q.QuestionType == "Quiz")
                {
                    if (Settings.AppStartCounter == 1)
                    {
                        LanneVia.Helpers.General.TrackEvent("User opened Quiz on his first visit.");
                    } else
                    {
                        LanneVia.Helpers.General.TrackEvent("User opened Quiz.");
                    }

                    Logger.Debug("It's a quiz. So let's see what to do...");

                    try
                    {
                        // Reads the quiz round for the row's ID; null means it is not in the local
                        // data, which leads to the reload page below.
                        QuizRounds quiz = App.dbConnectionManager.GetQuizRound(q.ID);

                        if (quiz != null)
                        {
                            bool showFirstOpenQuestion;
                            bool showPromoCodePage;

                            // A promo code is asked for only when the user is not yet
                            // participating and the round needs one; every other case opens the
                            // quiz carousel.
                            if (quiz.IsParticipating || !quiz.NeedPromoCode)
                            {
                                showFirstOpenQuestion = true;
                                showPromoCodePage = false;
                            }
                            else
                            {
                                showPromoCodePage = true;
                                showFirstOpenQuestion = false;
                            }

                            Logger.Debug($"Quiz: '{quiz.QuizRoundID}': Show PromoCode Page: {showPromoCodePage}. " + $"Show First Open Question: {showFirstOpenQuestion}. Is Participating: {quiz.IsParticipating}. " + $"Need Promo Code: {quiz.NeedPromoCode}.");

                            if (showPromoCodePage)
                            {
                                await Navigation.PushAsync(new EnterPromoCodePage(quiz));
                            }
                            else if (showFirstOpenQuestion)
                            {
                                Logger.Debug("Check whether there are any quiz questions for selected quizround.");
                                // Opening goes through NavigationService.OpenQuizCarousel, not
                                // through the private method of the same name in this class.
                                await NavigationService.OpenQuizCarousel(quiz);
                            }
                            else
                            {
                                Logger.Debug("Nothing to do...?");
                            }

                            // For rounds evaluated as "Finished", the round's date is set to the
                            // current local time after navigating.
                            if (quiz.ScoreEvaluation == "Finished")
                            {
                                await App.dbConnectionManager.SetQuestionDate(quiz.QuizRoundID, null, DateTime.Now);
                            }
                        }
                        else
                        {
                            Logger.Debug($"Quiz '{q.ID}' was not found. Maybe reload data?");
                            // A quiz row whose round cannot be found locally leads to a modal page
                            // that reloads the data.
                            await Navigation.PushModalAsync(new ReloadAllDataPage());
                        }
                    } catch (Exception ex)
                    {
                        LanneVia.Helpers.General.TrackException("Error opening open quiz: ", ex);
                    }
                } else if (q.QuestionType.Contains("Chat"))
                {
                    try
                    {
                        Logger.Debug($"User wants to start chat '{q.Question}' ({q.ID}).");
                        // Any question type containing "Chat" (case-sensitive) opens the comments
                        // page for that row's ID.
                        await Navigation.PushModalAsync(new QuestionCommentsPage(q.ID));
                    } catch (Exception ex)
                    {
                        LanneVia.Helpers.General.TrackException("Error opening chat: ", ex);
                    }
                } else
                // question from here
                {
                    try
                    {
                        Logger.Debug($"User tapped on open question '{q.Question}' ({q.ID}).");
                        General.TrackEvent("User clicked on open question in inbox");

                        // Builds the carousel's question list from the rows currently shown, so it
                        // follows the same order, cap and cut-off as the inbox.
                        List<Questions> allQuestions = new List<Questions>();

                        foreach (QuestionsGrouped group in (ObservableCollection<QuestionsGrouped>)allOpenQuestions.ItemsSource)
                        {
                            foreach (Questions question in group)
                            {
                                allQuestions.Add(question);
                            }
                        }

                        // Chats and adverts are removed before the last row is taken, so neither
                        // can become the cut-off point.
                        allQuestions.RemoveAll(qa => qa.QuestionType.Contains("Chat"));
                        allQuestions.RemoveAll(qa => qa.ID == AdvertID);

                        // Last() throws on an empty list; the catch below then tracks it as an
                        // error opening the question.
                        Guid lastQuestionIdOfList = allQuestions.Last().ID;
                        // The last listed row becomes the cut-off for the next rebuild in
                        // SetActiveTabAsync.
                        Settings.LastQuestionID = lastQuestionIdOfList.ToString();
                        allQuestions.RemoveAll(qa => qa.QuestionType == "Quiz");

                        // Example: rows [Q1, Q2, Quiz3] set LastQuestionID to Quiz3's ID. Quiz3 is
                        // then removed, so it is not found and is saved in
                        // AppLastQuestionIDChangeQuiz. SetActiveTabAsync copies it back into
                        // LastQuestionID on its next rebuild.
                        if (allQuestions.Find(carousellQuestions => carousellQuestions.ID.ToString() == Settings.LastQuestionID) == null)
                        {
                            Settings.AppLastQuestionIDChangeQuiz = Settings.LastQuestionID;
                        }
                        else
                        {
                            Settings.AppLastQuestionIDChangeQuiz = string.Empty;
                        }

                        // The carousel opens at the tapped question and gets the filtered list.
                        await Navigation.PushModalAsync(new QuestionCarouselPage(q.ID, allQuestions));
                    }
                    catch (Exception ex)
                    {
                        LanneVia.Helpers.General.TrackException("Error opening question: ", ex);
                    }
                }

                // Reset here, after the awaited navigation, so the next tap is accepted.
                questionTapped = false;
            }
        }

        /// <summary>
        /// Pull-to-refresh handler. Within two minutes of a busy server status it only shows the
        /// busy alert without asking the server again; otherwise it checks the server status and
        /// then either alerts or updates everything and forces a rebuild.
        /// </summary>
        public async void OnRefreshingOpenQuestions(object sender, EventArgs e)
        {
            Logger.Debug($"OnRefreshingOpenQuestions -> Start.");
            LanneVia.Helpers.General.TrackDebugEvent("OnRefreshingOpenQuestions -> Start.");

            // LastRetrievalBusyServerStatus is set only when the server reports busy, so refreshes
            // while the server is not busy are never held back.
            if (Settings.LastRetrievalBusyServerStatus.AddMinutes(2) < DateTime.Now)
            {
                List<ServerStatus> servStatus = await App.dbConnectionManager.RetrieveServerStatusAsync();
                // Only the first status entry is used; a null or empty result counts as not busy
                // and goes on to the update.
                if (servStatus != null && servStatus.Count > 0 && servStatus.FirstOrDefault().ServerIsBusy)
                {
                    Settings.LastRetrievalBusyServerStatus = DateTime.Now;
                    Logger.Debug("Last ServerStatus is busy or unknown.");
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Großer Andrang am Eingangstor",
                    "Aktuell wollen sehr viele Fans in die App, weshalb es zu einem kleinen Stau am Kassenhäuschen gekommen ist. Probiere es bitte in wenigen Minuten nochmal. Besten Dank!",
                    "Ok");
                }
                else
                {
                    // All tables are updated silently, then the list is rebuilt with force so the
                    // new data is shown even when the questions look unchanged.
                    await General.updateTablesSilentAsync(true);
                    await SetActiveTabAsync(true);
                }
            }
            else
            {
                Logger.Debug("Last OnRefreshingOpenQuestions was less than 2 minutes ago.");
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Großer Andrang am Eingangstor",
                    "Aktuell wollen sehr viele Fans in die App, weshalb es zu einem kleinen Stau am Kassenhäuschen gekommen ist. Probiere es bitte in wenigen Minuten nochmal. Besten Dank!",
                    "Ok");
            }

            // Ends the list's spinner on every path, including both alert paths.
            allOpenQuestions.IsRefreshing = false;

            Logger.Debug($"OnRefreshingOpenQuestions -> End.");
            LanneVia.Helpers.General.TrackDebugEvent("OnRefreshingOpenQuestions -> End.");
        }

        /// <summary>
        /// Opens the quiz carousel with questions, rankings and sponsors. Archived rounds are
        /// fetched entirely from the server; other rounds are read locally, with server fallbacks
        /// when questions, sponsors or top rankings come back empty.
        /// </summary>
        private async Task OpenQuizCarousel(QuizRounds quiz)
        {
            // The carousel gets only unanswered questions unless the user has already answered all
            // of them.
            bool openQuestionsOnly = !quiz.AllQuestionsAnsweredByCurrentUser;

            // Archived rounds bypass the local database: questions and rankings are retrieved from
            // the server while a loading dialog is shown.
            if (quiz.ScoreEvaluation == "Archived")
            {
                UserDialogs.Instance.ShowLoading("Rangliste wird geladen...");

                Logger.Debug("Given Quiz Round '" + quiz.QuizRoundTitle + "' is already archived so retrieve all data from server.");
                List<Questions> allQuestions = await App.dbConnectionManager.RetrieveAllQuestionsAsync(Guid.Empty, quiz.QuizRoundID);

                if (allQuestions.Count == 0)
                {
                    // The loading dialog is hidden before the alert on both archived paths.
                    UserDialogs.Instance.HideLoading();
                    Logger.Debug($"After loading questions from server, still no questions found for selected quizround '{quiz.QuizRoundTitle}' ({quiz.QuizRoundID})");
                    General.TrackEvent($"No questions found for quiz '{quiz.QuizRoundTitle}' ({quiz.QuizRoundID})");
                    await UserDialogs.Instance.AlertAsync("Es konnten leider keine Fragen für diese Quizrunde geladen werden. Bitte probiere es später erneut.", "Keine Fragen");
                    
                } else
                {
                    List<QuizRoundSponsors> currentQuizRoundSponsors = await App.dbConnectionManager.RetrieveQuizRoundSponsorsAsync(quiz.QuizRoundID);

                    List<QuizRanking> allRanking = await App.dbConnectionManager.RetrieveAllQuizRankingsAsync(quiz.QuizRoundID);
                    // The top list runs to rank 10 or to the highest sponsor EndRank, whichever is
                    // larger. Example: sponsors ending at ranks 3 and 25 put ranks 1 to 25 in the
                    // top list and everyone ranked below that in the friends list.
                    int maxTop10Rank = 10;
                    if (currentQuizRoundSponsors != null)
                    {
                        foreach (QuizRoundSponsors sponsor in currentQuizRoundSponsors)
                        {
                            if (sponsor.EndRank > maxTop10Rank) maxTop10Rank = sponsor.EndRank;
                        }
                    }

                    // Both lists are sorted by rank, then display name; a null ranking result
                    // leaves both lists null.
                    List<QuizRanking> currentTop10Ranking = allRanking == null ? null : allRanking.Where(q => q.Rank <= maxTop10Rank).OrderBy(q => q.Rank).ThenBy(q => q.DisplayName).ToList();
                    List<QuizRanking> currentFriendRanking = allRanking == null ? null : allRanking.Where(q => q.Rank > maxTop10Rank).OrderBy(q => q.Rank).ThenBy(q => q.DisplayName).ToList();

                    Logger.Debug($"Ranking Entries retrieved. Top 10: {currentTop10Ranking?.Count}. Friends: {currentFriendRanking?.Count}.");

                    UserDialogs.Instance.HideLoading();
                    await Navigation.PushModalAsync(new QuizCarouselPage(quiz, allQuestions, openQuestionsOnly, currentTop10Ranking, currentFriendRanking, currentQuizRoundSponsors));
                }
            } else
            {
                Logger.Debug("Get quiz questions for " + quiz.ScoreEvaluation + " quiz from local DB.");
                // openQuestionsOnly limits the local read to questions the user has not yet
                // answered.
                List<Questions> allQuestions = await App.dbConnectionManager.GetAllQuizQuestionsAsync(quiz.QuizRoundID, openQuestionsOnly);

                // A null result fails this check and also the later Count > 0 check, so no page
                // opens and no server reload is tried.
                if (allQuestions?.Count == 0)
                {
                    Logger.Debug($"No questions found for selected quizround '{quiz.QuizRoundTitle}' ({quiz.QuizRoundID})");
                    allQuestions = await App.dbConnectionManager.RetrieveAllQuestionsAsync(Guid.Empty, quiz.QuizRoundID);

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

                // Nothing is opened when both the local read and the server reload come back
                // empty.
                if (allQuestions?.Count > 0)
                {
                    // A round is marked as participating only while it is running in UTC terms,
                    // strictly between StartDate and EndDate; the returned round replaces the
                    // local one.
                    if (quiz.IsParticipating == false && quiz.StartDate < DateTime.UtcNow && quiz.EndDate > DateTime.UtcNow)
                    {
                        Logger.Debug($"Mark quiz '" + quiz.QuizRoundTitle + "' as participating.");
                        quiz = await App.dbConnectionManager.SetQuizRoundParticipatingAsync(quiz);
                    }

                    Logger.Debug($"Opening QuizCarousel '{quiz.QuizRoundTitle}' ({quiz.QuizRoundID}) to show {allQuestions.Count} questions.");

                    await App.dbConnectionManager.RetrieveAllQuizRankingsAsync(quiz.QuizRoundID);

                    List <QuizRoundSponsors> currentQuizRoundSponsors = await App.dbConnectionManager.GetQuizRoundSponsorsAsync(quiz.QuizRoundID);

                    // With no sponsors stored locally, the sponsors table is updated, and it is
                    // read again only if that update returns true.
                    if (currentQuizRoundSponsors.Count == 0)
                    {
                        if (await General.updateTableAsync(LanneVia.Helpers.General.UpdateRequests.QuizRoundSponsors))
                        {
                            Logger.Debug($"Sponsors for quiz '" + quiz.QuizRoundTitle + "' is currently empty so retrieve from server now.");
                            currentQuizRoundSponsors = await App.dbConnectionManager.GetQuizRoundSponsorsAsync(quiz.QuizRoundID);
                        }
                    }

                    // The sponsors are passed along so the ranking read can use them; an empty top
                    // list triggers one server retrieval and one more read.
                    List<QuizRanking> currentTop10Ranking = await App.dbConnectionManager.GetQuizRankingTopAsync(quiz.QuizRoundID, currentQuizRoundSponsors);

                    if (currentTop10Ranking.Count == 0)
                    {
                        Logger.Debug($"Top 10 for quiz '" + quiz.QuizRoundTitle + "' is currently empty so retrieve from server now.");
                        await App.dbConnectionManager.RetrieveAllQuizRankingsAsync(quiz.QuizRoundID);
                        currentTop10Ranking = await App.dbConnectionManager.GetQuizRankingTopAsync(quiz.QuizRoundID, currentQuizRoundSponsors);
                    }

                    List<QuizRanking> currentFriendRanking = await App.dbConnectionManager.GetQuizRankingFriendsAsync(quiz.QuizRoundID, currentQuizRoundSponsors);

                    Logger.Debug($"Ranking Entries retrieved. Top 10: {currentTop10Ranking.Count}. Friends: {currentFriendRanking?.Count}.");

                    // The latest quiz question update for the round is passed to the carousel page
                    // together with the questions and rankings.
                    QuizQuestions latestQuizQuestionUpdate = await App.dbConnectionManager.GetLatestQuizQuestionUpdate(quiz.QuizRoundID);

                    await Navigation.PushModalAsync(new QuizCarouselPage(quiz, allQuestions, openQuestionsOnly, currentTop10Ranking, currentFriendRanking, currentQuizRoundSponsors, latestQuizQuestionUpdate));
                }
            }
        }

        /// <summary>
        /// This method is used to scroll to the corresponding question in the allOpenQuestions Inbox.
        /// </summary>
        /// <param name="id">The ID of the question carousell to jump to.</param>
        /// <param name="scrollToPosition">The ScrollToPosition</param>
        /// <param name="animated">Animated yes or no.</param>
        public void ScrollToQuestion(Guid id, ScrollToPosition scrollToPosition, bool animated)
        {
            Logger.Debug($"Scroll to question '{id}'.");

            // Does nothing unless the list's ItemsSource is the grouped collection built by
            // LoadSkeleton or SetActiveTabAsync.
            if (allOpenQuestions.ItemsSource is ObservableCollection<QuestionsGrouped> allQuestions)
            {
                foreach (QuestionsGrouped group in allQuestions)
                {
                    foreach (Questions question in group)
                    {
                        if (question.ID == id)
                        {
                            allOpenQuestions.ScrollTo(question, group, scrollToPosition, animated);
                            Logger.Debug($"Scrolled to Question '{question.ID}'.");
                            // break leaves only the loop over the current group; the following
                            // groups are still searched.
                            break;
                        }
                    }
                }
            }
        }

        public void ScrollToQuestion(Questions question)
        {
            // Scrolls to the given row without naming its group, to its start and without
            // animation.
            allOpenQuestions.ScrollTo(question, ScrollToPosition.Start, false);
        }

        /// <summary>
        /// Used by both load-more buttons. It reloads everything when the interests have changed,
        /// updates the questions, starts a silent update of all tables, then forces a rebuild that
        /// keeps the scroll position. It returns true on every path through the method.
        /// </summary>
        async Task<bool> RefreshOnAppearing()
        {
            Logger.Debug($"RefreshOnAppearing OpenQuestionsView -> Start .");
            LanneVia.Helpers.General.TrackDebugEvent("RefreshOnAppearing OpenQuestionsView -> Start .");
            if (Settings.ReloadQuestionsDueToInterestsChanges)
            {
                Logger.Debug("Reload all questions because interests have been changed.");
                UserDialogs.Instance.ShowLoading("Wir sortieren die Fragen-Inbox jetzt nach deinen Interessen");

                // The flag is cleared before the awaited reload, so it is acted on only once.
                Settings.ReloadQuestionsDueToInterestsChanges = false;
                await General.updateTablesSilentAsync(true);
                UserDialogs.Instance.HideLoading();
            }

            await General.updateTableAsync(LanneVia.Helpers.General.UpdateRequests.Questions, false, true);
            Logger.Debug("Update all Tables if necessary.");
            LanneVia.Helpers.General.TrackDebugEvent("Update all Tables if necessary.");
            // This call is not awaited, so the silent table update runs on while SetActiveTabAsync
            // rebuilds the list.
            General.updateTablesSilentAsync();
            await SetActiveTabAsync(true, false);
            Logger.Debug($"RefreshOnAppearing OpenQuestionsView -> End.");
            LanneVia.Helpers.General.TrackDebugEvent("RefreshOnAppearing OpenQuestionsView -> End.");
            return true;
        }

        private async void SetAllDoneView(bool showLoadMore)
        {
            // Set LoadMore button if it's the first app start
            AllDoneLoadMore.IsVisible = showLoadMore;

            // Only load if currentQuote is null or localQuote is empty.
            if (currentQuote == null || string.IsNullOrEmpty(RandomQuote.Text))
            {
                // The quote is wrapped in German opening and closing quotation marks; when no
                // quote is returned, the labels keep their previous text.
                currentQuote = await App.dbConnectionManager.GetRandomQuoteAsync();
                if (currentQuote != null)
                {
                    Logger.Debug($"Showing quote {currentQuote.QuoteID} from {currentQuote.PersonName}.");
                    RandomQuote.Text = "„" + currentQuote.Quote + "“";
                    RandomQuotePerson.Text = currentQuote.PersonName;
                }
            }

            // Either load latest comments from database or hide the comments for normal user.
            if (Settings.ShowLatestCommentsFromFriends && CommentsStackLayout.Children.Count == 0)
            {
                // Both queries ask for 10 comments: the first fills the fixed friends list, the
                // second feeds the rotating carousel.
                var latestCommentsFromFriends = await App.dbConnectionManager.GetLatestQuestionCommentsAsync(10, true);
                latestCommentsForCarousel = await App.dbConnectionManager.GetLatestQuestionCommentsAsync(10, false, true);

                // Because of the Count == 0 check above, the comments are loaded only the first
                // time this panel is filled.
                CommentsStackLayout.Children.Clear();

                Xamarin.Forms.View latestCommentTemplate;
                foreach (QuestionComments comments in latestCommentsFromFriends)
                {
                    // RootPageCommentTemplate takes false for the fixed list here and true for the
                    // carousel entry in ShowNextComment.
                    latestCommentTemplate = new RootPageCommentTemplate(false) { BindingContext = comments };
                    CommentsStackLayout.Children.Add(latestCommentTemplate);
                }

            }
            else if (Settings.ShowLatestCommentsFromFriends == false && CommentsStackLayout.IsVisible)
            {
                // Hides the comments area when the setting is off; comments that were already
                // loaded are not removed.
                CommentsStackLayout.IsVisible = false;
            }

            // Load carousel
            if (latestCommentsForCarousel != null && latestCommentsForCarousel.Count > 0 && lastCommentCounter < 0)
            {
                // Shows the first comment at once; the timer then moves on every 5 seconds for as
                // long as ShowNextComment returns true.
                ShowNextComment();

                Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(5), ShowNextComment);
            }

            // Has checkmark already been shown, yes or no.
            if (!Settings.HasShownAnimatedCheckmark)
            {
                // Set before the timer starts, so later calls no longer replay the checkmark.
                // After 2 seconds, ReplaceAnimatedCheckmark swaps it for the quote.
                Settings.HasShownAnimatedCheckmark = true;
                RandomQuoteStackLayout.IsVisible = false;
                Checkmark.IsVisible = true;

                Logger.Debug("Starting Timer to remove animated checkmark.");
                General.TrackDebugEvent("Starting Timer to remove animated checkmark.");

                Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(2), ReplaceAnimatedCheckmark);
            }
            else
            {
                Logger.Debug("Animated checkmark was already shown so do not show now.");
                General.TrackDebugEvent("Animated checkmark was already shown so do not show now.");
            }
        }

        /// <summary>
        /// Timer callback that hides the checkmark and its text and shows the quote instead;
        /// returning false stops the timer after this single run.
        /// </summary>
        private bool ReplaceAnimatedCheckmark()
        {
            Logger.Debug("Hide animated checkmark.");
            General.TrackDebugEvent("Hide animated checkmark.");
            Checkmark.IsVisible = false;
            CheckmarkText.IsVisible = false;
            RandomQuoteStackLayout.IsVisible = true;

            return false;
        }

        /// <summary>
        /// Timer callback that advances the carousel index with wrap-around and shows that comment.
        /// Example with 3 comments: -1 goes to 0, then 1, 2, and back to 0. It returns false, which
        /// stops the timer, once the list is empty.
        /// </summary>
        private bool ShowNextComment()
        {
            if (latestCommentsForCarousel.Count > 0)
            {
                lastCommentCounter++;

                if (lastCommentCounter >= latestCommentsForCarousel.Count)
                {
                    lastCommentCounter = 0;
                }
                Xamarin.Forms.View commentTemplate = new RootPageCommentTemplate(true);
                // Only one comment is shown at a time; the previous template is removed before the
                // next one is added.
                RotatingCommentsStackLayout.Children.Clear();
                commentTemplate.BindingContext = latestCommentsForCarousel[lastCommentCounter];
                RotatingCommentsStackLayout.Children.Add(commentTemplate);

                return true;
            } else
            {
                return false;
            }
        }

        /// <summary>
        /// Load-more on the all-done panel. It raises the block cap, fetches more questions and
        /// rebuilds, hides the button, clears the cut-off ID, then rebuilds again through
        /// RefreshOnAppearing.
        /// </summary>
        private async void AllDoneLoadMore_Clicked(object sender, EventArgs e)
        {
            Logger.Debug("Clicked LoadMore on AllDone View");
            Settings.AppMax20QuestionBlockCount++;
            // This rebuild still uses the old LastQuestionID; it is cleared only afterwards,
            // before RefreshOnAppearing rebuilds once more.
            await LoadMoreQuestionsOnFirstAppStart();
            AllDoneLoadMore.IsVisible = false;
            Settings.LastQuestionID = string.Empty;
            await RefreshOnAppearing();
        }

        /// <summary>
        /// Sets AddRetrievalDays to 1 and calls the question table update with true while a loading
        /// dialog is shown, then rebuilds with the default arguments, scrolling to the top.
        /// </summary>
        private async Task LoadMoreQuestionsOnFirstAppStart()
        {
            Settings.AddRetrievalDays = 1;
            UserDialogs.Instance.ShowLoading("Weitere Fragen werden geladen...");
            General.TrackEvent("LoadMore clicked by new user");

            await General.updateTableAsync(LanneVia.Helpers.General.UpdateRequests.Questions, true);
            UserDialogs.Instance.HideLoading();

            await SetActiveTabAsync();
        }
    }
}
