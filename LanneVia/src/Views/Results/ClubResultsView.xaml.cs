/*
 * Shows a list of questions for the current user's team, starting with five placeholder rows.
 * SetAnswers reloads from the local database in three cases: the stored retrieval time is due for
 * an update, the list is empty, or placeholders are still shown. Otherwise it scrolls to the last
 * seen question and resets that id. The hasSkeletons flag links the two paths: LoadSkeletons sets
 * it and a finished load clears it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LanneVia.Data;
using LanneVia.Helpers;
using Microsoft.AppCenter.Analytics;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Newtonsoft.Json;
using NLog;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Results
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClubResultsView : ContentView
    {
        /// <summary>
        /// True while only placeholder rows are shown, so the first SetAnswers call always loads
        /// real data even when no update is due.
        /// </summary>
        private bool hasSkeletons;

        public ClubResultsView()
        {
            InitializeComponent();

            LoadSkeletons();
        }

        private void LoadSkeletons()
        {
            List<Questions> questionsList = new List<Questions>();

            for (int i = 0; i < 5; i++)
            {
                questionsList.Add(new Questions()
                {
                    ImageUrlInboxBreaking = "question_skeleton.png",
                    ImageUrlInboxHighlight = "question_skeleton.png",
                    ImageUrlInbox = "question_skeleton.png"
                });
            }

            resultsListView.SetItemsSource(questionsList);
            hasSkeletons = true;
        }

        internal async Task SetAnswers()
        {
            // Any one of the three conditions is enough to reload; only when all are false does
            // the scroll branch run.
            if (Settings.isUpdateNecessary(Settings.LastRetrievalQuestions, Constants.questionsUpdateInterval) || resultsListView.IsListNullOrEmpty() || hasSkeletons)
            {
                resultsListView.SetIsRefreshing(true);

                List<Questions> questions = await App.dbConnectionManager.SearchQuestionsAsQuestionsAsync(Settings.CurrentUser.MyTeam);

                resultsListView.SetItemsSource(questions);

                hasSkeletons = false;
                resultsListView.SetIsRefreshing(false);
            }
            else
            {
                resultsListView.ScrollToAnswer(Settings.LastSeenQuestionId, ScrollToPosition.MakeVisible, true);
                // Reset after use so the same id is not scrolled to again on a later call that
                // reaches this branch.
                Settings.LastSeenQuestionId = Guid.Empty;
            }
        }
    }
}
