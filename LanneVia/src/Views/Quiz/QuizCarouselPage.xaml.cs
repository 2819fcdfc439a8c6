/*
 * Shows one quiz round as a swipeable carousel: an optional ranking page at index 0, followed by
 * one page per question. The constructor filters the questions and builds every page, and the
 * first OnAppearing runs SetAllOptions. SetAllOptions loads each question's options and fills its
 * page with either tappable options or a read-only vote summary; in an unfinished countdown quiz
 * it keeps only one question page in Children. Moving to a question page of a countdown quiz
 * starts a one-second timer, and a tap or a timeout posts the answer through
 * StoreSelectedQuizOptionAsync. That method disables the page and moves on to the next enabled
 * page, adding the next countdown page when needed; when none is left, the round is marked
 * answered and a ranking carousel or a congratulations page is pushed.
 * Settings.OngoingQuizQuestion records a running countdown question, so leaving the page posts it
 * as unanswered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using LanneVia.Data;
using LanneVia.Helpers;
using LanneVia.Interfaces;
using FFImageLoading.Forms;
using NLog;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LanneVia.Views.Quiz
{
    public partial class QuizCarouselPage
    {
        /// <summary>
        /// Round passed to the constructor; its ScoreEvaluation, IsCountdownQuiz and
        /// AllQuestionsAnsweredByCurrentUser decide which pages exist and whether countdowns run.
        /// </summary>
        private readonly QuizRounds _currentQuizRound;

        /// <summary>
        /// ID of the question on the accepted page, or Guid.Empty on the ranking page; the
        /// countdown timer and the info-text tracking compare against it.
        /// </summary>
        private Guid _currentQuestionId;

        /// <summary>
        /// Child index of the last accepted page. OnCurrentPageChanged snaps back to it,
        /// SwitchOptionsInfoText reads Children at it, and the countdown label lookup reads
        /// _contentPages at it.
        /// </summary>
        private int _currentPosition;

        /// <summary>
        /// Questions left after the constructor's filtering, possibly null. Question i belongs to
        /// page i + 1 when the ranking page exists and to page i otherwise.
        /// </summary>
        private readonly List<Questions> _allQuestions;

        /// <summary>
        /// Every page built by CreateQuizCarouselPages; in a countdown quiz Children holds only
        /// some of them, and later ones are appended from this list.
        /// </summary>
        private List<ContentPage> _contentPages;

        /// <summary>
        /// True only when the carousel was not opened for open questions only; the ranking page
        /// then sits at child index 0 and shifts every question index by one.
        /// </summary>
        private readonly bool _showRankingPage;

        /// <summary>
        /// When false, no question pages are built and SetAllOptions does nothing.
        /// </summary>
        private readonly bool _showQuestions;

        /// <summary>
        /// Vote percentages always show one decimal, so 40 becomes 40.0 and 100 becomes 100.0
        /// before the percent sign is appended.
        /// </summary>
        private const string PercentToStringFormat = "##0.0";

        /// <summary>
        /// Row indexes of the question page's main grid. SetOptions uses the literals 1, 2 and 3
        /// for these rows: row 1 holds the two-option view and the info buttons, row 2 the options
        /// or the info scroller, and row 3 the footer.
        /// </summary>
        private const int QuizQuestionPageTitleRow = 1;

        private const int QuizQuestionPageMiddleRow = 1;

        private const int QuizQuestionPageOptionsRow = 2;

        private const int QuizQuestionPageFooterRow = 3;

        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Makes OnAppearing load the options only once; appearing again after a modal page closes
        /// keeps the filled pages.
        /// </summary>
        private bool _isFirstCall = true;

        /// <summary>
        /// True while a countdown quiz shows its questions one at a time; OnCurrentPageChanged then
        /// refuses any page except _currentCountdownQuestionPageIndex.
        /// </summary>
        private bool _showingCountdownQuestion;

        /// <summary>
        /// Only the last question whose info text was opened is remembered, for tracking the event
        /// once per question in a row.
        /// </summary>
        private Guid _hasShowInfoTextForThisQuestion = Guid.Empty;

        /// <summary>
        /// Countdown label of the current question, looked up on the first timer tick and cleared
        /// after an answer is stored.
        /// </summary>
        private Label _currentCountdownLabel;

        /// <summary>
        /// DateTime.MinValue means no countdown has been started; only then can
        /// OnCurrentPageChanged start one.
        /// </summary>
        private DateTime _questionTimerEnd = DateTime.MinValue;

        /// <summary>
        /// Set while a timer tick is working, so an overlapping tick skips its work.
        /// </summary>
        private bool _timerIsInProcess;

        /// <summary>
        /// Question the running timer belongs to; Guid.Empty makes the next tick stop the timer.
        /// </summary>
        private Guid _currentTimerQuestionId = Guid.Empty;

        /// <summary>
        /// Child index of the only page allowed during a countdown, or -1 before one is chosen.
        /// </summary>
        private int _currentCountdownQuestionPageIndex = -1;

        /// <summary>
        /// True while a post is in progress, so a timeout arriving then does not post a second
        /// answer.
        /// </summary>
        private bool _isStoringAnswer;

        /// <summary>
        /// Set just before the congratulations page is pushed; when this page appears again
        /// afterwards, OnAppearing closes it.
        /// </summary>
        private bool allAnswered;

        /// <summary>
        /// Builds all pages synchronously; options are loaded later in SetAllOptions. quizRound
        /// must be non-null because its title is read first. In full mode, questionsToShow can lose
        /// entries, because blank-titled questions are removed from the caller's own list.
        /// </summary>
        public QuizCarouselPage(QuizRounds quizRound, List<Questions> questionsToShow, bool openQuestionsOnly, List<QuizRanking> top10Ranking, List<QuizRanking> friendsRanking, List<QuizRoundSponsors> quizRoundSponsors, QuizQuestions lastQuestionUpdated = null)
        {
            _logger.Debug($"Initializing Quiz Carousel for Quiz Round '{quizRound.QuizRoundTitle}' ({quizRound.QuizRoundID}).");
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // A null question list is kept as null; CreateQuizCarouselPages and SetAllOptions only
            // log a warning for it.
            if (questionsToShow != null)
            {
                if (!openQuestionsOnly)
                {
                    // Removes questions with a blank title in place, and the i-- after RemoveAt
                    // keeps the index on the element that slid down. Example: for titles A, blank,
                    // B, the blank is removed at i = 1, i drops to 0, and the loop's increment
                    // brings it back to 1 to check B.
                    for (var i = 0; i < questionsToShow.Count; i++)
                        if (string.IsNullOrWhiteSpace(questionsToShow[i].Question))
                        {
                            _logger.Debug($"Removed question {i} ({questionsToShow[i].ID}) as it has no title.");
                            questionsToShow.RemoveAt(i);
                            i--;
                        }
                }
                else
                {
                    // Builds a new list of questions the user hasn't answered whose end date is
                    // still ahead, so the caller's list is left as it was.
                    questionsToShow = questionsToShow.Where(q => !q.HasCurrentUserAnswered && q.EndDate >= DateTime.UtcNow).ToList();
                }
            }
            _currentQuizRound = quizRound;
            _allQuestions = questionsToShow;
            // The ranking page appears only when the carousel is not restricted to open questions.
            _showRankingPage = !openQuestionsOnly;
            // In open-questions mode the questions are always shown. Otherwise they are shown only
            // when the evaluation is Finished or Ongoing, or for a countdown quiz the user has
            // completed. Example: full mode, some other evaluation and a plain quiz give a
            // carousel holding just the ranking page.
            _showQuestions = !_showRankingPage || _currentQuizRound.ScoreEvaluation == "Finished" || _currentQuizRound.ScoreEvaluation == "Ongoing" || (_currentQuizRound.IsCountdownQuiz && _currentQuizRound.AllQuestionsAnsweredByCurrentUser);
            _logger.Debug($"Score Evaluation: {_currentQuizRound.ScoreEvaluation}. Is Countdown Quiz: {_currentQuizRound.IsCountdownQuiz}. " +
                          $"Show Questions: {_showQuestions}. Show Ranking Page: {_showRankingPage}. " +
                          $"Questions: {_allQuestions?.Count}. All Questions answered by current user: {_currentQuizRound.AllQuestionsAnsweredByCurrentUser}");
            CreateQuizCarouselPages(openQuestionsOnly, top10Ranking, friendsRanking, quizRoundSponsors, lastQuestionUpdated);
            _logger.Debug($"Finished initializing Quiz Carousel for QuizRound '{quizRound.QuizRoundTitle}' ({quizRound.QuizRoundID})");
        }

        /// <summary>
        /// The status bar is hidden for as long as the carousel is visible. Options load once,
        /// behind a loading dialog, on the first appearance only.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            _logger.Debug($"OnAppearing QuizCarouselPage -> Start. [{_currentQuizRound.QuizRoundID}]");
            DependencyService.Get<IStatusBar>().HideStatusBar();

            // Returning here after the congratulations page closes closes this carousel too, so
            // the user never sees the finished questions again.
            if (allAnswered)
                await Navigation.PopModalAsync();

            if (_isFirstCall)
            {
                _logger.Debug("Set options for quiz carousel.");
                UserDialogs.Instance.ShowLoading("Quizfragen werden geladen...");
                await SetAllOptions();
                UserDialogs.Instance.HideLoading();
                _isFirstCall = false;
            }

            _logger.Debug($"OnAppearing QuizCarouselPage -> End. [{_currentQuizRound.QuizRoundID}]");
        }

        /// <summary>
        /// Undoes the status bar hiding, stops any running countdown and reports an interrupted
        /// countdown question as answered with option 0; the root page is then asked to refresh.
        /// </summary>
        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            _logger.Debug($"OnDisAppearing QuizCarouselPage -> Start. [{_currentQuizRound.QuizRoundID}]");
            DependencyService.Get<IStatusBar>().ShowStatusBar();

            _logger.Debug($"Current Ongoing Quiz Question: '{Settings.OngoingQuizQuestion}'.");
            // With the timer question cleared, the next UpdateCountdownTimer tick returns false
            // and the Device timer ends.
            _currentTimerQuestionId = Guid.Empty;
            _timerIsInProcess = false;

            // A non-empty value means OnCurrentPageChanged started a countdown that
            // StoreSelectedQuizOptionAsync never cleared. The setting is cleared only after the
            // post succeeds; if the post throws, it stays set.
            if (Settings.OngoingQuizQuestion != Guid.Empty)
            {
                _logger.Debug($"Saving question '{Settings.OngoingQuizQuestion}' as 'not answered'.");
                try
                {
                    await App.dbConnectionManager.PostQuestionAnswerAsync(Settings.OngoingQuizQuestion, 0);
                    _logger.Debug($"Finished Saving question '{Settings.OngoingQuizQuestion}' as 'not answered'.");
                    Settings.OngoingQuizQuestion = Guid.Empty;
                }
                catch (Exception ex)
                {
                    General.TrackException("Error posting quiz-answer to server.", ex);
                }
            }

            // Refreshes only when the main page is a NavigationPage whose first page is a
            // RootPage; in any other layout nothing is refreshed.
            if (Application.Current.MainPage is NavigationPage mainPage && mainPage.Navigation.NavigationStack[0] is RootPage rootPage)
                rootPage.RefreshOnAppearing();

            _logger.Debug($"OnDisAppearing QuizCarouselPage -> End. [{_currentQuizRound.QuizRoundID}]");
        }

        /// <summary>
        /// Fills _contentPages once and copies all of it into Children: the ranking page first when
        /// shown, then one empty QuizQuestionPage per question in _allQuestions order.
        /// SetAllOptions later fills the page at index i plus offset with question i, so the order
        /// here must match.
        /// </summary>
        private void CreateQuizCarouselPages(bool openQuestionsOnly, List<QuizRanking> top10Ranking, List<QuizRanking> friendsRanking, List<QuizRoundSponsors> quizRoundSponsors, QuizQuestions lastQuestionUpdated)
        {
            _logger.Debug("CreateQuizCarouselPages -> Start.");
            _logger.Debug($"{_allQuestions?.Count} questions found for quiz '{_currentQuizRound.QuizRoundTitle}' ({_currentQuizRound.QuizRoundID}).");
            _contentPages = new List<ContentPage>();
            if (_showRankingPage)
            {
                _logger.Debug($"Show ranking page. Current score evaluation is {_currentQuizRound.ScoreEvaluation}. Countdown Quiz: {_currentQuizRound.IsCountdownQuiz}.");
                ContentPage rankingPage = new QuizRankingPage(_currentQuizRound, top10Ranking, friendsRanking, quizRoundSponsors, lastQuestionUpdated);
                _contentPages.Add(rankingPage);
            }
            else
            {
                _logger.Debug("Show editable questions only. No ranking.");
            }

            // Without questions the list holds at most the ranking page, and the carousel may have
            // no pages at all in open-questions mode.
            if (_showQuestions)
            {
                if (_allQuestions == null)
                {
                    _logger.Warn("Could not show questions because no questions found!");
                }
                else
                {
                    for (var i = 0; i < _allQuestions.Count; i++)
                    {
                        _logger.Debug($"Processing question {i + 1} of {_allQuestions.Count}.");
                        var currentQuestion = _allQuestions[i];
                        // Open-questions mode leaves out questions that are already answered or
                        // past their end date.
                        if (openQuestionsOnly)
                            if (currentQuestion.HasCurrentUserAnswered || currentQuestion.EndDate < DateTime.UtcNow)
                            {
                                _logger.Debug($"Skip {i + 1}. question because '{currentQuestion.Question}' is already answered by user.");
                                continue;
                            }
                        // The page starts empty. SetOptions casts its Content to a ScrollView
                        // wrapping a Grid, so the page has to be built that way.
                        ContentPage questionPage = new QuizQuestionPage(currentQuestion);
                        _contentPages.Add(questionPage);
                        _logger.Debug($"Added empty Question {i + 1}: {currentQuestion.Question}");
                    }
                }
            }
            else
            {
                _logger.Debug("Do no show questions because score evaluation is " + _currentQuizRound.ScoreEvaluation + ".");
            }
            // Clears whatever Children held before, so Children matches _contentPages exactly.
            Children.Clear();
            if (_contentPages != null)
            {
                for (var i = 0; i < _contentPages.Count; i++)
                {
                    Children.Add(_contentPages[i]);
                    _logger.Debug($"Added page {i + 1} to children.");
                }
            }
            _logger.Debug($"Finished adding all {_contentPages.Count} quiz pages to carousel.");
            _logger.Debug("CreateQuizCarouselPages -> End.");
        }

        /// <summary>
        /// Runs on every page switch, including the ones the code causes by setting CurrentPage.
        /// </summary>
        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            _logger.Debug($"Quiz Carousel PageChanged [Current Position: {_currentPosition}. New Index: {Children.IndexOf(CurrentPage)}]");

            // During a countdown, any page other than the allowed one is refused by setting
            // CurrentPage back to the last accepted position. That assignment raises another page
            // change, which lands on the allowed page.
            if (_showingCountdownQuestion && Children.IndexOf(CurrentPage) != _currentCountdownQuestionPageIndex)
            {
                _logger.Debug("Do not allow swiping during countdown quiz. Switch back to previous page.");
                CurrentPage = Children[_currentPosition];
            }
            else
            {
                // The switch is accepted, and the position is recorded for SwitchOptionsInfoText
                // and the countdown label lookup.
                _currentPosition = Children.IndexOf(CurrentPage);
                _logger.Debug($"Now showing page {_currentPosition + 1} of {Children.Count}.");
                int offset;
                // The offset maps a child index to a question index: with a ranking page, child 1
                // is question 0.
                if (_showRankingPage)
                {
                    offset = -1;
                    // The first time the user leaves the ranking page, the persisted flag is set
                    // and the swipe hint on that page is turned off, so the hint never returns.
                    if (Children.IndexOf(CurrentPage) > 0 && !Settings.HasUsedSwipeInQuiz)
                    {
                        _logger.Debug("Disable Swipe animation on quiz ranking because user has swiped now.");
                        Settings.HasUsedSwipeInQuiz = true;
                        ((QuizRankingPage)Children[0]).ShowSwipe(false);
                    }
                }
                else
                {
                    offset = 0;
                }
                // Example with a ranking page: position 0 gives -1 and Guid.Empty, and position 3
                // gives question 2. Without a ranking page, the position is the question index.
                _currentQuestionId = (_currentPosition + offset >= 0) ? _allQuestions[_currentPosition + offset].ID : Guid.Empty;
                _logger.Debug($"Current Question ID: '{_currentQuestionId}'.");

                // Handle countdown for timed questions.
                if (_currentQuestionId != Guid.Empty && _currentQuizRound.IsCountdownQuiz
                                                     && _questionTimerEnd == DateTime.MinValue && !_currentQuizRound.AllQuestionsAnsweredByCurrentUser)
                {
                    // A countdown starts only for a question page in an unfinished countdown quiz
                    // while no end time is set. Coming back to a page mid-countdown therefore does
                    // not restart it, and StoreSelectedQuizOptionAsync resets the end time after a
                    // successful answer.
                    var countdownSeconds = _allQuestions[_currentPosition + offset].CountdownSeconds;
                    if (countdownSeconds > 0)
                    {
                        // Storing the question as ongoing lets OnDisappearing post it as
                        // unanswered if the user leaves. Example: 20 countdown seconds put the end
                        // 20 seconds after the current UTC time.
                        Settings.OngoingQuizQuestion = _currentQuestionId;
                        _questionTimerEnd = DateTime.UtcNow.AddSeconds(countdownSeconds.Value);
                        _logger.Debug($"Start countdown timer for question '{_currentQuestionId}'. Target time: {_questionTimerEnd}.");
                        _currentTimerQuestionId = _currentQuestionId;
                        // The timer ticks every second until UpdateCountdownTimer returns false.
                        Device.StartTimer(TimeSpan.FromSeconds(1), UpdateCountdownTimer);
                    }
                }
            }
            _logger.Debug("OnCurrentPageChanged -> End.");
        }

        /// <summary>
        /// Must run after CreateQuizCarouselPages, because it fills the pages in _contentPages;
        /// OnAppearing calls it once. It then rebuilds Children from _contentPages, honouring the
        /// one-page-at-a-time rule of countdown quizzes.
        /// </summary>
        private async Task SetAllOptions()
        {
            _logger.Debug("SetAllOptions -> Start.");
            if (!_showQuestions)
            {
                _logger.Debug("No need to set all options because questions are not shown.");
            }
            else
            {
                if (_allQuestions == null)
                {
                    _logger.Warn("No questions to show found for current quiz!");
                }
                else
                {
                    // Question i lives at _contentPages[i + offset], because the ranking page,
                    // when present, takes index 0.
                    var offset = (_showRankingPage ? 1 : 0);
                    for (var i = 0; i < _allQuestions.Count; i++)
                    {
                        var currentQuestion = _allQuestions[i];
                        _logger.Debug($"Adding Options for {i + 1}. question '{currentQuestion.Question}' ({currentQuestion.ID}).");
                        // The boolean returned by SetOptions is not used here, so a page whose
                        // options could not be loaded is still added below.
                        await SetOptions(currentQuestion, _contentPages[i + offset], i + 1, _allQuestions.Count);
                    }
                    // Removes every child except index 0 before the pages are added again from
                    // _contentPages.
                    while (Children.Count > 1)
                    {
                        Children.RemoveAt(1);
                    }
                    // Reset before the loop, so the first page reached in a countdown quiz becomes
                    // the one shown page.
                    _showingCountdownQuestion = false;
                    if (_contentPages != null)
                    {
                        for (var i = 0; i < _contentPages.Count; i++)
                        {
                            // In a countdown quiz the user has not finished, only the first page
                            // of _contentPages is added, and its index is stored as the one page
                            // allowed; GetNextOpenQuestionIndex appends later pages one at a time.
                            // In every other case each page is appended.
                            if (_currentQuizRound.IsCountdownQuiz && !_currentQuizRound.AllQuestionsAnsweredByCurrentUser)
                            {
                                if (!_showingCountdownQuestion)
                                {
                                    _showingCountdownQuestion = true;
                                    Children.Add(_contentPages[i]);
                                    _logger.Debug($"Added page {i + 1} to children.");
                                    _currentCountdownQuestionPageIndex = i;
                                }
                                else
                                {
                                    _logger.Debug($"Did not add page {i + 1} to children because a countdown question is already shown.");
                                }
                            }
                            else
                            {
                                Children.Add(_contentPages[i]);
                                _logger.Debug($"Added page {i + 1} to children.");
                            }
                        }
                        _logger.Debug($"Finished adding all {_contentPages.Count} quiz pages to carousel.");
                    }
                    else
                    {
                        _logger.Debug("No content pages found so no need to add any options.");
                    }
                }
            }
            _logger.Debug("SetAllOptions -> End.");
        }

        /// <summary>
        /// Loads one question's options, local database first and server second, and adds them to
        /// the page's main grid with the footer and, when the question has info text, the info
        /// overlay. Returns false when no options exist or the read-only summary can't be built.
        /// currentPos and totalQuestions only feed the numbering in the footer.
        /// </summary>
        private async Task<bool> SetOptions(Questions q, ContentPage questionPage, int currentPos, int totalQuestions)
        {
            _logger.Debug($"Set Options for current question {q.Question} ({q.ID}).");

            var allOptions = await App.dbConnectionManager.GetAllQuestionOptionsAsync(q.ID);
            // An empty local result counts as missing and triggers the server request.
            if (allOptions == null || allOptions.Count == 0)
            {
                _logger.Debug($"No options found in local DB for current question '{q.Question}' ({q.ID}). Loading from server...");
                allOptions = await App.dbConnectionManager.RetrieveQuestionOptionsAsync(q.ID);
            }

            bool result;
            // Reached with no options only when both the local database and the server returned
            // none; the page is then left without options.
            if (allOptions == null || allOptions.Count == 0)
            {
                General.TrackEvent($"No options found for quiz question '{q.Question}' ({q.ID})");
                result = false;
            }
            else
            {
                _logger.Debug($"Found {allOptions.Count} options for current question '{q.Question}'.");
                // Throws InvalidCastException unless the page's content is a ScrollView wrapping a
                // Grid.
                var scrollview = (ScrollView)questionPage.Content;
                var mainGrid = (Grid)scrollview.Content;
                _logger.Debug($"Question '{q.Question}' is answered: {q.HasCurrentUserAnswered}. Is outdated: {q.EndDate < DateTime.UtcNow} (Enddate: {q.EndDate}). " +
                              $"Has Infotext: {!string.IsNullOrWhiteSpace(q.InfoText)}.");

                // A question is read-only once the user has answered it or its end date has
                // passed; otherwise its options can be tapped.
                if (q.HasCurrentUserAnswered || q.EndDate < DateTime.UtcNow)
                {
                    _logger.Debug($"Question '{q.Question}' is readonly. User has answered: {q.HasCurrentUserAnswered}. Question End Date: {q.EndDate}.");
                    var optionsGrid = await CreateOptionGridReadOnlyAsync(allOptions, q);
                    // Null comes back when the answer summary or the quiz question record is
                    // missing, or when building the view threw.
                    if (optionsGrid == null)
                    {
                        _logger.Debug("Options Grid is NULL so do not show question.");
                        result = false;
                    }
                    else
                    {
                        _logger.Debug("Adding Share and Comment Block");
                        var commentsSection = CreateCommentSection(q);
                        var footerSection = CreateFooter(currentPos, totalQuestions, q);

                        // Two options get the full-width bar view in row 1, with the comment block
                        // in row 2. More options come back as a StackLayout that takes the comment
                        // block as its last child and goes into row 2.
                        if (allOptions.Count == 2)
                        {
                            mainGrid.Children.Add(optionsGrid, 0, 1); // Only two columns so we can use the whole screen.
                            mainGrid.Children.Add(commentsSection, 0, 2);
                        }
                        else
                        {
                            optionsGrid.VerticalOptions = LayoutOptions.FillAndExpand;
                            var optionSection = optionsGrid as StackLayout;
                            optionSection.Children.Add(commentsSection);

                            mainGrid.Children.Add(optionSection, 0, 2);
                        }
                        mainGrid.Children.Add(footerSection, 0, 3);

                        // The info overlay is a visible 'i' button and a hidden close button, both
                        // in row 1, plus a hidden scroller in row 2; SwitchOptionsInfoText
                        // switches between them.
                        if (!string.IsNullOrWhiteSpace(q.InfoText))
                        {
                            _logger.Debug("Add hidden Infotext");
                            mainGrid.Children.Add(CreateShowInfoTextFrame(), 0, 1);
                            mainGrid.Children.Add(CreateHideInfoTextFrame(), 0, 1);

                            var infoTextScrollview = CreateInfoScroller(q.InfoText);
                            mainGrid.Children.Add(infoTextScrollview, 0, 2);
                        }
                        result = true;
                    }
                }
                else
                {
                    _logger.Debug($"Question '{q.Question}' is editable by current user.");
                    // CreateOptionGridEditable always returns a grid, so result is true on this
                    // path.
                    var optionsGrid = CreateOptionGridEditable(allOptions);
                    var footerSection = CreateFooter(currentPos, totalQuestions, q);
                    result = optionsGrid != null;
                    mainGrid.Children.Add(optionsGrid, 0, 2);
                    mainGrid.Children.Add(footerSection, 0, 3);
                    // CountdownSeconds is nullable, and a null value makes the comparison false,
                    // so the info overlay is added only for a value of zero or less and never
                    // during a countdown.
                    if (!string.IsNullOrWhiteSpace(q.InfoText) && q.CountdownSeconds <= 0)
                    {
                        _logger.Debug("Add hidden Infotext");
                        mainGrid.Children.Add(CreateShowInfoTextFrame(), 0, 1);
                        mainGrid.Children.Add(CreateHideInfoTextFrame(), 0, 1);

                        var infoTextScrollview = CreateInfoScroller(q.InfoText);
                        mainGrid.Children.Add(infoTextScrollview, 0, 2);
                    }

                    // The config value decides whether all option rows get the same height as the
                    // tallest cell or share the space evenly.
                    if (ConfigValues.ResizeQuestionOptions())
                    {
                        _logger.Debug("Resizing Question Options.");
                        var maxHeight = -1.0;
                        // Each cell whose Height is still negative has not been measured yet, so
                        // the code waits 100 ms once for it. A cell still unmeasured after that is
                        // simply not counted.
                        for (var i = 0; i < optionsGrid.Children.Count; i++)
                        {
                            if (optionsGrid.Children[i].Height < 0)
                            {
                                _logger.Debug($"Returned height of cell {i} is {optionsGrid.Children[i].Height} so just wait a bit now...");
                                await Task.Delay(100);
                                _logger.Debug($"After waiting, returned height of cell {i} is {optionsGrid.Children[i].Height}.");
                            }

                            if (optionsGrid.Children[i].Height > maxHeight)
                            {
                                _logger.Debug($"Cell {i}: Increase MaxHeight from {maxHeight} to {optionsGrid.Children[i].Height}.");
                                maxHeight = optionsGrid.Children[i].Height;
                            }
                        }

                        // Example: cell heights of 60 and 75 give 75 plus 21, so every row is set
                        // to 96. If no cell reports a positive height, the Auto rows stay as
                        // created.
                        if (maxHeight > 0)
                        {
                            maxHeight += 21.0; // Add margins...
                            _logger.Debug($"Set RowHeight in all rows to {maxHeight}.");
                            foreach (var qo in optionsGrid.RowDefinitions)
                            {
                                qo.Height = maxHeight;
                            }
                        }
                        else
                        {
                            _logger.Debug("MaxHeight was not found so leave row height as defined.");
                        }

                    }
                    else
                    {
                        _logger.Debug("Question Options should not be resized.");
                        // Star rows split the available height equally between the option rows.
                        foreach (var qo in optionsGrid.RowDefinitions)
                        {
                            qo.Height = GridLength.Star;
                        }
                    }

                    // Countdown questions get a label that starts at the full number of seconds;
                    // UpdateCountdownTimer rewrites it every tick.
                    if (q.CountdownSeconds > 0)
                    {
                        _logger.Debug($"It's a countdown question ({q.CountdownSeconds} seconds).");
                        // The label is appended to child 1 of the main grid, and only when that
                        // child is a StackLayout. UpdateCountdownTimer takes child 1 of the same
                        // StackLayout as the label, so the children that StackLayout already holds
                        // decide whether the countdown is visible.
                        var footer = mainGrid.Children[1] as StackLayout;
                        if (footer != null)
                        {
                            // Countdown Footer shows the countdown value
                            var lblCountdown = new Label
                            {
                                Text = $"{q.CountdownSeconds} Sekunden",
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                TextColor = Color.White,
                                LineBreakMode = LineBreakMode.WordWrap,
                                Margin = new Thickness(10, 10, 10, 0)
                            };
                            footer.Children.Add(lblCountdown);
                        }
                    }
                }

                _logger.Debug($"Added {allOptions?.Count} options for current question '{q.Question}'.");
            }

            _logger.Debug($"Set options succesfully: {result}");
            return result;
        }

        /// <summary>
        /// Returns the info text inside a semi-transparent scroll view that starts hidden; only
        /// SwitchOptionsInfoText makes it visible.
        /// </summary>
        private ScrollView CreateInfoScroller(string textToShow)
        {
            _logger.Debug("Add hidden Infotext");
            var scrollview = new ScrollView
            {
                BackgroundColor = Color.FromHex("#A0000000"),
                StyleId = "InfoTextScrollView"
            };
            var infoText = new Label
            {
                Text = textToShow,
                TextColor = Color.White,
                Margin = new Thickness(20, 10),
                FontSize = Globals.Text.InfoBoxText
            };

            scrollview.Content = infoText;
            scrollview.IsVisible = false;

            return scrollview;
        }

        /// <summary>
        /// The 'i' button is visible at first; SwitchOptionsInfoText finds it by its StyleId
        /// ShowInfo and hides it while the info text shows.
        /// </summary>
        private Frame CreateShowInfoTextFrame()
        {
            var showInfoLabel = new Label
            {
                Text = "i",
                FontSize = 30,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            var infoFrame = new Frame
            {
                CornerRadius = 0,
                BorderColor = Color.White,
                BackgroundColor = Color.FromHex("#A0000000"),
                Margin = new Thickness(5),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                StyleId = "ShowInfo",
                Padding = new Thickness(0),
                WidthRequest = 40,
                HeightRequest = 40
            };
            var showInfoTapRecognizer = new TapGestureRecognizer();
            showInfoTapRecognizer.Tapped += (sender, e) =>
            {
                OnInfoTextShowPressed();
            };
            infoFrame.GestureRecognizers.Add(showInfoTapRecognizer);
            infoFrame.Content = showInfoLabel;

            return infoFrame;
        }

        /// <summary>
        /// The close button starts hidden and is found by its StyleId HideInfo; it is visible
        /// exactly when the 'i' button is not.
        /// </summary>
        private Frame CreateHideInfoTextFrame()
        {
            var hideInfoLabel = new Label
            {
                Text = "X",
                FontSize = 30,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            var infoFrame = new Frame
            {
                CornerRadius = 0,
                BorderColor = Color.White,
                BackgroundColor = Color.FromHex("#A0000000"),
                Margin = new Thickness(5),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = 40,
                WidthRequest = 40,
                IsVisible = false,
                StyleId = "HideInfo"
            };
            var hideInfoTapRecognizer = new TapGestureRecognizer();
            hideInfoTapRecognizer.Tapped += (sender, e) =>
            {
                OnInfoTextHidePressed();
            };
            infoFrame.GestureRecognizers.Add(hideInfoTapRecognizer);
            infoFrame.Content = hideInfoLabel;

            return infoFrame;
        }

        /// <summary>
        /// Only the most recent question ID is remembered. Opening the info on A, then B, then A
        /// again tracks three events, while opening it on A twice in a row tracks one.
        /// </summary>
        private void OnInfoTextShowPressed()
        {
            _logger.Debug("OnInfoTextShowPressed -> Start");
            if (_hasShowInfoTextForThisQuestion != _currentQuestionId)
            {
                _logger.Debug($"Show Infotext for current question {_currentQuestionId} for first time.");
                General.TrackEvent("Show Infotext");
                _hasShowInfoTextForThisQuestion = _currentQuestionId;
            }
            else
            {
                _logger.Debug($"Do not track action because user has already shown infotext for current question {_currentQuestionId}.");
            }
            // False means hide the options and show the info text.
            SwitchOptionsInfoText(false);
            _logger.Debug("OnInfoTextShowPressed -> End");
        }

        private void OnInfoTextHidePressed()
        {
            _logger.Debug("OnInfoTextHidePressed -> Start");
            SwitchOptionsInfoText(true);
            _logger.Debug("OnInfoTextHidePressed -> End");
        }

        /// <summary>
        /// True restores the options, false shows the info text. Works on the main grid of the page
        /// at _currentPosition and matches its direct children by exact type through GetType
        /// equality, so a subclass of Grid or Frame is not touched.
        /// </summary>
        private void SwitchOptionsInfoText(bool showOptions)
        {
            try
            {
                _logger.Debug($"Show Info Text: {showOptions}.");
                var scrollView = (ScrollView)Children[_currentPosition].Content;
                var mainGrid = (Grid)scrollView.Content;

                var gridHeight = -1.0;
                foreach (var child in mainGrid.Children)
                {
                    if (child.GetType() == typeof(Frame))
                    {
                        var frm = (Frame)child;
                        if (frm.StyleId == "ShowInfo")
                        {
                            frm.IsVisible = showOptions;
                        }
                        else if (frm.StyleId == "HideInfo")
                        {
                            frm.IsVisible = !showOptions;
                        }
                    }
                    else if (child.GetType() == typeof(Grid))
                    {
                        var grd = (Grid)child;
                        // Every direct Grid child is toggled, which includes the footer grid from
                        // CreateFooter. The height of the first Grid met, in child order, becomes
                        // the info scroller's requested height, so the text takes the place of the
                        // options.
                        if (gridHeight < 0)
                            gridHeight = grd.Height;
                        grd.IsVisible = showOptions;
                        _logger.Debug($"Set visibility of Options to {grd.IsVisible}.");
                    }
                    else if (child.GetType() == typeof(ScrollView))
                    {
                        var scrlv = (ScrollView)child;
                        scrlv.IsVisible = !showOptions;
                        _logger.Debug($"Set visibility of InfoText to {scrlv.IsVisible}.");
                        // If no Grid with a positive height came before the scroller, the scroller
                        // keeps its automatic size.
                        if (!showOptions && gridHeight > 0)
                        {
                            scrlv.HeightRequest = gridHeight;
                            _logger.Debug($"Set HeightRequest of InfoScroller to {gridHeight}.");
                        }
                        else
                            _logger.Debug("GridHeight is unknown so autosize InfoScroller.");
                    }
                    else if (child.GetType() == typeof(Label) && ((Label)child).StyleId == "PaginationLabel")
                    {
                        var lbl = (Label)child;
                        // The pagination label keeps its space and only turns transparent while
                        // the info text shows.
                        lbl.TextColor = showOptions ? Color.White : Color.Transparent;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as content that is not a ScrollView around a Grid, is only
                // logged, and the children changed so far keep their new visibility.
                _logger.Debug("Error getting grid: " + ex.Message);
            }
        }

        /// <summary>
        /// Device timer callback that runs every second: true keeps the timer and false stops it.
        /// It stops the timer when the question changed or was cleared, or once the time is up,
        /// after posting option 0.
        /// </summary>
        private bool UpdateCountdownTimer()
        {
            // While another tick is still working, this tick does nothing, clears the flag at the
            // end and keeps the timer alive.
            if (!_timerIsInProcess)
            {
                // The timer question is cleared by OnDisappearing and after a timeout, which ends
                // the timer here.
                if (_currentTimerQuestionId == Guid.Empty)
                {
                    _logger.Debug($"Stop timer because current timer question Id is empty while stored Timer Question ID is '{_currentTimerQuestionId}'.");
                    return false;
                }
                // The user has reached another question, so this timer ends; the new question
                // starts its own timer in OnCurrentPageChanged.
                if (_currentTimerQuestionId != _currentQuestionId)
                {
                    _logger.Debug($"Stop timer because Timer Question ID '{_currentTimerQuestionId}' is not current question id '{_currentQuestionId}'.");
                    return false;
                }

                _timerIsInProcess = true;
                // Math.Round rounds halves to even. Example: 4.6 seconds left shows 5, while -0.4
                // rounds to 0, which is not below zero, so the timeout is only taken more than
                // half a second after the end time (-0.6 rounds to -1).
                var remainingSeconds = Math.Round((_questionTimerEnd - DateTime.UtcNow).TotalSeconds);

                if (remainingSeconds < 0)
                {
                    _logger.Debug("Time has run out for current question");
                    if (_currentCountdownLabel != null)
                    {
                        _currentCountdownLabel.Text = "Zeit abgelaufen";
                        _currentCountdownLabel.TextColor = Color.Red;
                    }

                    // A tap whose post is still running has already answered, so no timeout answer
                    // is sent.
                    if (_isStoringAnswer)
                    {
                        _logger.Debug("Seems that user answers short before timeout so no need to store timeout.");
                    }
                    else
                    {
                        // Posts option 0 with an empty text on the main thread; _currentQuestionId
                        // is read when that delegate runs, not when it is queued.
                        Task.Run(() =>
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await StoreSelectedQuizOptionAsync(0, string.Empty, _currentQuestionId);
                            });
                        });
                        _logger.Debug("Finished processing timed-out question.");
                    }

                    // Clearing the timer question and returning false end this timer; a later
                    // question needs a new StartTimer call.
                    _timerIsInProcess = false;
                    _currentTimerQuestionId = Guid.Empty;
                    return false;
                }

                // The label is looked up once per question and cached.
                // StoreSelectedQuizOptionAsync clears the cache so the next question finds its
                // own label. The lookup expects the page's main grid to hold a StackLayout at
                // child 1 whose child 1 is the countdown label. Any other layout leaves the label
                // null, and the countdown is then not displayed.
                if (_currentCountdownLabel == null)
                {
                    try
                    {
                        var mainGrid = (Grid)((ScrollView)_contentPages[_currentPosition].Content).Content;
                        if (mainGrid.Children[1] is StackLayout stackLayout)
                        {
                            if (stackLayout.Children[1] is Label label)
                            {
                                _currentCountdownLabel = label;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Debug(ex.Message);
                    }
                }

                // The label stays unchanged when no label was found for this page.
                if (_currentCountdownLabel != null)
                {
                    _currentCountdownLabel.Text = $"{remainingSeconds} Sekunden";
                }
            }
            // Reached both after a normal tick and after a skipped one, so the timer keeps
            // running.
            _timerIsInProcess = false;
            return true;
        }

        /// <summary>
        /// Lays the options out left to right: three columns for exactly three options, two
        /// otherwise, with a new Auto row whenever the column returns to zero. Example: four
        /// options give two rows of two, and five give three rows with the fifth alone.
        /// </summary>
        private Grid CreateOptionGridEditable(List<QuestionOptions> allOptions)
        {
            var numCols = (allOptions.Count == 3) ? 3 : 2;
            var curRow = 0;
            var curCol = 0;

            var grd = new Grid();

            foreach (var qo in allOptions)
            {
                if (curCol == 0)
                {
                    grd.RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Auto
                    });
                }
                var lblOption = new Label
                {
                    Text = qo.OptionText,
                    TextColor = Color.White,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                var lblFrame = new Frame
                {
                    Content = lblOption,
                    Margin = (Thickness)2.0,
                    CornerRadius = 0,
                    BorderColor = Color.White,
                    Padding = new Thickness(10, 20),
                    BackgroundColor = Color.FromHex("#A0000000")
                };

                var gr = new TapGestureRecognizer();
                // Each handler captures its own qo, so a tap lightens that frame and posts that
                // option's ID and text.
                gr.Tapped += async (sender, e) =>
                {
                    lblFrame.BackgroundColor = Color.FromHex("#30FFFFFF");
                    await StoreSelectedQuizOptionAsync(qo.OptionID, qo.OptionText, qo.QuestionID);
                };
                lblFrame.GestureRecognizers.Add(gr);

                grd.Children.Add(lblFrame, curCol, curRow);
                curCol++;
                if (curCol >= numCols)
                {
                    curCol = 0;
                    curRow++;
                }
            }
            return grd;
        }

        /// <summary>
        /// Returns the read-only vote view for a question, or null when the options list is empty,
        /// the answer summary is null or empty, the quiz question record is missing, or any step
        /// throws. The answers are looked up by the QuestionID of the first option.
        /// </summary>
        private async Task<View> CreateOptionGridReadOnlyAsync(List<QuestionOptions> allOptions, Questions q)
        {
            try
            {
                if (allOptions != null && allOptions.Count > 0)
                {
                    var questionId = allOptions[0].QuestionID;
                    var allAnswers = await App.dbConnectionManager.GetAllQuestionAnswersAsync(questionId);
                    if (allAnswers == null)
                    {
                        _logger.Info($"No answers found for Question '{q.Question}' ({q.ID}). Could not show answer.");
                        return null;
                    }

                    // An empty summary only logs and falls through to the final return null.
                    if (allAnswers?.Count > 0)
                    {
                        _logger.Debug($"Found {allAnswers.Count} answers for {allOptions.Count} options for current question '{questionId}'.");
                        var currentQuestionQuizDetails = await App.dbConnectionManager.GetQuizQuestion(q.ID);
                        if (currentQuestionQuizDetails == null)
                        {
                            _logger.Debug("Could not load Quiz Question from database. Skipped creating options grid.");
                            return null;
                        }

                        _logger.Debug("Quiz Question found. Creating Options Grid now.");
                        // Exactly two options get the split-bar view; any other count gets the
                        // stacked bars.
                        return allOptions.Count == 2
                            ? CreateOptionGridReadonly2Options(allOptions, allAnswers, q, currentQuestionQuizDetails)
                            : (View)CreateOptionGridReadonlyMultipleOptions(allOptions, allAnswers, q, currentQuestionQuizDetails);
                    }
                    else
                    {
                        _logger.Debug($"Could not create page because no answer summary is available for current question '{questionId}.");
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                _logger.Warn("Error creating Readonly Option Grid: " + ex.Message);
                _logger.Info(ex.StackTrace);
                _logger.Info($"Error appeared while processing question '{q.Question}' ({q.ID})");
                _logger.Info($"Options supplied: {allOptions?.Count}");
            }
            return null;
        }

        /// <summary>
        /// Draws a two-colour background whose column widths follow the first option's vote share,
        /// then lays friend bubbles, the current user's bubble, percentages and option texts over
        /// it. Columns are chosen as OptionID minus 1, so the options are expected to have the IDs
        /// 1 and 2.
        /// </summary>
        private View CreateOptionGridReadonly2Options(IReadOnlyList<QuestionOptions> allOptions, IReadOnlyCollection<QuestionAnswers> allAnswers, Questions currentQuestion, QuizQuestions qq)
        {
            // Create Grid with 1 row and either 1 (one option has all or no votes) or 2 columns for the colored and sized areas.
            var optionAnswer = allAnswers.FirstOrDefault(q => q.QuestionID == currentQuestion.ID && q.OptionID == allOptions[0].OptionID);
            // One column when the first option has 0 or 100 percent. Without a summary record for
            // the first option, the split defaults to 30 and 70.
            var numColumns = optionAnswer != null && (optionAnswer.VotesPercent == 0 || optionAnswer.VotesPercent == 100) ? 1 : 2;
            var widthColumn1 = optionAnswer == null ? 30 : Convert.ToInt32(optionAnswer.VotesPercent);
            var widthColumn2 = 100 - widthColumn1;

            var grd = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0
            };

            if (numColumns == 2)
            {
                grd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(widthColumn1, GridUnitType.Star) });
                grd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(widthColumn2, GridUnitType.Star) });
            }
            else
            {
                grd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }

            Color clr1;
            Color clr2;
            // Once the answer is final, CorrectAnswer 1 colours the left block correct and the
            // right wrong, and 2 does the reverse. Any other value, or an answer that is not
            // final, keeps the neutral left and right colours.
            if (qq.IsFinalAnswer)
            {
                switch (qq.CorrectAnswer)
                {
                    case 1:
                        clr1 = Globals.Colors.OptionsBarFullScreenCorrect;
                        clr2 = Globals.Colors.OptionsBarFullScreenWrong;
                        break;
                    case 2:
                        clr1 = Globals.Colors.OptionsBarFullScreenWrong;
                        clr2 = Globals.Colors.OptionsBarFullScreenCorrect;
                        break;
                    default:
                        clr1 = Globals.Colors.OptionsBarFullScreenLeft;
                        clr2 = Globals.Colors.OptionsBarFullScreenRight;
                        break;
                }
            }
            else
            {
                clr1 = Globals.Colors.OptionsBarFullScreenLeft;
                clr2 = Globals.Colors.OptionsBarFullScreenRight;
            }

            decimal percentColumn1;
            decimal percentColumn2;
            // Example: 100 percent for the first option fills the single column with clr1 and
            // labels the options 100 and 0. 40 percent draws blocks sized 40 and 60 star, labelled
            // 40 and 60.
            if (widthColumn1 == 100)
            {
                grd.Children.Add(new Label { BackgroundColor = clr1 }, 0, 0);
                percentColumn1 = 100;
                percentColumn2 = 0;
            }
            else if (widthColumn2 == 100)
            {
                grd.Children.Add(new Label { BackgroundColor = clr2 }, 0, 0);
                percentColumn1 = 0;
                percentColumn2 = 100;
            }
            else
            {
                grd.Children.Add(new Label { BackgroundColor = clr1 }, 0, 0);
                grd.Children.Add(new Label { BackgroundColor = clr2 }, 1, 0);

                percentColumn1 = optionAnswer.VotesPercent;
                percentColumn2 = 100 - percentColumn1;
            }
            _logger.Debug($"Width of Column 1: {widthColumn1}%. Width of Column 2: {widthColumn2}%.");

            _logger.Debug("Now show result for both options.");
            var optionPanel = new StackLayout();
            var optionGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 10
            };

            // Row 0: Left and right Friends
            if (widthColumn1 < 30 && widthColumn1 > 0)
            {
                // The bubble grid uses its own widths: a share between 1 and 29 is raised to 30
                // and the other side set to 70, so a narrow side still has room for bubbles. The
                // coloured background keeps the true split. Example: 12 percent becomes 30 to 70
                // here.
                _logger.Debug($"Set width of column 1 to min width {30}% because it's actually smaller ({widthColumn1}%).");
                widthColumn1 = 30;
                widthColumn2 = 70;
                _logger.Debug($"Width of Column 1: {widthColumn1}%. Width of Column 2: {widthColumn2}%.");
            }
            else if (widthColumn2 < 30 && widthColumn2 > 0)
            {
                _logger.Debug($"Set width of column 2 to min width {30}% because it's actually smaller ({widthColumn2}%).");
                widthColumn1 = 70;
                widthColumn2 = 30;
                _logger.Debug($"Width of Column 1: {widthColumn1}%. Width of Column 2: {widthColumn2}%.");
            }
            // A side with zero width gets no column in the bubble grid.
            if (widthColumn1 > 0)
                optionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(widthColumn1, GridUnitType.Star) });
            if (widthColumn2 > 0)
                optionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(widthColumn2, GridUnitType.Star) });

            foreach (var qo in allOptions)
            {
                var id = qo.OptionID;
                // Only options 1 and 2 are drawn, and only when their side has a width.
                if ((id == 1 && widthColumn1 > 0) || (id == 2 && widthColumn2 > 0))
                {
                    var cellSection = new StackLayout
                    {
                        Padding = new Thickness(10, 0)
                    };
                    // Each drawn option overwrites the panel's alignment, so the last one decides
                    // it.
                    optionPanel.HorizontalOptions = id == 1 ? LayoutOptions.StartAndExpand : LayoutOptions.EndAndExpand;

                    // Row 0: Bubbles with friends who also selected this option
                    optionAnswer = allAnswers.FirstOrDefault(q => q.QuestionID == currentQuestion.ID && q.OptionID == qo.OptionID);
                    // optionAnswer now holds this option's summary. A record with no buddies gets
                    // no friends layout, while a missing record still gets an empty one.
                    if (optionAnswer != null && string.IsNullOrEmpty(optionAnswer.Buddies))
                    {
                        _logger.Debug($"Option {qo.OptionID} ({qo.OptionText}) was not selected by any friend of current user.");
                    }
                    else
                    {
                        _logger.Debug($"Option {qo.OptionID} ({qo.OptionText}) was selected by some friends of current user.");
                        var friendsLayout = new WrapLayout
                        {
                            HorizontalOptions = id == 1 ? LayoutOptions.StartAndExpand : LayoutOptions.EndAndExpand,
                            VerticalOptions = LayoutOptions.StartAndExpand,
                            Margin = new Thickness(0, 10, 0, 0)
                        };
                        if (optionAnswer != null)
                        {
                            // Buddies is a comma-separated list of user IDs. Entries that don't
                            // parse as a Guid are skipped, and users missing from the local
                            // database are skipped without counting toward the limit.
                            var votingBuddies = optionAnswer.Buddies.Split(",".ToCharArray());
                            var numFriends = 0;
                            // The bubble limit comes from Globals and depends on the width of this
                            // option's side after the 30 percent minimum.
                            var maxFriends = Globals.MaxUserIconsPerOptionOn2Options(id == 1 ? widthColumn1 : widthColumn2);
                            foreach (var votingBuddiesPart in votingBuddies)
                            {
                                if (Guid.TryParse(votingBuddiesPart, out var uid))
                                {
                                    // Once the limit is reached, a more icon that opens
                                    // QuestionFriendsAnswersPage is added and the loop stops.
                                    // Example: with a limit of 3 and five known friends, three
                                    // bubbles and the more icon are shown.
                                    if (numFriends == maxFriends)
                                    {
                                        _logger.Debug("Maximum friends (" + numFriends + ") per Option reached. Show more-icon.");
                                        var btn = General.CreateCircleImage("imgmore.png");
                                        var optionFriendsPageGr = new TapGestureRecognizer();
                                        optionFriendsPageGr.Tapped += async (sender, e) =>
                                        {
                                            await Navigation.PushModalAsync(new QuestionFriendsAnswersPage(currentQuestion));
                                        };

                                        btn.GestureRecognizers.Add(optionFriendsPageGr);
                                        btn.HorizontalOptions = id == 1 ? LayoutOptions.Start : LayoutOptions.End;
                                        friendsLayout.Children.Add(btn);
                                        break;
                                    }
                                    else
                                    {
                                        var u = App.dbConnectionManager.GetUser(uid, false);
                                        if (u == null)
                                        {
                                            _logger.Debug("Could not find user '" + uid + "' in internal db....?");
                                        }
                                        else
                                        {
                                            var img = General.CreateCircleImage(u, true);
                                            // On the right side, the first bubble expands toward
                                            // the end so the group sits against the right edge.
                                            img.HorizontalOptions = id == 1 ? LayoutOptions.Start : (numFriends == 0 ? LayoutOptions.EndAndExpand : LayoutOptions.End);
                                            img.VerticalOptions = LayoutOptions.Start;
                                            friendsLayout.Children.Add(img);
                                            numFriends++;
                                        }
                                    }
                                }
                                else
                                {
                                    _logger.Debug("Could not parse '" + votingBuddiesPart + "' into valid Guid. Skipped.");
                                }
                            }
                        }

                        cellSection.Children.Add(friendsLayout);
                    }
                    var selectedBySection = new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        VerticalOptions = LayoutOptions.EndAndExpand,
                        HorizontalOptions = id == 1 ? LayoutOptions.StartAndExpand : LayoutOptions.EndAndExpand
                    };
                    // The current user's own bubble is added under the option they picked.
                    if (currentQuestion.AnsweredByCurrentUser == qo.OptionID)
                    {
                        _logger.Debug($"Option {qo.OptionID} was also selected by current user.");
                        var u = App.dbConnectionManager.GetCurrentUser();
                        selectedBySection.Children.Add(General.CreateCircleImage(u, false));
                    }
                    cellSection.Children.Add(selectedBySection);
                    optionGrid.Children.Add(cellSection, qo.OptionID - 1, 0);
                }
            }
            optionPanel.Children.Add(optionGrid);
            // Two equal columns beneath the bubbles: row 0 holds the percentages and row 1 the
            // option texts, each aligned to its own side.
            var gridBelowBubbles = new Grid();
            gridBelowBubbles.Padding = new Thickness(10, 0);
            gridBelowBubbles.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridBelowBubbles.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            foreach (var qo in allOptions)
            {
                // optionAnswer still holds what the loop above last assigned, or the first
                // option's record if that loop drew nothing, so this single test decides the
                // percentage row for both options. The numbers themselves come from percentColumn1
                // and percentColumn2.
                if (optionAnswer != null)
                {
                    // Row 0: Percentage of votes
                    var lblParticipants = new Label
                    {
                        Text = (qo.OptionID == 1 ? percentColumn1 : percentColumn2).ToString(PercentToStringFormat) + "%",
                        TextColor = Color.White,
                        HorizontalOptions = qo.OptionID == 1 ? LayoutOptions.Start : LayoutOptions.End
                    };
                    gridBelowBubbles.Children.Add(lblParticipants, qo.OptionID - 1, 0);
                }

                // Row 1: Option label text
                var lblOption = new Label
                {
                    Text = qo.OptionText,
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalTextAlignment = qo.OptionID == 1 ? TextAlignment.Start : TextAlignment.End
                };
                gridBelowBubbles.Children.Add(lblOption, qo.OptionID - 1, 1);
            }
            optionPanel.Children.Add(gridBelowBubbles);

            if (numColumns == 2)
            {
                // Span both colored columns.
                grd.Children.Add(optionPanel, 0, 2, 0, 1);
            }
            else
            {
                // Normal (single) column...
                grd.Children.Add(optionPanel, 0, 0);
            }

            return grd;
        }

        /// <summary>
        /// Builds three stacked rows per option: friend bubbles, the option text with its
        /// percentage, and a 10-unit bar split into the vote share and the rest. If any option has
        /// no summary record, the whole result becomes null, which makes SetOptions leave the
        /// read-only view out.
        /// </summary>
        private StackLayout CreateOptionGridReadonlyMultipleOptions(List<QuestionOptions> allOptions, List<QuestionAnswers> allAnswers, Questions currentQuestion, QuizQuestions currentQuestionQuizDetails)
        {
            var questionId = allOptions[0].QuestionID;
            var optionSection = new StackLayout();
            foreach (var qo in allOptions)
            {
                var optionId = qo.OptionID;
                _logger.Debug($"Processing option {optionId}: '{qo.OptionText}'.");

                Color colBackground;
                // Once the answer is final, an option is marked correct when it equals
                // CorrectAnswer or its ID appears between hash signs in CorrectAnswers. Example:
                // #12# matches neither #1# nor #2#. The user's own wrong pick is marked wrong, and
                // every other option stays neutral.
                if (currentQuestionQuizDetails.IsFinalAnswer)
                {
                    if (currentQuestionQuizDetails.CorrectAnswer != null && currentQuestionQuizDetails.CorrectAnswer == optionId)
                    {
                        colBackground = Globals.Colors.OptionsBarCorrect;
                    }
                    else if (currentQuestionQuizDetails.CorrectAnswers != null && currentQuestionQuizDetails.CorrectAnswers.Contains($"#{optionId}#"))
                    {
                        colBackground = Globals.Colors.OptionsBarCorrect;
                    }
                    else if (currentQuestion.AnsweredByCurrentUser == optionId)
                    {
                        colBackground = Globals.Colors.OptionsBarWrong;
                    }
                    else
                    {
                        colBackground = Globals.Colors.OptionsBarLeft;
                    }
                }
                else
                {
                    colBackground = Globals.Colors.OptionsBarLeft;
                }

                var cellSection = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10, 5, 10, -10),
                    HeightRequest = 45
                };
                var barGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10, 0, 10, 5),
                    Margin = (Thickness)0,
                    ColumnSpacing = 0
                };

                var gridOptionTitle = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(10, 0),
                    Children =
                    {
                        new Label
                        {
                            Text = qo.OptionText,
                            TextColor = colBackground,
                            LineBreakMode = LineBreakMode.WordWrap,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                        }
                    }
                };

                var optionAnswer = allAnswers.FirstOrDefault(q => q.QuestionID == questionId && q.OptionID == qo.OptionID);
                if (optionAnswer != null)
                {
                    gridOptionTitle.Children.Add(new Label
                    {
                        Text = optionAnswer.VotesPercent.ToString(PercentToStringFormat) + "% ",
                        TextColor = colBackground,
                        LineBreakMode = LineBreakMode.NoWrap,
                        HorizontalOptions = LayoutOptions.End
                    });
                    var numBuddies = 0;
                    if (!string.IsNullOrEmpty(optionAnswer.Buddies))
                    {
                        var votingBuddies = optionAnswer.Buddies.Split(",".ToCharArray());
                        _logger.Debug($"Option '{optionAnswer.OptionID}' was selected by {votingBuddies.Length} friends.");
                        foreach (var votingBuddiesPart in votingBuddies)
                        {
                            if (Guid.TryParse(votingBuddiesPart, out var uid))
                            {
                                // At the bubble limit a more icon is added. It opens the friends'
                                // answers only outside onboarding, and the loop stops there.
                                if (numBuddies == Globals.MaxUserIconsPerOptionOnMultipleOptions)
                                {
                                    _logger.Debug("Maximum friends (" + numBuddies + ") per option reached. Show more-icon.");
                                    var btn = General.CreateCircleImage("imgmore.png");
                                    if (!Settings.IsInOnboardingProcess)
                                    {
                                        var optionFriendsPageGr = new TapGestureRecognizer();
                                        optionFriendsPageGr.Tapped += async (sender, e) =>
                                        {
                                            await Navigation.PushModalAsync(new QuestionFriendsAnswersPage(currentQuestion));
                                        };
                                        btn.GestureRecognizers.Add(optionFriendsPageGr);
                                    }

                                    cellSection.Children.Add(btn);
                                    break;
                                }
                                var u = App.dbConnectionManager.GetUser(uid, false);
                                if (u == null)
                                {
                                    _logger.Debug("Could not find user '" + uid + "' in internal db....?");
                                }
                                else
                                {
                                    _logger.Debug($"Add friend '{uid}'.");
                                    // The second argument of CreateCircleImage is the negated
                                    // onboarding flag, matching the more icon, which is tappable
                                    // only outside onboarding.
                                    cellSection.Children.Add(General.CreateCircleImage(u, !Settings.IsInOnboardingProcess));
                                    numBuddies++;
                                }
                            }
                            else
                            {
                                _logger.Debug("Could not parse '" + votingBuddiesPart + "' into valid Guid. Skipped.");
                            }
                        }
                    }
                    else
                    {
                        _logger.Debug($"No friends selected option {optionAnswer.OptionID} '{qo.OptionText}'");
                    }

                    // Add current User
                    if (currentQuestion.AnsweredByCurrentUser == optionAnswer.OptionID)
                    {
                        _logger.Debug($"Option '{optionAnswer.OptionID}' was selected by current user.");
                        var u = App.dbConnectionManager.GetCurrentUser();
                        var img = General.CreateCircleImage(u, false);
                        img.HorizontalOptions = LayoutOptions.EndAndExpand;
                        cellSection.Children.Add(img);
                    }

                    // Example: 40 percent gives a 40-star coloured column and a 60-star remainder.
                    // At 0 or 100 only one column exists, and its single label goes into column 0.
                    var votesPercent = Convert.ToInt32(optionAnswer.VotesPercent);
                    var votesPercentInverted = 100 - votesPercent;

                    if (votesPercent > 0)
                    {
                        var colPerc = new ColumnDefinition { Width = new GridLength(votesPercent, GridUnitType.Star) };
                        barGrid.ColumnDefinitions.Add(colPerc);
                    }
                    if (votesPercentInverted > 0)
                    {
                        var colPercInverted = new ColumnDefinition { Width = new GridLength(votesPercentInverted, GridUnitType.Star) };
                        barGrid.ColumnDefinitions.Add(colPercInverted);
                    }
                    barGrid.RowDefinitions.Add(new RowDefinition { Height = 10 });
                    if (votesPercent > 0)
                    {
                        var optionBarLabel = new Label
                        {
                            BackgroundColor = colBackground,
                            Margin = (Thickness)0
                        };
                        barGrid.Children.Add(optionBarLabel, 0, 0);
                    }

                    if (votesPercentInverted > 0)
                    {
                        var optionBarInvertedLabel = new Label
                        {
                            BackgroundColor = Globals.Colors.OptionsBarRight,
                            Margin = (Thickness)0
                        };
                        barGrid.Children.Add(optionBarInvertedLabel, (votesPercent > 0) ? 1 : 0, 0);
                    }

                    // Once a missing record has set optionSection to null, later options are still
                    // built but never added.
                    if (optionSection != null)
                    {
                        optionSection.Children.Add(cellSection);
                        optionSection.Children.Add(gridOptionTitle);
                        optionSection.Children.Add(barGrid);
                    }
                }
                else
                {
                    _logger.Debug($"Question-Answers Table contains no record for option '{qo.OptionID}' for question '{questionId}'....?");
                    // Any option without a record makes the method return null, even when the
                    // other options have data.
                    optionSection = null;
                }
            }
            _logger.Debug($"Showing all {allOptions.Count} readonly options for current question '{questionId}'");

            return optionSection;
        }

        /// <summary>
        /// Builds silver rulers above and below a centred row with share and comment buttons; both
        /// handlers capture currentQuestion.
        /// </summary>
        private StackLayout CreateCommentSection(Questions currentQuestion)
        {
            var commentSection = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10)
            };
            var cell = commentSection.Children;
            // Row 0: Ruler
            cell.Add(new StackLayout { BackgroundColor = Color.Silver, HeightRequest = 1, Margin = new Thickness(-10, 0) });

            // Row 0: Comment and Share Icons
            var rowCommentsAndLinksSection = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            var gr = new TapGestureRecognizer();
            gr.Tapped += async (sender, e) => { await OnCommentsIconTapped(currentQuestion.ID); };
            var gr2 = new TapGestureRecognizer();
            gr2.Tapped += async (sender, e) => { await OnShareIconTapped(currentQuestion); };

            var imgShare = new CachedImage
            {
                Source = "btnshare.png",
                WidthRequest = 50,
                HeightRequest = 50,
                Margin = new Thickness(20, 0)
            };
            imgShare.GestureRecognizers.Add(gr2);

            var imgComment = new CachedImage
            {
                Source = "btncomment.png",
                WidthRequest = 50,
                HeightRequest = 50,
                Margin = new Thickness(20, 0)
            };
            imgComment.GestureRecognizers.Add(gr);

            rowCommentsAndLinksSection.Children.Add(imgShare);
            rowCommentsAndLinksSection.Children.Add(imgComment);

            commentSection.Children.Add(rowCommentsAndLinksSection);

            // Row 4: Ruler
            commentSection.Children.Add(new StackLayout { BackgroundColor = Color.Silver, HeightRequest = 1, Margin = new Thickness(-10, 0) });

            return commentSection;
        }

        /// <summary>
        /// The numbering, such as 3/10, spans both columns. When the question has comments, a
        /// tappable count sits over the right column in the same row: 1 shows Kommentar, and 5
        /// shows 5 Kommentare.
        /// </summary>
        private Grid CreateFooter(int currentPos, int totalQuestions, Questions currentQuestion)
        {
            var grd = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };
            var lblNumbering = new Label
            {
                Text = $"{currentPos}/{totalQuestions}",
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            grd.Children.Add(lblNumbering, 0, 2, 0, 1);

            if (currentQuestion.TotalComments > 0)
            {
                var commentSection = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 0, 5, 0)
                };
                var scgr = new TapGestureRecognizer();
                scgr.Tapped += async (sender, e) => { await OnCommentsIconTapped(currentQuestion.ID); };
                commentSection.GestureRecognizers.Add(scgr);
                var imgComment = new CachedImage
                {
                    Source = "iconcomments.png",
                    WidthRequest = 20,
                    HeightRequest = 20,
                    HorizontalOptions = LayoutOptions.End
                };
                var comCnt = new Label
                {
                    Text = ((currentQuestion.TotalComments > 0) ? currentQuestion.TotalComments.ToString() : string.Empty) + " Kommentar" + ((currentQuestion.TotalComments > 1) ? "e" : ""),
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White
                };
                commentSection.Children.Add(imgComment);
                commentSection.Children.Add(comCnt);
                grd.Children.Add(commentSection, 1, 0);
            }
            return grd;
        }

        /// <summary>
        /// Tracks the event before opening the comments, so every tap is counted.
        /// </summary>
        private async Task OnCommentsIconTapped(Guid questionId)
        {
            General.TrackEvent("User opens comment page from icon on single quiz question result page");
            await ShowCommentPage(questionId);
        }

        /// <summary>
        /// The carousel is disabled only while the modal push runs and is enabled again once the
        /// push completes, not when the comments page closes.
        /// </summary>
        private async Task ShowCommentPage(Guid questionId)
        {
            _logger.Debug("OnCommentsIconTapped -> Start.");
            IsEnabled = false;
            await Navigation.PushModalAsync(new QuestionCommentsPage(questionId));
            IsEnabled = true;
            _logger.Debug("OnCommentsIconTapped -> End.");
        }

        /// <summary>
        /// Builds the share text from the question and, if the user answered and the option is
        /// found locally, the chosen option's text; otherwise the generic invitation is used. The
        /// carousel stays disabled until the share request completes.
        /// </summary>
        private async Task OnShareIconTapped(Questions currentQuestion)
        {
            _logger.Debug("OnShareIconTapped -> Start.");
            IsEnabled = false;
            _logger.Debug($"Creating share action for current question '{currentQuestion.Question}' ({currentQuestion.ID}).");
            var downloadLink = await ConfigValues.DownloadLink();
            _logger.Debug($"Download link: '{downloadLink}'.");
            string shareText;
            if (currentQuestion.AnsweredByCurrentUser == null)
            {
                _logger.Debug("Question was not answered by current user.");
                shareText = currentQuestion.Question + " - Jetzt abstimmen, Meinungen vergleichen und diskutieren!" + Environment.NewLine + "Hier die LanneVia-App downloaden:";
            }
            else
            {
                _logger.Debug($"Current user answered question with option '{currentQuestion.AnsweredByCurrentUser}'.");
                var currentOption = await App.dbConnectionManager.GetQuestionOptionAsync(currentQuestion.ID, currentQuestion.AnsweredByCurrentUser.Value);
                if (currentOption == null)
                {
                    _logger.Debug($"Could not find option ID '{currentQuestion.AnsweredByCurrentUser}' for current question '{currentQuestion.ID}'.");
                    shareText = currentQuestion.Question + " - Jetzt abstimmen, Meinungen vergleichen und diskutieren!" + Environment.NewLine + "Hier die LanneVia-App downloaden:";
                }
                else
                {
                    _logger.Debug($"Found selected option '{currentOption.OptionID}' ({currentOption.OptionText}) for current question '{currentQuestion.ID}'.");
                    shareText = $"Ich habe auf die Frage '{currentQuestion.Question}' mit '{currentOption.OptionText}'" +
                                $" geantwortet.Jetzt abstimmen, Meinungen vergleichen und diskutieren!{Environment.NewLine} Hier die LanneVia-App downloaden:";
                }
            }
            _logger.Debug($"Share Text: '{shareText}'.");
            var shareTextRequest = new ShareTextRequest
            {
                Title = "LanneVia Voting App",
                Text = shareText,
                Uri = downloadLink,
                PresentationSourceBounds = (Device.RuntimePlatform == "iOS" && Device.Idiom == TargetIdiom.Tablet) ? new System.Drawing.Rectangle(0, 20, 0, 0) : System.Drawing.Rectangle.Empty
            };
            await Share.RequestAsync(shareTextRequest);
            IsEnabled = true;
            _logger.Debug("OnShareIconTapped -> End.");
        }

        /// <summary>
        /// Posts the chosen option, or 0 for a timeout, and then moves on. If the post fails, the
        /// user sees an alert and stays on the question, whose page remains enabled.
        /// </summary>
        private async Task StoreSelectedQuizOptionAsync(int selectedOption, string selectedText, Guid questionId)
        {
            // Set before the first await, so a timer tick during the post sees it and sends no
            // second answer.
            _isStoringAnswer = true;
            _logger.Debug("Store new selection '{0}' ({1}) for current question '{2}'.", selectedOption.ToString(), selectedText, questionId);
            // Cleared before posting, so OnDisappearing won't report this question as unanswered,
            // even if the post fails.
            Settings.OngoingQuizQuestion = Guid.Empty;
            UserDialogs.Instance.ShowLoading("Deine Antwort wird gespeichert...");
            IEnumerable<QuestionAnswers> answers;
            try
            {
                answers = await App.dbConnectionManager.PostQuestionAnswerAsync(questionId, selectedOption);
            }
            catch (Exception ex)
            {
                General.TrackException("Error posting quiz-answer to server.", ex);
                answers = null;
            }

            _isStoringAnswer = false;
            UserDialogs.Instance.HideLoading();

            // Null comes back from the server or from the caught exception; in both cases nothing
            // on the page is changed.
            if (answers == null)
            {
                _logger.Debug("Returned answers is null.");
                await UserDialogs.Instance.AlertAsync("Beim Speichern deiner Antwort ist leider ein Fehler aufgetreten. Bitte prüfe Deine Internetverbindung und versuche es erneut.", "Speichern fehlgeschlagen");
            }
            else if (CurrentPage == null)
            {
                _logger.Info("No current quiz page found. Return to Inbox.");
                await Navigation.PopModalAsync();
            }
            else
            {
                _logger.Debug("Automatically swipe to next question.");
                // The cached label and the timer end are reset before switching pages.
                // OnCurrentPageChanged starts a new countdown only when _questionTimerEnd is
                // MinValue, and UpdateCountdownTimer looks up a new label when the cache is null.
                // Disabling the page marks it answered for GetNextOpenQuestionIndex.
                _currentCountdownLabel = null;
                CurrentPage.IsEnabled = false;
                _questionTimerEnd = DateTime.MinValue;
                await SwipeToNextOpenQuestionAsync();
            }
        }

        /// <summary>
        /// Moves to the next enabled page. When none is left, it marks the round answered and shows
        /// either a fresh ranking carousel for a countdown quiz or the congratulations page.
        /// </summary>
        private async Task SwipeToNextOpenQuestionAsync()
        {
            _logger.Debug("Swipe to next open Question async -> Start.");
            var nextOpenQuestionIndex = GetNextOpenQuestionIndex();
            if (nextOpenQuestionIndex >= 0)
            {
                _logger.Debug($"Set next open page to page {nextOpenQuestionIndex}.");
                // The allowed index is moved first, so OnCurrentPageChanged accepts the switch
                // instead of snapping back.
                if (_showingCountdownQuestion)
                {
                    _logger.Debug($"Next countdown question is {_allQuestions[nextOpenQuestionIndex].ID}: {_allQuestions[nextOpenQuestionIndex].Question}");
                    _currentCountdownQuestionPageIndex = nextOpenQuestionIndex;
                }
                CurrentPage = Children[nextOpenQuestionIndex];
            }
            else
            {
                _logger.Debug("All quiz questions answered.");
                // The returned flag only changes the log text; both outcomes continue the same
                // way.
                var updateRoundStatus = await App.dbConnectionManager.SetQuizRoundAnsweredAsync(_currentQuizRound.QuizRoundID);
                _logger.Debug(updateRoundStatus
                    ? "Updated AllQuestionsAnswered Information internally."
                    : "Retrieved all quiz rounds again because AllQuestionsAnswered wasn't updated internally.");

                // A countdown quiz reloads rankings, rounds, questions and sponsors, then pushes a
                // new carousel in full mode on top of this one without animation, so its ranking
                // page comes first.
                if (_showingCountdownQuestion)
                {
                    // At the final question of a countdown question, return to Ranking Page (in result mode)
                    _logger.Debug("Show Ranking Page because it's a quiz with countdown");
                    UserDialogs.Instance.ShowLoading("Rangliste wird berechnet...");
                    await App.dbConnectionManager.RetrieveAllQuizRankingsAsync(_currentQuizRound.QuizRoundID);
                    await General.updateTableAsync(General.UpdateRequests.QuizRounds, true);
                    await General.updateTableAsync(General.UpdateRequests.Questions);

                    var currentQuizRoundSponsors = await App.dbConnectionManager.GetQuizRoundSponsorsAsync(_currentQuizRound.QuizRoundID);
                    var currentTop10Ranking = await App.dbConnectionManager.GetQuizRankingTopAsync(_currentQuizRound.QuizRoundID, currentQuizRoundSponsors);
                    var currentFriendRanking = await App.dbConnectionManager.GetQuizRankingFriendsAsync(_currentQuizRound.QuizRoundID, currentQuizRoundSponsors);
                    _logger.Debug($"Ranking Entries retrieved. Top 10: {currentTop10Ranking.Count}. Friends: {currentFriendRanking?.Count}.");
                    var qr = await App.dbConnectionManager.GetQuizRoundAsync(_currentQuizRound.QuizRoundID);
                    var questionsToShow = await App.dbConnectionManager.GetAllQuizQuestionsAsync(_currentQuizRound.QuizRoundID, false);
                    UserDialogs.Instance.HideLoading();
                    await Navigation.PushModalAsync(new QuizCarouselPage(qr, questionsToShow, false, currentTop10Ranking, currentFriendRanking, currentQuizRoundSponsors, null), false);
                }
                else
                {
                    _logger.Debug("Show congratulations screen.");
                    // Set before the push, so OnAppearing closes this carousel once the
                    // congratulations page is dismissed.
                    allAnswered = true;
                    var contentPage = new QuizInfoPage(_currentQuizRound, true);
                    var navEnd = new NavigationPage(contentPage);
                    await Navigation.PushModalAsync(navEnd, false);
                }
            }
            _logger.Debug("Swipe to next open question async -> End.");
        }

        private int GetNextOpenQuestionIndex()
        {
            // This looks forward from the current page first, then wraps round from the first
            // question page, past the ranking page. A page counts as open while IsEnabled is true.
            var curPos = Children.IndexOf(CurrentPage);
            // Example: with children ranking, Q1 (current, disabled), Q2 disabled and Q3 enabled,
            // the forward pass returns 3. The wrap-round pass never checks the current page or the
            // ranking page.
            for (var i = curPos + 1; i < Children.Count; i++)
            {
                if (Children[i].IsEnabled)
                {
                    _logger.Debug($"Swipe from current page {curPos} to next open question {i + 1} of all {Children.Count} questions.");
                    return i;
                }
            }

            // No new page found at the side, so seach from beginning 
            for (var i = (_showRankingPage ? 1 : 0); i < curPos; i++)
            {
                if (Children[i].IsEnabled)
                {
                    _logger.Debug($"Swipe from current page {curPos} to next open question {i + 1} of all {Children.Count} questions.");
                    return i;
                }
            }

            // We did not find any open question. But if it's a countdown quiz, there are more questions so 
            // add another page with the next question.
            if (_showingCountdownQuestion && curPos + 1 < _allQuestions.Count)
            {
                // Example: a countdown quiz of three questions with only child 0 shown; after that
                // page is answered no enabled page is left, 0 + 1 is below 3, so _contentPages[1]
                // is appended and index 1 returned.
                _logger.Debug($"Adding page {curPos + 1} because this countdown question is not shown yet.");
                Children.Add(_contentPages[curPos + 1]);
                return curPos + 1;
            }

            // No open questions found
            _logger.Debug("No further open quiz questions found.");
            // -1 makes SwipeToNextOpenQuestionAsync finish the round.
            return -1;
        }

        /// <summary>
        /// Selects the ranking page and returns true when one exists; otherwise returns false
        /// without changing the page.
        /// </summary>
        public bool GoBackToRankingPage()
        {
            if (_showRankingPage)
            {
                CurrentPage = Children[0];
                return true;
            }
            return false;
        }
    }
}
