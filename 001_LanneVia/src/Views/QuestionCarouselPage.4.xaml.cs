using Acr.UserDialogs;
using LanneVia.Data;
using LanneVia.Helpers;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views
{
    public partial class QuestionCarouselPage : ContentPage
    {              
        private async Task OnAnsweredOptionSelectedAsync(Guid questionId, int selectedOption, string selectedText, string multiAnswerText = "")
        {
            // An empty multiAnswerText selects the single-option path; any other value is treated
            // as a multi-selection, both here and when posting.
            if (string.Empty == multiAnswerText)
            {
                this._logger.Debug("Store new selection '{0}' ({1}) for current question '{2}'.", selectedOption.ToString(), selectedText, questionId);
            }
            else
            {
                this._logger.Debug("Store new multi selection '{0}' for current question '{1}'.", multiAnswerText, questionId);
            }

            this._currentQuestionId = questionId;
            // The question must be present in _allQuestions, because its Question and QuestionType
            // are read below without a null check.
            Questions currentQuestion = this._allQuestions
                .Where(x => x.ID == questionId)
                .FirstOrDefault();
            this._logger.Debug("Question: '" + currentQuestion.Question + "'");

            // Links questions get no loading overlay, which matches the later branch where
            // HideLoading is called only for questions that are not Links.
            if (false == currentQuestion.QuestionType.Contains("Links"))
            {
                UserDialogs.Instance.ShowLoading("Deine Antwort wird gespeichert...");
            }

            IEnumerable<QuestionAnswers> postedAnswer;
            try
            {
                // The answer is flagged as a text increment only when the info text was shown for
                // this same question.
                var hasTextIncrement = this._hasShowInfoTextForThisQuestion == this._currentQuestionId?true:false;

                // Answering the question stored as LastQuestionID moves that marker to another
                // unanswered question, so the marker keeps pointing at something still open.
                if (questionId.ToString() == LanneVia.Helpers.Settings.LastQuestionID)
                {
                    if (this._allQuestions.Count >= 2)
                    {
                        // The loop walks backwards from the end and stops before index 0, so the
                        // first question is never picked. For example, with 5 questions it checks
                        // indices 4, 3, 2 and 1.
                        for (int i = (this._allQuestions.Count - 1); i > 0; i--)
                        {
                            if (!this._allQuestions[i].HasCurrentUserAnswered)
                            {
                                if (i >= 0)
                                {
                                    LanneVia.Helpers.Settings.LastQuestionID = this._allQuestions[i].ID.ToString();
                                }

                                // An unanswered question whose ID equals the advert ID is still
                                // written to the setting, but the search keeps going, so an
                                // earlier unanswered question can replace it.
                                if (LanneVia.Helpers.Settings.LastQuestionID != this._advertId.ToString())
                                {
                                    Console.WriteLine("New LastQuestionID = " + LanneVia.Helpers.Settings.LastQuestionID);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // With fewer than two questions there is nothing to move the marker to, so
                        // a fixed marker string records that the block was finished.
                        LanneVia.Helpers.Settings.LastQuestionID = "LastQuestionOfBlockAnswered";
                        Console.WriteLine("Last question answered");
                    }
                }

                if(multiAnswerText == string.Empty)
                {
                    // Both post calls are awaited inside the try, so a thrown exception ends up in
                    // the same failure branch as a null result.
                    postedAnswer = await App.dbConnectionManager.PostQuestionAnswerAsync(questionId, selectedOption, hasTextIncrement);
                }
                else
                {
                    postedAnswer = await App.dbConnectionManager.PostQuestionMultiAnswerAsync(questionId, multiAnswerText, hasTextIncrement);
                }
            }
            catch (Exception ex)
            {
                General.TrackException("Error posting answer to server.", ex);
                // Null is the only failure signal the code below checks; it shows the error alert
                // instead of the follow-up actions.
                postedAnswer = null;
            }
            
            if (postedAnswer != null)                       // success
            {
                this._logger.Debug("Selection was sent to server successfully.");

                General.TrackEvent("Question answered.");

                // Answering an interests question changes which questions apply, so the setting
                // asks for a full reload later.
                if (this._interestQuestions.Contains(questionId))
                {
                    this._logger.Debug($"Question '{questionId}' is a interests question so set marker to reload all questions when back in Inbox.");
                    Settings.ReloadQuestionsDueToInterestsChanges = true;
                }

                // Check if it's a links question so something has to happen now
                if (currentQuestion.QuestionType.Contains("Links"))
                {
                    this._logger.Debug($"Current question '{currentQuestion.Question}' ({currentQuestion.ID}) is of type '{currentQuestion.QuestionType}'.");
                                       
                    var selectedOptionEntity = await App.dbConnectionManager.GetQuestionOptionAsync(currentQuestion.ID, selectedOption);                    
                    // An option opens a link only when its text contains both '[' and ']'; the
                    // target is taken from the text by SplitLinkText.
                    if (selectedOptionEntity.OptionText.Contains("[") && selectedOptionEntity.OptionText.Contains("]"))
                    {
                        this._logger.Debug($"Selected option '{selectedOptionEntity.OptionText}' contains square brackets.");
                        var targetLink = SplitLinkText(selectedOptionEntity.OptionText, true);
                        this._logger.Debug($"Target Link: '{targetLink}'.");
                        // Only targets starting with "http" in any letter case are opened, which
                        // covers both http and https.
                        if (targetLink.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
                        {
                            this._logger.Debug($"Opening '{targetLink}' in Webview.");
                            await Browser.OpenAsync(new Uri(targetLink));
                        }
                        else
                        {
                            this._logger.Debug($"Target Link '{targetLink}' does not start with http so do not open any website.");
                        }
                    }
                    else
                    {
                        this._logger.Debug($"Selected option '{selectedOptionEntity.OptionText}' does not contain square brackets so do not open any webpage.");
                    }
                }

                // Check if it's the invite question so other things has to happen now
                if (questionId == this._inviteFriendsQuestionId)                    // invite friend question
                {
                    this._logger.Debug($"It's the question for inviting friends ({questionId}).");

                    if (selectedOption == 1)                                        // answer: yes
                    {
                        General.TrackEvent("Invitation via Question confirmed");

                        var link = await ConfigValues.DownloadLink();
                        var currentUserName = Settings.CurrentUser.DisplayName;

                        // On iPad the share sheet is anchored to a small rectangle near the top
                        // edge; other devices pass an empty rectangle.
                        var shareRequestData = new ShareTextRequest
                        {
                            Title = "LanneVia Voting App",
                            Text = "Hallo,"
                                + Environment.NewLine
                                + "schau dir doch mal die kostenlose LanneVia Fußball-App an. Würde mich freuen dich dort zu treffen! Ich bin dort als '"
                                + currentUserName
                                + "' angemeldet.",
                            Uri = link,
                            PresentationSourceBounds = Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Tablet
                                ? new System.Drawing.Rectangle(0, 20, 0, 0)
                                : System.Drawing.Rectangle.Empty
                        };

                        await Share.RequestAsync(shareRequestData);
                    }
                    else                                                            // answer: no
                    {
                        General.TrackEvent("Invitation via Question rejected");
                    }
                }

                // recommend app question - Save Votation
                if (questionId == this._rateLanneViaQuestionID)
                {
                    this._logger.Debug($"It's the question for app voting ({questionId}).");

                    // Only ratings of 4 or 5 trigger the store review prompt, while every rating
                    // is tracked below.
                    if (selectedOption == 4 || selectedOption == 5)
                    {
                        Plugin.StoreReview.CrossStoreReview.Current.RequestReview();
                    }

                    General.TrackEvent($"Voted app question with {selectedOption}");
                }

                // Refresh list of questions to show and grab index where question was answered. Needs for keeping Positions after answer when pushed more questions automatically.
                this.answeredIndex = this._questionsToShow.FindIndex(q => q.ID == questionId); 

                // If this is the last question of block (which is popup of new question options) refresh data after answer to get those question into app.
                if (currentQuestion.QuestionType != "Advert-Links")
                {
                    // The list is reloaded and the views rebuilt so that questions added after
                    // this answer appear; PositionAfterAdd records one more such refresh.
                    // Advert-Links questions skip this step.
                    await RefreshQuestionList();
                    CreateQuestionViews();
                    Settings.PositionAfterAdd += 1;
                }

                // special as this question stays longer open after answered (confiramtion that connection will be established and app info for LanneVia)
                if (currentQuestion.QuestionType.Contains("Links"))             // stupid condition because advert question does not have this property
                {

                }
                else
                {
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                }
            }
            else        // Answer could not bet saved on server (bad internet connection or so)
            {
                // The overlay is hidden before the alert, otherwise it could cover the alert.
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                this._logger.Debug("Error appeared while sending selected option to the server.");
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Es trat leider ein Fehler beim Speichern auf. Bitte prüfe deine Internetverbindung und probiere es später erneut.", "Fehler beim Speichern");
            }

            // track first time a question was answered
            if (!Settings.DidQuestionAnswered)
            {
                // This runs after both success and failure, so a failed first save still sets
                // DidQuestionAnswered and is tracked only once.
                General.TrackEvent("FirstTimeQuestionAnswered");
                var firebaseAnalytics = DependencyService.Get<Interfaces.IFirebaseAnalyticsService>();
                // The Firebase service may not be registered on every platform, so a null result
                // skips logging.
                firebaseAnalytics?.LogEvent("lannevia_first_time_question_answered");
                Settings.DidQuestionAnswered = true;
            }
        }

        private async Task OnShareIconTapped(object sender, EventArgs e)
        {
            this._logger.Debug("OnShareIconTapped -> Start.");
            // The page is disabled while the share data loads, so repeated taps cannot open more
            // than one share sheet.
            this.IsEnabled = false;

            // Get loaded question to keep in sync with data currently in share button
            var currentQuestion = this._allQuestions[this._currentPosition];
            // The question at the carousel position can differ from the last question answered; in
            // that case the question is loaded by ID so the text matches _currentQuestionId.
            if (currentQuestion.ID != this._currentQuestionId)
            {
                this._logger.Debug($"Current Question ID is '{this._currentQuestionId.ToString()}' but on position {this._currentPosition.ToString()}, question id '{currentQuestion.ID.ToString()}' is stored. So retrieve from DB.");
                currentQuestion = await App.dbConnectionManager.GetQuestionAsync(this._currentQuestionId);
            }

            this._logger.Debug($"Creating share action for current question '{currentQuestion.Question}' ({currentQuestion.ID.ToString()}).");

            // Download Link
            var downloadLink = await ConfigValues.DownloadLink();
            this._logger.Debug($"Download link: '{downloadLink}'.");
            string message = "";
            // A null AnsweredByCurrentUser means no answer, and the generic invitation text is
            // shared.
            if (currentQuestion.AnsweredByCurrentUser == null)                                  // no answer yet
            {
                this._logger.Debug("Question was not answered by current user.");
                message = currentQuestion.Question + " - Jetzt abstimmen, Meinungen vergleichen und diskutieren!" + System.Environment.NewLine + "Hier die LanneVia-App downloaden:";
            }
            else                                                                                // answered - check if it's not text answer
            {
                this._logger.Debug($"Current user answered question with option '{currentQuestion.AnsweredByCurrentUser.ToString()}'.");
                // The stored answer is cast to int as an option ID; this branch runs only when it
                // is not null.
                var selectedOption = await App.dbConnectionManager.GetQuestionOptionAsync(this._currentQuestionId, (int)currentQuestion.AnsweredByCurrentUser);
                // No matching option falls back to the generic text; questions without a filled
                // option list end up here too.
                if (selectedOption == null)
                {
                    this._logger.Debug($"Could not find option ID '{currentQuestion.AnsweredByCurrentUser.ToString()}' for current question '{this._currentQuestionId.ToString()}'.");
                    message = currentQuestion.Question + " - Jetzt abstimmen, Meinungen vergleichen und diskutieren!" + System.Environment.NewLine + "Hier die LanneVia-App downloaden:";      // default case - share standard app share message
                }                                                                                                               // this works also for advertisements as they does not have option list filled like standard question
                else
                {
                    this._logger.Debug($"Found selected option '{selectedOption.OptionID}' ({selectedOption.OptionText}) for current question '{this._currentQuestionId.ToString()}'.");
                    message = "Ich habe auf die Frage '" + currentQuestion.Question + "' mit '" + selectedOption.OptionText + "' geantwortet. " + "Jetzt abstimmen, Meinungen vergleichen und diskutieren!" + System.Environment.NewLine + " Hier die LanneVia-App downloaden:";       // create standard share message because answered standard question
                }
            }

            this._logger.Debug($"Share Text: '{message}'.");

            var shareRequestData = new ShareTextRequest
            {
                Title = "LanneVia Voting App",
                Text = message,
                Uri = downloadLink,
                PresentationSourceBounds = Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Tablet
                    ? new System.Drawing.Rectangle(0, 20, 0, 0)
                    : System.Drawing.Rectangle.Empty
            };

            // The page is enabled again only after the share sheet call returns.
            await Share.RequestAsync(shareRequestData);

            this.IsEnabled = true;
            this._logger.Debug("OnShareIconTapped -> End.");
        }
    }
}
