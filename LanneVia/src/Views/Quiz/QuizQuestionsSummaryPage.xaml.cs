/*
 * Shows a round's quiz questions in two lists: questions whose answer is final, and questions
 * still open. The constructor binds the page to the round and fills both lists once. Questions
 * with zero or negative points are left out.
 */
using System;
using System.Collections.Generic;
using LanneVia.Data;
using Xamarin.Forms;

namespace LanneVia.Views.Quiz
{
    public partial class QuizQuestionsSummaryPage : ContentPage
    {
        public QuizQuestionsSummaryPage(List<QuizQuestions> allQuizQuestions, QuizRounds quizRound)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            // Page-level bindings resolve against the round, while each row template gets its own
            // question as context.
            BindingContext = quizRound;
            SetData(allQuizQuestions);
        }

        private void SetData(IEnumerable<QuizQuestions> allQuizQuestions)
        {
            // Clearing first means a repeat call rebuilds the lists instead of duplicating rows.
            OngoingQuestions.Children.Clear();
            FinishedQuestions.Children.Clear();

            foreach (var item in allQuizQuestions)
                if (item.Points > 0)
                {
                    var questionTemplate = new QuizQuestionsSummaryItemTemplate
                    {
                        Margin = new Thickness (0),
                        BindingContext = item
                    };

                    if (item.IsFinalAnswer)
                        FinishedQuestions.Children.Add(questionTemplate);
                    else
                        OngoingQuestions.Children.Add(questionTemplate);
                }
            // Each placeholder shows only when its list ended up empty, including when no question
            // had points.
            NoOngoingQuestions.IsVisible = OngoingQuestions.Children.Count == 0;
            NoFinishedQuestions.IsVisible = FinishedQuestions.Children.Count == 0;
        }

        async void OnHeaderBackImageTappedAsync(object sender, System.EventArgs e)
        {
            // This pops a modal page, so the page must have been pushed modally.
            await Navigation.PopModalAsync();
        }
    }
}
