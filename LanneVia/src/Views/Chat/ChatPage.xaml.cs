/*
 * Shows one question's comment thread as a vertical stack of template views filled from the app's
 * database manager. When the page appears, it fetches the question's comments, rebuilds the stack,
 * records the opened date with the comment count and scrolls to the end. It keeps a loading screen
 * up until a configured minimum time has passed, then reveals the chat controls. Saving a comment
 * posts it and then rebuilds the same stack through SetCommentsAsync. Every handler works on the
 * question passed to the constructor.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using LanneVia.Data;
using LanneVia.Helpers;
using NLog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Chat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatPage
    {
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        private readonly Questions _currentQuestion;
        /// <summary>
        /// Deadline for hiding the loading screen, set at the start of OnAppearing and checked once
        /// loading has finished.
        /// </summary>
        private DateTime _keepLoaderScreenUntil;

        public ChatPage(Questions q)
        {
            InitializeComponent();

            _logger.Debug($@"Initializing ChatPage -> Start. [{q.ID}]");

            _currentQuestion = q;

            // The full-screen background image stays visible as the loading backdrop until
            // OnAppearing hides it.
            BackgroundImageFullScreen.Source = q.ImageURL;
            QuestionTitle.FontSize = Globals.Text.QuestionTitleSinglePage;
            QuestionTitle.Text = q.Question;

            _logger.Debug($@"Initializing ChatPage -> End. [{q.ID}]");
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            _logger.Debug($@"OnAppearing ChatPage -> Start. [{_currentQuestion.ToString()}]");

            var loadingSeconds = ConfigValues.ChatLoadingScreenMinimumSeconds();
            // The deadline is taken before any loading starts, so the loading time counts toward
            // it; with a 3-second minimum and a 1-second load, the page waits about 2 more
            // seconds.
            _keepLoaderScreenUntil = DateTime.Now.AddSeconds(loadingSeconds);
            _logger.Debug($@"Load data until {_keepLoaderScreenUntil}");

            var currentQuestionId = _currentQuestion.ID;

            // The calls are awaited in order, so the retrieval finishes before SetCommentsAsync
            // reads the comments.
            await App.dbConnectionManager.RetrieveAllQuestionCommentsAsync(currentQuestionId, Guid.Empty);
            await SetCommentsAsync(currentQuestionId);

            // The count is read again from the store with the same Settings.MinDate filter, not
            // from the views; with no comments it is 0 even though the placeholder view is shown.
            await App.dbConnectionManager.SetCommentsOpenedDate(currentQuestionId, (await App.dbConnectionManager.GetAllQuestionCommentsAsync(currentQuestionId, Settings.MinDate)).Count);

            // Scrolling happens while the comment list is still hidden, so the thread is already
            // at its end when it is revealed.
            await ScrollToLastComment();

            if (DateTime.Now < _keepLoaderScreenUntil)
            {
                _logger.Debug("Need to wait before displaying chat.");

                do
                {
                    // Polls in 100 ms steps, so the reveal can come up to about 100 ms after the
                    // deadline.
                    await Task.Delay(100);
                } while (DateTime.Now < _keepLoaderScreenUntil);
            }

            BackgroundImageFullScreen.IsVisible = false;
            LoadingAnimation.IsVisible = false;
            HeaderSl.IsVisible = true;
            CommentsScrollView.IsVisible = true;
            CommentBoxGrid.IsVisible = true;

            _logger.Debug($@"OnAppearing ChatPage -> End. [{currentQuestionId.ToString()}]");
        }

        private async Task<bool> ScrollToLastComment()
        {
            try
            {
                // The guard prevents indexing Children[-1] on an empty stack; any exception is
                // logged and reported as false, which no caller checks.
                if (CommentsListView.Children.Count >= 1)
                {
                    await CommentsScrollView.ScrollToAsync(CommentsListView.Children[CommentsListView.Children.Count - 1], ScrollToPosition.End, false);
                }

                return true;
            }
            catch (Exception e)
            {
                _logger.Debug("Error in ScrollToLastComment: " + e.Message);

                return false;
            }
        }

        private async void OnHeaderBackImagePressed(object sender, EventArgs e)
        {
            _logger.Debug($"Close Chat Window. ({_currentQuestion.ID})");
            // The page is shown modally, so closing pops the modal stack rather than the
            // navigation stack.
            await Navigation.PopModalAsync();
        }

        private async Task SetCommentsAsync(Guid selectedQuestionId)
        {
            _logger.Debug($@"Set CommentsAsync -> Start. [{DateTime.Now:O}]");

            var commentsOfQuestion = await App.dbConnectionManager.GetAllQuestionCommentsAsync(selectedQuestionId, Settings.MinDate);

            _logger.Debug($"Found {commentsOfQuestion.Count} comments for question '{selectedQuestionId}'.");

            // Clearing first keeps repeated calls, from appearing and after saving, from
            // duplicating views.
            CommentsListView.Children.Clear();
            if (commentsOfQuestion.Count > 0)
            {
                commentsOfQuestion.ForEach(AddComment);
                _logger.Debug($"Added {CommentsListView.Children.Count} comments to StackLayout.");
            }
            else
            {
                // The placeholder comment is only built here and added to the view; it is not
                // posted to the store.
                var noComment = new QuestionComments
                {
                    Comment = "Schreibe den ersten Kommentar und werde zum Helden!",
                    QuestionID = selectedQuestionId,
                    ParentCommentID = null,
                    UserName = "LanneVia",
                    UserID = new Guid(),
                    UserImageUrl = "https://images.example/avatar.png",
                    CreationDate = DateTime.Now,
                    Likes = 1,
                    Excited = 1,
                    Angry = 0,
                    Bored = 0,
                    Laughing = 0,
                    Dislikes = 0,
                    CommentID = new Guid(),
                    MyReaction = "Like"
                };
                AddComment(noComment);
            }

            _logger.Debug(@"Set CommentsAsync -> End.");
        }

        // The cell's view goes into the stack and keeps the comment as its own binding context.
        private void AddComment(QuestionComments comment)
        {
            var view = new Templates.ChatSingleTemplate().View;
            view.BindingContext = comment;
            CommentsListView.Children.Add(view);
        }

        private async void OnSaveCommentClicked(object sender, EventArgs e)
        {
            // The page stays disabled and busy for the whole save and is re-enabled on both the
            // empty and non-empty paths.
            IsBusy = true;
            IsEnabled = false;

            _logger.Debug($@"Save Comments -> Start. [{DateTime.Now:O}]");

            var c = NewCommentText.Text;

            // Empty or null text skips the post, the loading dialog and the reload.
            if (string.IsNullOrEmpty(c))
            {
                _logger.Debug(@"Comment is empty. Nothing to save.");
            }
            else
            {
                UserDialogs.Instance.ShowLoading("Dein Kommentar wird gespeichert...");

                var currentQuestionId = _currentQuestion.ID;

                _logger.Debug($"Saving new comment: '{c}'.");
                // After posting, the list is rebuilt from the store, so the new comment appears
                // through the reload rather than being added directly.
                await App.dbConnectionManager.PostQuestionCommentAsync(null, currentQuestionId, null, c, string.Empty);

                _logger.Debug(@"Update UI data.");
                await SetCommentsAsync(currentQuestionId);

                // The input is cleared only after the reload has finished.
                NewCommentText.Text = string.Empty;

                _logger.Debug(@"Finished retrieving all questions from server.");
                // The loading dialog is hidden before the scroll, so the scroll is visible.
                UserDialogs.Instance.HideLoading();

                await ScrollToLastComment();

                _logger.Debug(@"Scrolled to last comment");
            }

            IsEnabled = true;
            IsBusy = false;

            _logger.Debug(@"Save Comment -> Finished");
        }

        private async void Handle_Focused(object sender, FocusEventArgs e)
        {
            // Focusing the input scrolls again to bring the newest comment into view.
            await ScrollToLastComment();
        }
    }
}
