/*
 * Shows the rules of one of three quiz variants in a web view and lets the user leave the page
 * through a header back image. The constructor picks the logo from two flags: the countdown flag
 * wins, then the promo-code flag, and otherwise a third logo is used. Each time the page appears,
 * SetData picks a config key with the same order of precedence and reads a rules URL from it. If
 * that URL is null or empty, the configuration is reloaded and read once more. The page then
 * either alerts the user or loads the URL.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using LanneVia.Helpers;
using NLog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Quiz
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuizRulesPage : ContentPage
    {
        #region Properties
        /// <summary>
        /// These are set only in the constructor. When both are true, the countdown variant is used
        /// for both the logo and the URL.
        /// </summary>
        private bool countdownQuizRules;
        private bool kneipenQuizRules;

        readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        #endregion

        public QuizRulesPage(bool isCountdownQuiz, bool needPromoCode)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            countdownQuizRules = isCountdownQuiz;
            kneipenQuizRules = needPromoCode;
            if (countdownQuizRules)
            {
                QuizLogo.Source = "quizlogowissen_black.png";
            }
            else if (kneipenQuizRules)
            {
                QuizLogo.Source = "quizlogo.png";
            }
            else
            {
                QuizLogo.Source = "quizlogosofa_black.png";
            }
        }

        #region Events
        /// <summary>
        /// This runs on every appearance, so the URL is read again, and a reload may run, each time
        /// the page is shown.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await SetData();
        }
        public async Task SetData()
        {
            string quizRulesUrl;
            if (countdownQuizRules)
            {
                quizRulesUrl = await App.dbConnectionManager.GetConfigValueAsync("QuizRulesCountdownWebsite");
            }
            else if (kneipenQuizRules)
            {
                quizRulesUrl = await App.dbConnectionManager.GetConfigValueAsync("QuizRulesWebsite");
            }
            else
            {
                quizRulesUrl = await App.dbConnectionManager.GetConfigValueAsync("QuizRulesSofaWebsite");
            }
            // Only null or "" trigger the reload; a whitespace-only value counts as found and is
            // passed to the web view.
            if (quizRulesUrl is null || (quizRulesUrl is string && quizRulesUrl == ""))
            {
                Logger.Debug("Website with Quiz Rules not found in Config. Reload configuration.");
                await General.updateTableAsync(General.UpdateRequests.Configuration, true, true, false);
                // After the reload the key of the chosen quiz type is read again.
                quizRulesUrl = await App.dbConnectionManager.GetConfigValueAsync(countdownQuizRules ? "QuizRulesCountdownWebsite" : kneipenQuizRules ? "QuizRulesWebsite" : "QuizRulesSofaWebsite");
            }
            // If the value is still missing after the reload, the user gets an alert and the web
            // view source is left unchanged.
            if (quizRulesUrl is null || (quizRulesUrl is string && quizRulesUrl == ""))
            {
                General.TrackEvent("Could not find Quiz Rules Website in Config.");
                await UserDialogs.Instance.AlertAsync("Die Quizregeln konnten leider nicht geladen werden. Bitte versuche es später erneut.", "Nicht gefunden");
                return;
            }
            else
            {
                Logger.Debug("Opening Quiz Rules Page from '" + quizRulesUrl + "'.");
                web.Source = quizRulesUrl;
            }
        }

        public async void OnHeaderBackImageTapped(object sender, EventArgs e)
        {
            // An empty navigation stack is taken to mean the page was pushed modally.
            if (Navigation.NavigationStack.Count == 0)
            {
                await Navigation.PopModalAsync();
            }
            else
            {
                await Navigation.PopAsync();
            }
        }
        #endregion
    }
}
