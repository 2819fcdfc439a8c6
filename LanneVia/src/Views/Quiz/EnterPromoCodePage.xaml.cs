/*
 * Lets a user enter a code for a chosen quiz round, then opens the next page depending on whether
 * the code was accepted. The constructor stores the round and shows its title. OnAppearing asks
 * the database for other rounds and adjusts the offer shown below the form. On submit, the code
 * goes to the database manager, all rounds are refreshed, and the chosen round is reloaded by its
 * ID before navigating. The other handlers only push related pages; the rules page reads its flags
 * from the round currently held.
 */
#pragma warning disable CS4014
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using LanneVia.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Quiz
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnterPromoCodePage : ContentPage
    {
        private readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();

        private QuizRounds currentQuiz;

        public EnterPromoCodePage(QuizRounds selectedQuiz)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            Logger.Debug("Show Enter PromoCode for Quiz Page.");

            // Must be assigned before SetData, which reads the title from it.
            currentQuiz = selectedQuiz;
            SetData();
            Logger.Debug($"Selected quiz: {currentQuiz.QuizRoundTitle} ({currentQuiz.QuizRoundID}).");
        }

        private void SetData()
        {
            QuizRoundTitle.Text = currentQuiz.QuizRoundTitle;
        }


        protected override async void OnAppearing()
        {
            base.OnAppearing();

            List<QuizRounds> quizRounds = await App.dbConnectionManager.GetAllQuizRoundsForInboxAsync(true);

            // Runs on every appearance, so the list is fetched again each time the page is shown.
            // With zero rounds the whole section is hidden, with one round its title is named, and
            // with two or more a general wording is used.
            if (quizRounds.Count == 0)
            {
                Logger.Debug("No other active quiz round found.");
                ShowPublicQuizzes.IsVisible = false;
            }
            else
            {
                Logger.Debug($"Found {quizRounds.Count} active public quizzes.");
                if (quizRounds.Count == 1)
                {
                    OtherQuizzesLabel.Text = ($"Dann nimm an unserem {quizRounds[0].QuizRoundTitle}-Quiz teil.");
                }
                else
                {
                    OtherQuizzesLabel.Text = ($"Dann nimm an unseren allgemeinen Quizrunden teil.");
                }
            }
        }


        /// <summary>
        /// Pops this page; this is the way back, since the navigation bar is hidden in the
        /// constructor.
        /// </summary>
        public async void OnHeaderBackImageTapped(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void OnPromoCode_Clicked(object sender, EventArgs e)
        {
            Logger.Debug("OnPromocode_Clicked -> Start.");

            // Null or empty input only shows an alert and touches no data. Text made only of
            // whitespace passes this check.
            if (string.IsNullOrEmpty(PromoCode.Text))
            {
                await UserDialogs.Instance.AlertAsync("Bitte gib einen Spieltags-Code ein.", "Keinen Code eingegeben");
            }
            else
            {
                UserDialogs.Instance.ShowLoading("Eingabe wird überprüft...");
                bool isAdded = await App.dbConnectionManager.AddOptionToUserAsync(PromoCode.Text);
                Logger.Debug($"Promocode '{PromoCode.Text}' added: {isAdded}");

                // update all existing quizrounds.
                await App.dbConnectionManager.RetrieveAllQuizroundsAsync();
                // Reloaded after the refresh whether or not the code was accepted, so later
                // handlers such as the rules button see the updated round.
                currentQuiz = await App.dbConnectionManager.GetQuizRoundAsync(currentQuiz.QuizRoundID);

                UserDialogs.Instance.HideLoading();
                if (isAdded)
                {
                    PromoCode.Text = string.Empty;
                    await Navigation.PushAsync(new QuizInfoPage(currentQuiz, false));
                }
                else
                {
                    // A rejected code still opens the info page, but with no round passed.
                    await Navigation.PushAsync(new QuizInfoPage(null, false));
                }
            }

            Logger.Debug("OnPromoCode_Clicked -> End.");
        }

        private async void ShowPubs_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new QuizPubsPage());
        }

        private async void ShowQuizRules_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new QuizRulesPage(currentQuiz.IsCountdownQuiz, currentQuiz.NeedPromoCode));
        }

        private async void HideQuiz_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new HideQuizPage());
        }
    }
}
