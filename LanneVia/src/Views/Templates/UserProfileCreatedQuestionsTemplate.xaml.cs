namespace LanneVia.Views.Templates
{
    using LanneVia.Converters;
    using LanneVia.Data;
    using NLog;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Acr.UserDialogs;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using FFImageLoading.Forms;

    public partial class UserProfileCreatedQuestionsTemplate : global::Xamarin.Forms.ContentView
    {
        private List<Questions> allQuestions;

        readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();

        public UserProfileCreatedQuestionsTemplate(List<Questions> AllQuestions)
        {
            InitializeComponent();
            allQuestions = AllQuestions;
        }

        /// <summary>
        /// Loads the question, its options and its answers behind one spinner. The popup opens only
        /// when the question exists, at least one option is returned and the answers list is not
        /// null.
        /// </summary>
        public async void OnCompletedQuestionTapped(object sender, EventArgs e)
        {
            Logger.Debug("UserProfileCreatedQuestionsTemplate -> OnCompletedQuestionTapped");
            // Unlike OnCompletedCommentsTapped, Guid.Empty is not filtered here and is passed to
            // RetrieveQuestionAsync.
            var questionId = (Guid)((TappedEventArgs)e).Parameter;
            Logger.Debug($"Opening Tapped Question ID '{questionId}'.");

            UserDialogs.Instance.ShowLoading("Frage wird vom Server geladen...");

            //Get the question from the server.
            var q = await LanneVia.App.dbConnectionManager.RetrieveQuestionAsync(questionId);
            if (q == null)
            {
                // This branch hides the spinner itself because the HideLoading call further down
                // is never reached on this path.
                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync("Die Frage konnte leider nicht geladen werden. Bitte prüfe deine Verbindung und probiere es später erneut.", "Nicht gefunden");
            }
            else
            {
                Logger.Debug($"Question '{q.Question}' retrieved from server.");

                //Get all options of the selected question from the server.
                var allOptions = await LanneVia.App.dbConnectionManager.RetrieveQuestionOptionsAsync(q.ID);
                Logger.Debug($"Options found for question: {allOptions?.Count}.");

                //Get all answers of the selected question from the server.
                var allAnswers = await LanneVia.App.dbConnectionManager.RetrieveQuestionAnswersAsync(q.ID);
                Logger.Debug($"Answers found for question: {allAnswers?.Count}.");

                // Hidden before the data check, so the alert below is not shown under the spinner.
                UserDialogs.Instance.HideLoading();

                // An empty answers list is accepted. Only a null answers list, or missing or empty
                // options, counts as failure.
                if (allOptions == null || allOptions?.Count == 0 || allAnswers == null)
                {
                    await UserDialogs.Instance.AlertAsync("Die Daten zu dieser Frage konnten leider nicht geladen werden. Bitte prüfe deine Verbindung und probiere es später erneut.", "Daten nicht vorhanden");
                    return;
                }

                //Open the selected question.
                var singleQuestionPopup = new QuestionSinglePopupPage(q, allOptions, allAnswers);
                await Navigation.PushModalAsync(singleQuestionPopup);
            }
        }
        public async void OnCompletedCommentsTapped(object sender, EventArgs e)
        {
            Logger.Debug("OnCommentTapped -> Start.");
            // The unboxing cast throws if Parameter is null or not a Guid. Guid.Empty only logs
            // and opens nothing.
            Guid qID = (Guid)((TappedEventArgs)e).Parameter;
            if (qID != Guid.Empty)
            {
                Logger.Debug($"Tapped Question ID is '{qID}'.");
                QuestionCommentsPage comments = new QuestionCommentsPage(qID, Guid.Empty);
                await Navigation.PushModalAsync(comments);
            }
            else
                Logger.Info("Comment ID is null.");
            Logger.Debug("OnCommentTapped -> End.");
        }
    }
}
