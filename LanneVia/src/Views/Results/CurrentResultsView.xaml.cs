/*
 * Shows all questions in a list that starts with five placeholder rows. SetAnswers turns the
 * refresh indicator on only when the stored retrieval time is due for an update. It then requests
 * a question table update, reads the questions from the local database and replaces the
 * placeholders. Unlike the club view, it keeps no placeholder flag and reloads on every call.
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
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Results
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CurrentResultsView : ContentView
    {
        readonly NLog.ILogger Logger = LogManager.GetCurrentClassLogger();

        public CurrentResultsView()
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
        }

        internal async Task SetAnswers()
        {
            // The indicator follows the update check, so a reload of data that is still fresh runs
            // without showing it.
            resultsListView.SetIsRefreshing(Settings.isUpdateNecessary(Settings.LastRetrievalQuestions, Constants.questionsUpdateInterval));

            // Awaited first so that the database read below sees whatever this update wrote.
            await General.updateTableAsync(General.UpdateRequests.Questions, false, true, false);

            List<Questions> questions = await App.dbConnectionManager.GetAllQuestionsAsync(true, true, false, false, Guid.Empty, true, false, false);

            resultsListView.SetItemsSource(questions);

            resultsListView.SetIsRefreshing(false);
        }
    }
}
