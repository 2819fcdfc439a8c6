/*
 * Shows a question list with the same placeholder start and reload steps as CurrentResultsView.
 * The only difference is that GetAllQuestionsAsync is called with its third flag set to true.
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
    public partial class PopularResultsView : ContentView
    {
        public PopularResultsView()
        {
            InitializeComponent();

            LoadSkeletons();
        }

        /// <summary>
        /// Five rows with the skeleton image in all three image slots fill the list until
        /// SetAnswers supplies real questions.
        /// </summary>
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
            resultsListView.SetIsRefreshing(Settings.isUpdateNecessary(Settings.LastRetrievalQuestions, Constants.questionsUpdateInterval));

            await General.updateTableAsync(General.UpdateRequests.Questions, false, true, false);

            // The third argument is true here and false in CurrentResultsView; Guid.Empty and the
            // other flags are the same.
            List<Questions> questions = await App.dbConnectionManager.GetAllQuestionsAsync(true, true, true, false, Guid.Empty, true, false, false);

            resultsListView.SetItemsSource(questions);

            // Turned off after every load, whether or not the check above turned it on.
            resultsListView.SetIsRefreshing(false);
        }
    }
}
