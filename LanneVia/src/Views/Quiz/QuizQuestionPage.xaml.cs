/*
 * Shows one quiz question as a page without a navigation bar. The constructor picks a background
 * image from the question's answered state and time window, then sets the question text. The
 * on-screen back image and the Android hardware back button both ask the parent carousel to return
 * to the ranking page, and close the modal only when it declines.
 */
using System;
using LanneVia.Data;
using FFImageLoading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NLog;
using LanneVia.Helpers;
using Xamarin.Essentials;

namespace LanneVia.Views.Quiz
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuizQuestionPage : ContentPage
    {
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        public QuizQuestionPage(Questions question)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            // The question image appears only while the user hasn't answered and the current UTC
            // time lies strictly between StartDate and EndDate. Otherwise the result image is
            // used, for example after the user answers or once EndDate has passed.
            var showQuestionImage = !question.HasCurrentUserAnswered && question.StartDate < DateTime.UtcNow && question.EndDate > DateTime.UtcNow;
            QuizBackgroundImage.Source = showQuestionImage ? question.ImageURL : question.ImageURLResult;
            QuestionText.Text = question.Question;
            QuestionText.FontSize = Globals.Text.QuestionTitleSinglePage;
        }

        private void OnHeaderBackImageTapped(object sender, EventArgs e)
        {
            // The cast throws unless Parent is a QuizCarouselPage. A false result leads to popping
            // the modal instead.
            if (!((QuizCarouselPage)Parent).GoBackToRankingPage())
            {
                Navigation.PopModalAsync();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            _logger.Debug("User clicked Android hardware back button.");

            if (!((QuizCarouselPage)Parent).GoBackToRankingPage())
            {
                Navigation.PopModalAsync();
            }

            // We are overriding the back button entirely
            return true;
        }


    }
}
