/*
 * Shows a read-only results page for one question, listing each of its options with round avatars
 * of the current user and of friends who chose it. The constructor binds the question and calls
 * SetData, which loads the options and answers from the local database connection on App. SetData
 * then hands both lists to CreateReadonlyMultipleOptionsView, which asks GetOptionsSorted for the
 * display order of option IDs. For each option ID it stacks a text label above a wrap layout of
 * voter images.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using LanneVia.Data;
using LanneVia.Helpers;
using FFImageLoading.Forms;
using NLog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionFriendsAnswersPage : ContentPage
    {
        /// <summary>
        /// Set once in the constructor; SetData and the view builder filter options and answers by
        /// its ID.
        /// </summary>
        private readonly Questions _currentQuestion;
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        public QuestionFriendsAnswersPage(Questions givenQuestion)
        {
            InitializeComponent();

            _logger.Debug($"Show QuestionFriendsAnswerPage for question '{givenQuestion.Question}' ({givenQuestion.ID})");

            _currentQuestion = givenQuestion;

            // Binding the question itself lets the XAML bind directly to its properties.
            BindingContext = givenQuestion;

            // SetData runs after InitializeComponent because it writes into the MainContent
            // element that the XAML creates.
            SetData();
        }

        private async void OnBackIcon_Tapped(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Fills MainContent from local data. If the question has no options, it tracks an event,
        /// clears the MainContent reference and returns before answers are loaded.
        /// </summary>
        private void SetData()
        {
            List<QuestionOptions> allOptions = App.dbConnectionManager.GetAllQuestionOptions(_currentQuestion.ID);

            if (allOptions.Count == 0)
            {
                General.TrackEvent("No read options in local database found. Could not display options.");
                _logger.Debug($"No options found for question '{_currentQuestion.ID}': {_currentQuestion.Question}");
                MainContent = null;
                return;
            }

            // For "Rating5" questions the option text is replaced by a count built from the option
            // ID, e.g. ID 1 gives "1 Stern" and ID 4 gives "4 Sterne".
            if (_currentQuestion.QuestionType == "Rating5")
            {
                _logger.Debug("Add text 'Sterne' to all rating options.");
                foreach (QuestionOptions option in allOptions)
                {
                    option.OptionText = option.OptionID == 1 ? "1 Stern" : $"{option.OptionID} Sterne";
                }
            }

            var answers = App.dbConnectionManager.GetAllQuestionAnswers(_currentQuestion.ID);
            // Any exception while building the view is tracked rather than rethrown, so the page
            // still opens and MainContent keeps its XAML content.
            try
            {
                View view = CreateReadonlyMultipleOptionsView(allOptions, answers);
                view.VerticalOptions = LayoutOptions.CenterAndExpand;
                MainContent.Content = view;
            }
            catch (Exception ex)
            {
                General.TrackException("Error creating readonly options view on details page. ", ex);
            }
        }

        /// <summary>
        /// Rows follow the ID order from GetOptionsSorted, and that order is taken from the
        /// answers. An option with no answer record is therefore not shown, and an answer ID with
        /// no matching option is logged and skipped.
        /// </summary>
        private View CreateReadonlyMultipleOptionsView(IReadOnlyCollection<QuestionOptions> allOptions, IReadOnlyCollection<QuestionAnswers> allAnswers)
        {
            StackLayout mainStack = new StackLayout {Margin = new Thickness(10, 0)};
            List<int> optionsSorted = GetOptionsSorted(_currentQuestion, allOptions, allAnswers);
            foreach (int optionId in optionsSorted)
            {
                QuestionOptions qo = allOptions.FirstOrDefault(o => o.QuestionID == _currentQuestion.ID && o.OptionID == optionId);
                if (qo == null)
                {
                    _logger.Error($"No option found with ID {optionId} in question '{_currentQuestion.ID}'.");
                    continue;
                }

                int optionID = qo.OptionID;

                _logger.Debug("Processing option {0}: '{1}'.", optionID.ToString(), qo.OptionText);

                mainStack.Children.Add(new Label
                {
                    Text = qo.OptionText,
                    TextColor = Globals.Colors.OptionsBarLeft,
                    LineBreakMode = LineBreakMode.WordWrap,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                });

                // This stack contains all voters for this option (me + my friends)
                var stackVoters = new WrapLayout {HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.StartAndExpand, Margin = new Thickness(0, 10, 0, 30)};

                // Only the first answer record matching the option is used for its voters.
                QuestionAnswers answer = allAnswers.FirstOrDefault(q => q.QuestionID == _currentQuestion.ID && q.OptionID == qo.OptionID);
                if (answer != null)
                {
                    // AnsweredByCurrentUser holds the option ID the user picked, so the user's own
                    // image is added before any friend images in that row.
                    if (_currentQuestion.AnsweredByCurrentUser == answer.OptionID)
                    {
                        _logger.Debug("Option '" + answer.OptionID + "' was selected by current user.");
                        CachedImage imageCurrentUser = General.CreateCircleImage(App.dbConnectionManager.GetCurrentUser(), false);
                        stackVoters.Children.Add(imageCurrentUser);
                    }

                    if (!string.IsNullOrEmpty(answer.Buddies))
                    {
                        // Buddies is a comma-separated list of user IDs. Entries that fail to
                        // parse as a Guid, or that are missing from the local user table, are
                        // skipped without an image.
                        string[] friendsWhoVoted = answer.Buddies.Split(",".ToCharArray());
                        _logger.Debug("Option '{0}' was selected by {1} friends.", answer.OptionID.ToString(), friendsWhoVoted.Length.ToString());

                        foreach (string userIdString in friendsWhoVoted)
                        {
                            Guid userId;
                            bool success = Guid.TryParse(userIdString, out userId);
                            if (success)
                            {
                                User friend = App.dbConnectionManager.GetUser(userId, false);
                                if (friend == null)
                                {
                                    _logger.Debug($"Could not find user '{userId}' in internal db....?");
                                    continue;
                                }

                                _logger.Debug($"Add friend '{userId}'.");
                                CachedImage image = General.CreateCircleImage(friend, true);
                                stackVoters.Children.Add(image);
                            }
                            else
                            {
                                _logger.Debug($"Could not parse '{userIdString}' into valid Guid. Skipped.");
                            }
                        }
                    }
                    else
                    {
                        _logger.Debug("No friends selected option {0} '{1}'", answer.OptionID.ToString(), qo.OptionText);
                    }
                }
                else
                {
                    _logger.Debug("Question-Answers Table contains no record for option '{0}' for question '{1}'....?", qo.OptionID.ToString(), _currentQuestion.ID.ToString());
                }

                mainStack.Children.Add(stackVoters);
            }

            _logger.Debug("Showing all {0} readonly options for current question '{1}'", allOptions.Count.ToString(), _currentQuestion.ID.ToString());
            return mainStack;
        }

        /// <summary>
        /// Returns option IDs in display order. With SortResultsByVotes, answers are ordered by
        /// VotesPercent, highest first, and an option whose trimmed text equals "Keine Meinung",
        /// ignoring case, is moved to the end. Example: option 1 at 40%, option 2 at 10% and option
        /// 3 "Keine Meinung" at 50% give [1, 2, 3]. Otherwise the answers' own order is kept.
        /// </summary>
        private List<int> GetOptionsSorted(Questions currentQuestion, IReadOnlyCollection<QuestionOptions> allOptions, IEnumerable<QuestionAnswers> allAnswers)
        {
            var optionsSorted = new List<int>();
            // -1 marks that no "Keine Meinung" option was found; the check further down tests for
            // a value of 0 or more.
            var noOpinionOptionId = -1;

            if (currentQuestion.SortResultsByVotes)
            {
                _logger.Debug("Show options of question '" + currentQuestion.Question + "' sorted by received votes.");
                // OrderByDescending is a stable sort, so answers with equal percentages keep their
                // original relative order.
                foreach (QuestionAnswers answer in allAnswers.OrderByDescending(a => a.VotesPercent))
                {
                    QuestionOptions currentOption = allOptions.FirstOrDefault(o => o.QuestionID == currentQuestion.ID && o.OptionID == answer.OptionID);
                    // currentOption is checked for null first because an answer may refer to an
                    // option that is not in allOptions. Such answers still go into the ranking.
                    if (currentOption != null && string.Equals(currentOption.OptionText.Trim(), "Keine Meinung", StringComparison.InvariantCultureIgnoreCase))
                    {
                        noOpinionOptionId = answer.OptionID;
                        _logger.Debug($"'Keine Meinung' is option id '{noOpinionOptionId}'.");
                    }
                    else
                    {
                        optionsSorted.Add(answer.OptionID);
                        _logger.Debug($"Rank {optionsSorted.Count}: Option {answer.OptionID} ({answer.VotesPercent} %).");
                    }
                }

                if (noOpinionOptionId >= 0)
                {
                    _logger.Debug("Add 'No Opinion' at the end.");
                    optionsSorted.Add(noOpinionOptionId);
                }
            }
            else
            {
                _logger.Debug("Options should not be sorted by ranking.");
                // Unsorted mode keeps the answers in the order returned by GetAllQuestionAnswers
                // and does not move "Keine Meinung".
                optionsSorted.AddRange(allAnswers.Select(answer => answer.OptionID));
            }

            return optionsSorted;
        }
    }
}
