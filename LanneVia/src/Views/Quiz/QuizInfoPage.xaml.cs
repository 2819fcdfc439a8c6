/*
 * Shows a confirmation page after a quiz round is selected or finished, and decides where the user
 * goes when they dismiss it. The constructor stores the round and an all-answered flag in fields
 * and fills the header, button text and fireworks image from them through SetData. Both tap
 * handlers send control to processTap, which reads the same two fields to pop, pop modally, return
 * to root or open the question carousel. Opening the carousel loads questions from the local
 * database, asks the server once if none are found, and loads ranking data before pushing the
 * carousel modally.
 */
using LanneVia.Data;
using LanneVia.Helpers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using NLog;
using Acr.UserDialogs;

namespace LanneVia.Views.Quiz
{
    public partial class QuizInfoPage : ContentPage
    {

        /// <summary>
        /// Null when the entered promo code matched no round; SetData and processTap both branch on
        /// this first or second.
        /// </summary>
        private QuizRounds currentQuizRound;
        /// <summary>
        /// True when the page is shown after the last question; it selects the results-tab exit in
        /// processTap.
        /// </summary>
        private bool allAnswered;

        #region LOGGER
        
        private readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        #endregion
        #region CONSTRUCTOR

        /// <summary>
        /// selectedQuizRound may be null, which the log line allows for with null-conditional
        /// access.
        /// </summary>
        public QuizInfoPage(QuizRounds selectedQuizRound, bool allQuestionsAnswered)
        {

            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            
            currentQuizRound = selectedQuizRound;
            allAnswered = allQuestionsAnswered;

            Logger.Debug($"Show Infopage for Quiz '{currentQuizRound?.QuizRoundTitle}' ({currentQuizRound?.QuizRoundID}). All Questions answered: {allQuestionsAnswered}.");

            SetData(selectedQuizRound, allQuestionsAnswered);
        }

        #endregion

        private void SetData(QuizRounds quiz, bool allQuestionsAnswered)
        {
            //set font size for header
            Header.FontSize = Globals.Text.QuestionTitleSinglePage;

            // Checked before every other case, so when the flag is set the answered message wins
            // over all date-based states and reads quiz members directly.
            if (allQuestionsAnswered)
            {
                Logger.Debug($"User has answered all questions for quiz '{quiz.QuizRoundTitle}' ({quiz.QuizRoundID}).");

                //display result and "watch rankings" text
                string rankTeaser;
                // Rounds that need a promo code get a generic teaser; the others name the earliest
                // question end date, formatted with the "ab" prefix.
                if (quiz.NeedPromoCode)
                {
                    rankTeaser = "Nach Spielbeginn findest du die ersten Antworten " +
                                                    "und eine Quizrangliste mit all deinen Mitspielern im Antwortbereich.";
                }
                else
                {
                    rankTeaser = "Antworten und eine Quizrangliste findest Du " +
                                              Helpers.General.CreateUserFriendlyFutureDate(quiz.EarliestQuestionEnd, "ab") +
                                              " im Antwortbereich.";
                }

                Header.Text = "Du hast alle Quizfragen beantwortet." + System.Environment.NewLine + rankTeaser;

                OKButton.Text = "Alles klar";
                Fireworks.IsVisible = true;
            }
            else if (currentQuizRound == null)
            {
                //wrong quiz code or not found
                Logger.Debug("No Quiz Round Details supplied. Entered Promocode does not exist.");

                Header.Text = "Ups ... da ist wohl was schiefgegangen. Probiere es gleich nochmal!";
                OKButton.Text = "Noch mal probieren";
                Fireworks.IsVisible = false;
            }
            else if (currentQuizRound.StartDate.Date > DateTime.UtcNow.Date)
            {
                //quiz did not start yet
                Logger.Debug($"Quiz '{currentQuizRound.QuizRoundTitle}' did not start yet. Startdate is {currentQuizRound.StartDate}.");

                Header.Text = "Glückwunsch" + System.Environment.NewLine + currentQuizRound.ConfirmationText + System.Environment.NewLine +
                    "Die ersten Fragen bekommst du " +
              Helpers.General.CreateUserFriendlyFutureDate(quiz.StartDate, "ab") + ".";
                OKButton.Text = "Alles klar";
                Fireworks.IsVisible = true;
            }
            else if (currentQuizRound.EndDate <= DateTime.UtcNow)
            {
                //quiz already finished
                Logger.Debug($"Quiz '{currentQuizRound.QuizRoundTitle} is already completed. Enddate is {currentQuizRound.EndDate}.");

                Header.Text = "Ohje..." + System.Environment.NewLine + "diese Quizrunde ist leider bereits beendet. Frage deinen Wirt nach einem neuen Code.";
                OKButton.Text = "Alles klar";
                Fireworks.IsVisible = false;
            }
            else if (currentQuizRound.StartDate.Date == DateTime.UtcNow.Date &&
                     currentQuizRound.StartDate > DateTime.UtcNow)
            {
                Logger.Debug($"Quiz '{currentQuizRound.QuizRoundTitle}' starts today, but not yet. StartTime is {currentQuizRound.StartDate.ToShortTimeString()}.");

                Header.Text = "Glückwunsch" + System.Environment.NewLine + currentQuizRound.ConfirmationText + System.Environment.NewLine +
                              "Die ersten Fragen bekommst du " +
                     Helpers.General.CreateUserFriendlyFutureDate(quiz.StartDate, "ab") + ".";
                OKButton.Text = "Alles klar";
                Fireworks.IsVisible = true;
            }
            else if (currentQuizRound.StartDate <= DateTime.UtcNow &&
                     currentQuizRound.EndDate > DateTime.UtcNow)
            {
                Logger.Debug($"Quiz '{currentQuizRound.QuizRoundTitle}' is currently active.");

                Header.Text = "Glückwunsch" + System.Environment.NewLine + currentQuizRound.ConfirmationText;
                OKButton.Text = "Cool";
                Fireworks.IsVisible = true;
            }

            //set background images
            if (Fireworks.IsVisible)
            {
                // A blank image URL falls back to the bundled loading image.
                if (string.IsNullOrWhiteSpace(quiz.ImageURLFirework))
                {
                    LargeBackgroundImage.Source = "imageloadinglarge.jpg";
                }
                else
                {
                    LargeBackgroundImage.Source = quiz.ImageURLFirework;
                }
            }
        }

        /// <summary>
        /// Passes goBack false so a participating user in an active round is taken to the first
        /// question.
        /// </summary>
        private async void OnOKButton_Tapped(object sender, EventArgs e)
        {
            Logger.Debug("OKButton tapped.");

            await processTap(false);
        }


        /// <summary>
        /// Passes goBack true so a participating user returns to root instead of reopening the
        /// questions.
        /// </summary>
        public async void OnHeaderBackImageTapped(object sender, EventArgs e)
        {
            Logger.Debug("Back-Button tapped.");

            await processTap(true);
        }

        /// <summary>
        /// Branch order mirrors SetData: a missing round is checked before allAnswered, and both
        /// before participation, so the member reads below only run for a non-null round.
        /// </summary>
        private async Task processTap(bool goBack)
        {
            if (currentQuizRound == null)
            {
                //wrong quiz code or not found
                Logger.Debug($"No quizround selected. Just close current page.");

                // A plain pop is used here and in the final branch, while the all-answered case
                // pops modally, so each exit matches how the page was shown in that state.
                await Navigation.PopAsync();

            }
            else if (allAnswered)
            {
                Logger.Debug($"All Questions answered. Go to result tab of root page.");

                //close current quizinfo page and select result tab in root page
                Settings.SelectedTab = RootPage.activeTab.Results.ToString();

                // Pops without animation.
                await Navigation.PopModalAsync(false);

            }
            else if (currentQuizRound.IsParticipating)
            {
                Logger.Debug($"User is participating in current quiz.");

                //special case after user closed direct quiz question without replying
                if (goBack)
                {
                    Logger.Debug($"Return to root page because no need to show promo code input page again.");

                    // Returns to root even while the round is active, so the promo code input page
                    // is not shown again.
                    await Navigation.PopToRootAsync();
                }

                //event itself and redeem of promocode currently ongoing => show first question
                else if (currentQuizRound.StartDate <= DateTime.UtcNow &&
                    currentQuizRound.EndDate > DateTime.UtcNow)
                {
                    Logger.Debug($"Show first Quiz Question now");

                    //open first question of quiz round
                    bool result = await OpenFirstQuizQuestion(currentQuizRound);
                    // A false result means no questions could be shown after the server retry, so
                    // the user is taken back to root instead of staying on this page.
                    if (result == false)
                    {
                        //problem opening first quiz question => go back to root page
                        await Navigation.PopToRootAsync();
                    }

                }
                else
                {
                    Logger.Debug($"Return to root page because quiz did not start yet.");

                    //just return to root page
                    await Navigation.PopToRootAsync();
                }
            }
            else
            {
                Logger.Debug($"Close current quiz info page and go back to previous page.");

                await Navigation.PopAsync();

            }
        }

        /// <summary>
        /// Returns true only after the carousel has been pushed; processTap treats false as a
        /// reason to go back to root.
        /// </summary>
        private async Task<bool> OpenFirstQuizQuestion(QuizRounds quiz)
        {
            Logger.Debug($"Check whether there are any quiz questions for selected quizround.");

            //check whether theres any open ongoing question
            List<Questions> allQuestions = await App.dbConnectionManager.GetAllQuizQuestionsAsync(quiz.QuizRoundID, true);

            // With a null list the null-conditional comparison is false, so no reload happens and
            // the check further down returns false.
            if (allQuestions?.Count == 0)
            {
                Logger.Debug($"No open ongoing questions found for selected quizround '{quiz.QuizRoundTitle}' ({quiz.QuizRoundID})");

                //get latest questions from server
                await Helpers.General.updateTableAsync(General.UpdateRequests.Questions, true, true, false);

                // Queries the local database again after the server refresh has updated the
                // questions table.
                allQuestions = await App.dbConnectionManager.GetAllQuizQuestionsAsync(quiz.QuizRoundID, true);

                //still nothing found despite server request
                if (allQuestions.Count == 0)
                {
                    Logger.Debug($"After reloading questions from server, still no open ongoing questions found for selected quizround '{quiz.QuizRoundTitle}' ({quiz.QuizRoundID})");

                    //track in appcenter - error can be overseen otherwise
                    Helpers.General.TrackEvent($"No open questions found for quiz '{quiz.QuizRoundTitle}' ({quiz.QuizRoundID})");

                    //alert user - requires user interaction
                    await UserDialogs.Instance.AlertAsync("Es konnten leider keine Fragen für diese Quizrunde geladen werden. Bitte probiere es später erneut.", "Keine Fragen");
                }
                else
                {
                    // Only logs; the shared check below opens the carousel for both the first and
                    // the reloaded list.
                    Logger.Debug($"After reloading from server, found {allQuestions.Count} open ongoing questions for selected quizround '{quiz.QuizRoundTitle}' ({quiz.QuizRoundID})");
                }
            }

            if (allQuestions?.Count > 0)
            {
                Logger.Debug($"Opening QuizCarousel '{quiz.QuizRoundTitle}' to show {allQuestions.Count} open ongoing questions.");


                //put ranking data into current page instead of loading within every question summary page
                List<QuizRoundSponsors> quizRoundSponsors = null;
                List<QuizRanking> currentTop10Ranking;
                List<QuizRanking> currentFriendRanking;
                // Rankings and sponsors are only loaded for rounds whose evaluation is ongoing or
                // finished; otherwise all three are passed to the carousel as null.
                if (quiz.ScoreEvaluation == "Ongoing" ||
                    quiz.ScoreEvaluation == "Finished")
                {
                    // Sponsors are loaded once and handed to both ranking queries and the
                    // carousel, so question summary pages need not load ranking data themselves.
                    quizRoundSponsors = await App.dbConnectionManager.GetAllQuizRoundSponsorsAsync();

                    //Load ranking lists of all participating players of a quiz round from local database
                    currentTop10Ranking = await App.dbConnectionManager.GetQuizRankingTopAsync(quiz.QuizRoundID, quizRoundSponsors);
                    currentFriendRanking = await App.dbConnectionManager.GetQuizRankingFriendsAsync(quiz.QuizRoundID, quizRoundSponsors);
                }
                else
                {
                    currentTop10Ranking = null;
                    currentFriendRanking = null;
                }


                //get latest question regardless of open ongoing state
                QuizQuestions q = await App.dbConnectionManager.GetLatestQuizQuestionUpdate(quiz.QuizRoundID);


                //Open the first open ongoing question and proceed to all other questions afterwards
                await Navigation.PushModalAsync(new QuizCarouselPage(quiz, allQuestions, true, currentTop10Ranking, currentFriendRanking, quizRoundSponsors, q), false);

                // Reached only after the modal push has been awaited; the carousel gets the
                // filtered question list plus the latest question update, which is read regardless
                // of open state.
                return true; //success
            }
            else
            {
                //no questions to show
                return false;
            }

        }


    }
}
