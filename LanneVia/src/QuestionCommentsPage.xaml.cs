/*
 * Shows the comments or chat messages of one question, lets the user post new ones with @-tagged
 * followers, and handles joining and leaving chat groups. The constructor binds the question from
 * the local store and restores the draft text. OnAppearing then calls RefreshCommentsAsync, which
 * finds the question and pulls its comments, and SetCommentsAsync puts them into the list; after
 * that it loads the follower list used for tagging. The text-changed handler, TagUserToComment and
 * OnSaveCommentClicked share the tagging state: userFriends, taggedUsers, isTagging and
 * lastTagMarkIdx. For chat questions, each refresh schedules the next one five seconds later until
 * the page disappears.
 */
using NLog;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LanneVia.Controls;
using LanneVia.Data;
using LanneVia.Helpers;
using LanneVia.Views.Templates;

using Acr.UserDialogs;
using LanneVia.Views;

namespace LanneVia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionCommentsPage : ContentPage
    {
        // -------------------------------------------------------------------------
        // Class initialization
        // -------------------------------------------------------------------------
        private readonly NLog.ILogger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Can be Guid.Empty when the page is opened from a comment only; RefreshCommentsAsync then
        /// replaces it with that comment's QuestionID.
        /// </summary>
        private Guid currentQuestionID;
        /// <summary>
        /// Comment to scroll to on the first load; the default Guid.Empty means none.
        /// </summary>
        private Guid currentCommentId;
        /// <summary>
        /// Stays true until the first SetCommentsAsync finishes, so jumping to currentCommentId and
        /// the first scroll to the bottom happen only once.
        /// </summary>
        private bool isOnFirstAppearing = true;

        /// <summary>
        /// Users offered for tagging. It is null until SetupListOfFollowersAsync runs in
        /// OnAppearing, and users move between this list and taggedUsers as they are tagged and
        /// untagged.
        /// </summary>
        private ObservableCollection<User> userFriends;
        /// <summary>
        /// True from a typed '@' until a user is picked or the '@' is deleted; while true, every
        /// keystroke filters the proposal list.
        /// </summary>
        private bool isTagging = false;
        /// <summary>
        /// Users tagged in the comment being written; on posting they are joined into one
        /// ';'-separated ID string.
        /// </summary>
        private List<User> taggedUsers = new List<User>();
        /// <summary>
        /// Index of the last '@' in the comment text. The search term starts after it, and
        /// TagUserToComment cuts the text there.
        /// </summary>
        private int lastTagMarkIdx = 0;
        /// <summary>
        /// Tracks whether the last row is on screen, via the ItemAppearing and ItemDisappearing
        /// handlers, so a chat refresh keeps a reader who is at the bottom pinned there.
        /// </summary>
        private bool isBottom = false;

        /// <summary>
        /// When true, the next SetCommentsAsync replaces the skeleton template with the real
        /// comment or chat template.
        /// </summary>
        private bool hasSkeleton = false;
        /// <summary>
        /// Set by OnAppearing and OnDisappearing; the chat polling loop schedules another refresh
        /// only while this is true.
        /// </summary>
        public bool isOpen = false;

        // Add local controll for sending process not to annoy other people
        bool isSending = false;

        /// <summary>
        /// Set on the first back tap and not reset in this page, so PopModalAsync is requested at
        /// most once.
        /// </summary>
        private bool backButtonClicked = false;
        /// <summary>
        /// Blocks a second question tap while the question, options and answers are still loading.
        /// </summary>
        private bool questionClicked = false;

        /// <summary>
        /// Makes the join button and options icon visibility get decided only on the first refresh
        /// of a chat question; after that, the join and leave handlers control them.
        /// </summary>
        private bool isInitialized = false;

        // Only the most recently scheduled chat refresh keeps polling.
        private int pollGeneration = 0;
        // -------------------------------------------------------------------------
        // Construct the page
        // -------------------------------------------------------------------------
        public QuestionCommentsPage(Guid selectedQuestionID, Guid commentId = default)
        {
            // commentId defaults to Guid.Empty. The question read below can be null if it is not
            // stored locally; RefreshCommentsAsync handles that case.
            Logger.Debug("Initializing QuestionCommentsPage -> Start. [" + selectedQuestionID.ToString() + "]");
            // Initial Componet is needed first because you cant acess
            // any x-namded compontents otherwise
            InitializeComponent();
            this.currentQuestionID = selectedQuestionID;
            this.currentCommentId = commentId;

            // Bind question title and resize matching to dynamic creen sizes
            Questions question = App.dbConnectionManager.GetQuestion(this.currentQuestionID);
            // A null question is bound as is; RefreshCommentsAsync sees the null BindingContext
            // and resolves the question from the server.
            this.BindingContext = question;
            QuestionTitle.FontSize = Globals.Text.QuestionTitleSinglePage;

            // Cleared here and set again only after a successful post in OnSaveCommentClicked.
            Settings.PostedCommentID = Guid.Empty;
            // The draft text is restored only if it belongs to this question. For example, a draft
            // left on question A comes back when A is reopened, but is discarded when B is opened,
            // because DraftCommentID is then set to B.
            if (Settings.DraftCommentID == currentQuestionID)
            {
                NewCommentText.Text = Settings.DraftCommentText;
            }
            else
            {
                Settings.DraftCommentText = string.Empty;
            }
            Settings.DraftCommentID = currentQuestionID;

            // The list shows its refresh indicator until SetCommentsAsync clears IsRefreshing.
            commentsListView.IsPullToRefreshEnabled = true;
            commentsListView.IsRefreshing = true;

            Logger.Debug("Initializing QuestionCommentsPage -> End. [" + selectedQuestionID.ToString() + "]");
        }

        /// <summary>
        /// Fills the list with 15 empty QuestionComments rendered by the skeleton template as
        /// placeholders; hasSkeleton makes the next SetCommentsAsync switch back to the real
        /// template.
        /// </summary>
        private void SetSkeletons()
        {
            commentsListView.ItemTemplate = new DataTemplate(typeof(CommentSkeletonTemplate));

            List<QuestionComments> skeletons = new List<QuestionComments>();

            for(int i = 0; i < 15; i++)
            {
                skeletons.Add(new QuestionComments());
            }

            commentsListView.ItemsSource = skeletons;
            commentsListView.IsPullToRefreshEnabled = true;
            commentsListView.IsRefreshing = true;

            hasSkeleton = true;
        }

        // -------------------------------------------------------------------------
        // Load the page and all its elements when it is visible
        // -------------------------------------------------------------------------
        protected override async void OnAppearing()
        {
            // Comments are refreshed before the follower list is loaded. The message subscription
            // is added only after both awaits and is removed again in OnDisappearing.
            base.OnAppearing();
            isOpen = true;

            await RefreshCommentsAsync();
            await SetupListOfFollowersAsync();

            // "local" only re-reads comments through SetCommentsAsync, "global" runs the full
            // RefreshCommentsAsync, which can also schedule chat polling; any other argument is
            // ignored.
            MessagingCenter.Subscribe<object, string>(this, "refresh_comments", async (sender, arg) =>
            {
                if(arg == "local")
                {
                    await SetCommentsAsync(currentQuestionID);
                }
                else if (arg == "global")
                {
                    await RefreshCommentsAsync();
                }
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Keeps the typed text as the draft; the constructor already set DraftCommentID to
            // this question.
            Settings.DraftCommentText = NewCommentText.Text;

            NavigationPage page = Xamarin.Forms.Application.Current.MainPage as NavigationPage;

            // Runs only when the main page is a NavigationPage with just one page on its stack and
            // that page is a RootPage; otherwise nothing is refreshed.
            if (page != null && page.Navigation.NavigationStack.Count == 1)
            {
                // Back on the root page, so let it refresh when it appears.
                RootPage root = page.Navigation.NavigationStack[0] as RootPage;

                if (root != null)
                {
                    root.RefreshOnAppearing();
                }
            }

            // The polling loop checks this flag before it schedules the next refresh, so one
            // refresh that is already scheduled can still run.
            isOpen = false;
            MessagingCenter.Unsubscribe<object, string>(this, "refresh_comments");
        }

        /// <summary>
        /// Uses the bound question if there is one. Otherwise it finds the question ID through
        /// currentCommentId when needed, then looks the question up locally, then on the server. If
        /// it is still missing, an alert is shown and the modal page is closed; if found, it is
        /// rebound and its comments are loaded. The chat setup and polling steps at the end run
        /// whichever path was taken.
        /// </summary>
        public async Task RefreshCommentsAsync()
        {
            Logger.Debug("OnAppearing QuestionCommentsPage -> Start. [" + this.currentQuestionID.ToString() + "]");

            // Get question and check if its set
            Questions question = (Questions)BindingContext;

            if (question == null)
            {
                Logger.Debug(string.Format("Seems that question '{0}' has been removed in the meantime or is outdated.", this.currentQuestionID));

                // Request comment to get question id
                if (this.currentQuestionID == Guid.Empty && this.currentCommentId != Guid.Empty)
                {
                    Logger.Debug(string.Format("Retrieve comments by comment id '{0}'.", this.currentCommentId));

                    await App.dbConnectionManager.RetrieveAllQuestionCommentsAsync(Guid.Empty, this.currentCommentId);

                    QuestionComments comment = App.dbConnectionManager.GetQuestionComment(this.currentCommentId);

                    // If the comment is still unknown, currentQuestionID stays Guid.Empty and the
                    // lookups below run with it.
                    if (comment != null)
                    {
                        this.currentQuestionID = comment.QuestionID;
                    }
                }

                question = await App.dbConnectionManager.GetQuestionAsync(this.currentQuestionID);

                if (question == null)
                {
                    Logger.Debug(string.Format("Question local not found. Retrieve question by question id '{0}'.", this.currentQuestionID));
                    // question may not be stored in local database.
                    question = await App.dbConnectionManager.RetrieveQuestionAsync(this.currentQuestionID);
                }

                // After the alert and the pop, the method goes on, but question is null, so the
                // chat steps below are skipped.
                if (question == null)
                {
                    // No question found.
                    General.TrackEvent("Could not find question for shown comment.");
                    Logger.Debug("Even after data reload from server, question '" + this.currentQuestionID.ToString() + "' is still not found.");
                    await UserDialogs.Instance.AlertAsync("Dieser Kommentar gehörte zu einer Frage die nicht mehr existiert.", "Frage nicht gefunden", "OK");
                    await this.Navigation.PopModalAsync();
                }
                else
                {
                    Logger.Debug("Question '" + question.Question + "' (" + question.ID.ToString() + ") found after data retrieval from server.");

                    // Rebinding matters because SetCommentsAsync, the text-changed handler and the
                    // question tap handlers all read the question from BindingContext.
                    this.BindingContext = question;

                    // Reload comments.
                    await App.dbConnectionManager.RetrieveAllQuestionCommentsAsync(currentQuestionID);
                    await SetCommentsAsync(currentQuestionID);
                }
            }
            else
            {
                // Get comments from Database
                await App.dbConnectionManager.RetrieveAllQuestionCommentsAsync(currentQuestionID);
                await SetCommentsAsync(currentQuestionID);
            }


            // Applies to types containing "Chat" except "Support-Chat", and only once per page.
            // SortResultsByVotes picks the controls: true shows the options icon and hides the
            // join area, false does the reverse.
            if (question != null && question.QuestionType.Contains("Chat") && question.QuestionType != "Support-Chat" && !isInitialized)
            {
                if (question.SortResultsByVotes)
                {
                    this.joinHolder.IsVisible = false;
                    this.optionsIcon.IsVisible = true;
                }
                else
                {
                    this.joinHolder.IsVisible = true;
                    this.optionsIcon.IsVisible = false;
                }

                isInitialized = true;
            }

            // Refresh chat automatically
            if (question != null && question.QuestionType.Contains("Chat") && this.isOpen)
            {
                // While the question is a chat and the page is open, this schedules another
                // refresh about every 5 seconds; each refresh schedules the next, so the loop
                // stops once isOpen is false when a refresh finishes, or when a newer schedule
                // supersedes it. The discarded task is never awaited, and an exception thrown on
                // the main thread there is not observed here.
                int generation = ++this.pollGeneration;
                // For example, two refreshes started a second apart give generations 1 and 2; when
                // the first timer fires, pollGeneration is 2, so it does nothing and only one
                // polling chain keeps going.
                var _ = Task.Run(async () => {
                    await Task.Delay(5000);
                    // The delay runs off the UI thread, but the refresh is sent back to the main
                    // thread because it changes list and control properties.
                    await Device.InvokeOnMainThreadAsync(async () =>
                    {
                        if (generation == this.pollGeneration)
                        {
                            await RefreshCommentsAsync();
                        }
                    });

                });
            }

            Logger.Debug("OnAppearing QuestionCommentsPage -> End. [" + this.currentQuestionID.ToString() + "]");
        }

        // Scroll down to the last comment in the Stack
        private async Task<bool> ScrollToLastComment()
        {
            // Returns true if the list was empty or was scrolled. It returns false after logging
            // any exception, for example when ItemsSource is null or holds items that are not
            // QuestionComments. There is no await inside, so it finishes synchronously.
            try
            {
                if (commentsListView.ItemsSource.Cast<QuestionComments>().ToList().Count >= 1)
                {
                    // Scrolls without animation so the last item lines up with the bottom edge.
                    commentsListView.ScrollTo(commentsListView.ItemsSource.Cast<QuestionComments>().ToList().Last(), ScrollToPosition.End, false);
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.Debug("Error in ScrollToLastComment: " + e.Message);
                return false;
            }
        }

        // back Navigation
        private async void OnBackTapped(object sender, EventArgs e)
        {
            // Only the first tap navigates; later taps are ignored because the flag is never
            // cleared.
            if (!this.backButtonClicked)
            {
                this.backButtonClicked = true;

                // Close active page
                Logger.Debug("Close Comments Window. (" + this.currentQuestionID.ToString() + ")");
                await this.Navigation.PopModalAsync();
            }
        }

        /// <summary>
        /// For chat and quiz questions, tapping the title just goes back. For other questions it
        /// goes back if the page below in the modal stack already shows the question; otherwise it
        /// loads the question and opens it in a popup.
        /// </summary>
        private async void OnQuestionBackTapped(object sender, EventArgs e)
        {

            Logger.Debug("Questiontext tapped");
            if ((((Questions)BindingContext).QuestionType.Contains("Chat")) || ((Questions)BindingContext).QuestionType == "Quiz")
            {
                OnBackTapped(sender, e);
            }
            else
            {
                // True when this is the only modal page, or when the page below it is neither
                // QuestionSinglePopupPage nor QuestionCarouselPage. For example, with a carousel
                // page under this one, the count is 2 and the condition is false, so the code
                // falls through to going back.
                if (this.Navigation.ModalStack.Count > 1 &&
                    !(this.Navigation.ModalStack.ElementAt(this.Navigation.ModalStack.Count() - 2) is QuestionSinglePopupPage ||
                      this.Navigation.ModalStack.ElementAt(this.Navigation.ModalStack.Count() - 2) is QuestionCarouselPage) ||
                     this.Navigation.ModalStack.Count <= 1)
                {
                    // questionClicked blocks a second tap while the question, options and answers
                    // are still loading; it is reset after the attempt whether or not the popup
                    // opened.
                    if (!this.questionClicked)
                    {
                        this.questionClicked = true;
                        Questions question = await App.dbConnectionManager.RetrieveQuestionAsync(this.currentQuestionID);
                        if (question != null)
                        {
                            Logger.Debug("Question '" + question.Question + "' retrieved from server.");
                            List<QuestionOptions> allOptions = await App.dbConnectionManager.RetrieveQuestionOptionsAsync(question.ID);
                            Logger.Debug(string.Format("Options found for question: {0}.", allOptions?.Count));
                            List<QuestionAnswers> allAnswers = await App.dbConnectionManager.RetrieveQuestionAnswersAsync(question.ID);
                            Logger.Debug(string.Format("Answers found for question: {0}.", allAnswers?.Count));

                            // The popup opens only with at least one option and a non-null answer
                            // list; otherwise nothing is shown and the flag is simply reset.
                            if (allOptions != null && allOptions?.Count != 0 && allAnswers != null)
                            {
                                QuestionSinglePopupPage modalPage = new QuestionSinglePopupPage(question, allOptions, allAnswers);
                                await this.Navigation.PushModalAsync(modalPage);
                            }
                        }
                        this.questionClicked = false;
                        // Returning here keeps a load attempt from also going back.
                        return;
                    }

                }

                // Reached when the question page is already below this one, or when a load is
                // still running and questionClicked is set, in which case the second tap goes
                // back.
                OnBackTapped(sender, e);
            }

        }

        // -------------------------------------------------------------------------
        // Set Comments
        // -------------------------------------------------------------------------
        private async Task SetCommentsAsync(Guid selectedQuestionID)
        {
            // Reads the stored comments newer than Settings.MinDate, records how many were seen,
            // and picks the template. Chat messages are shown in the order returned, while other
            // comments are arranged by CommentListCreator. It then scrolls and marks the question
            // as viewed. With no comments, a single welcome placeholder row is shown instead.
            var timer = System.Diagnostics.Stopwatch.StartNew();
            Logger.Debug("Set CommentsAsync -> Start. [" + DateTime.Now.ToString("O") + "]");

            // Get question and check if its set
            Questions question = (Questions)BindingContext; // can be used for checking if its a chat later

            List<QuestionComments> AllComments = await App.dbConnectionManager.GetAllQuestionCommentsAsync(selectedQuestionID, Settings.MinDate);
            Logger.Debug(string.Format("Found {0} comments for question '{1}' in {2} Milliseconds.", AllComments.Count, selectedQuestionID, timer.ElapsedMilliseconds));

            // Stores the comment count with the opened date for this question.
            await App.dbConnectionManager.SetCommentsOpenedDate(this.currentQuestionID, AllComments.Count);

            // Assign Templates
            if (commentsListView.ItemTemplate == null || hasSkeleton)
            {
                // The old source is cleared before the template changes; the new source is set
                // further down.
                commentsListView.ItemsSource = null;

                if (!question.QuestionType.Contains("Chat"))
                {
                    commentsListView.ItemTemplate = new DataTemplate(typeof(CommentSingleTemplate));
                }
                else
                {
                    commentsListView.ItemTemplate = new DataTemplate(typeof(ChatSingleTemplate));
                }
                hasSkeleton = false;
            }

            // Check if there is any comment to display... if not - show default message.
            if (AllComments.Count > 0)
            {
                if (question.QuestionType.Contains("Chat"))
                {
                    commentsListView.ItemsSource = AllComments;
                }
                else
                {
                    //sort according to comment-hierarchy
                    List<QuestionComments> AllSortedComments = CommentListCreator.SetupComments(AllComments);

                    commentsListView.ItemsSource = AllSortedComments;
                }

                // Pull-to-refresh is turned off once comments exist; in the empty branch only
                // IsRefreshing is cleared, so pulling stays possible.
                commentsListView.IsPullToRefreshEnabled = false;
                commentsListView.IsRefreshing = false;

                // Add a wait till the comments are really refreshed so the commentsListView.ItemsSource.Last() has a value
                await Task.Delay(100);

                bool commentFound = false;
                // get commentID if set - scroll to specific comment
                if (this.currentCommentId != Guid.Empty && this.isOnFirstAppearing)
                {
                    // Both branches above assign a List, so this cast works; the search runs only
                    // on the first load and only when a target comment was given.
                    foreach (QuestionComments comment in commentsListView.ItemsSource as List<QuestionComments>)
                    {
                        if (comment.CommentID == this.currentCommentId)
                        {
                            // The target comment is aligned to the top of the list rather than the
                            // bottom.
                            commentsListView.ScrollTo(comment, ScrollToPosition.Start, false);
                            Logger.Debug(string.Format("Scrolled to Comment '{0}'.", comment.CommentID));
                            commentFound = true;
                            break;
                        }
                    }
                }

                // Because && binds tighter than ||, this means (at the bottom and a chat) or the
                // first load. A non-chat refresh while scrolled to the bottom therefore does not
                // scroll.
                if (!commentFound)
                {
                    // if User scrolled down panel stays down while comments got refreshed
                    if (this.isBottom && question.QuestionType.Contains("Chat") || this.isOnFirstAppearing)
                    {
                        await ScrollToLastComment();
                    }
                }

                Logger.Debug("Added " + (commentsListView.ItemsSource as List<QuestionComments>).Count().ToString() + " comments to StackLayout.");

            }
            else
            {
                commentsListView.IsRefreshing = false;

                // Set MatchList to display empty cell
                QuestionComments currentComment = new QuestionComments()
                {
                    Comment = "Schreibe den ersten Kommentar und werde zum Helden!",
                    QuestionID = selectedQuestionID,
                    ParentCommentID = null,
                    UserName = "LanneVia",
                    UserID = Guid.Empty,
                    UserImageUrl = "https://cdn.example/images/logo.png",
                    CreationDate = DateTime.Now,
                    Likes = 1,
                    Excited = 1,
                    Angry = 0,
                    Bored = 0,
                    Laughing = 0,
                    Dislikes = 0,
                    CommentID = Guid.Empty,               // must not be null...
                    MyReaction = "Like",
                };

                // The placeholder has Guid.Empty IDs and fixed reaction counts and is never
                // stored; it exists only as the single list row.
                List<QuestionComments> newCommentsList = new List<QuestionComments>();
                newCommentsList.Add(currentComment);

                commentsListView.ItemsSource = newCommentsList;
            }

            // Set Question as vieved
            await App.dbConnectionManager.SetQuestionDate(this.currentQuestionID, null, DateTime.UtcNow);

            timer.Stop();
            // From here on, refreshes no longer jump to currentCommentId.
            this.isOnFirstAppearing = false;
            Logger.Debug("Set CommentsAsync -> End. [" + timer.ElapsedMilliseconds.ToString() + " Milliseconds]");

        }

        /// <summary>
        /// Loads the question, its options and its answers fresh. A missing question and missing
        /// options or answers each show their own alert; otherwise the question opens as a modal
        /// popup.
        /// </summary>
        private async void Question_TappedAsync(object sender, EventArgs e)
        {
            // Open the question Popup
            Questions question = await App.dbConnectionManager.RetrieveQuestionAsync(this.currentQuestionID);
            if (question == null)
            {
                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync("Die Frage konnte leider nicht geladen werden. Bitte prüfe deine Verbindung und probiere es später erneut.",
                                                       "Nicht gefunden", null);
                return;
            }
            else
            {
                Logger.Debug("Question '" + question.Question + "' retrieved from server.");

                List<QuestionOptions> allOptions = await App.dbConnectionManager.RetrieveQuestionOptionsAsync(question.ID);
                Logger.Debug(string.Format("Options found for question: {0}.", allOptions?.Count));
                List<QuestionAnswers> allAnswers = await App.dbConnectionManager.RetrieveQuestionAnswersAsync(question.ID);
                Logger.Debug(string.Format("Answers found for question: {0}.", allAnswers?.Count));

                UserDialogs.Instance.HideLoading();

                // An empty option list counts as missing data, the same as a null one.
                if (allOptions == null || allOptions?.Count == 0 || allAnswers == null)
                {
                    await UserDialogs.Instance.AlertAsync("Die Daten zu dieser Frage konnten leider nicht geladen werden. Bitte prüfe deine Verbindung und probiere es später erneut.",
                                                          "Daten nicht vorhanden", null);
                    return;
                }

                QuestionSinglePopupPage modalPage = new QuestionSinglePopupPage(question, allOptions, allAnswers);
                await this.Navigation.PushModalAsync(modalPage);
            }
        }

        // -------------------------------------------------------------------------
        // Save Comments
        // -------------------------------------------------------------------------
        public async void OnSaveCommentClicked(object sender, EventArgs e)
        {
            // An empty text, or a post that is still being sent, is only logged. Otherwise the
            // text is posted with the tagged user IDs, the list is reloaded and scrolled to the
            // end, and all questions are retrieved again. isSending rejects a second post while
            // the first one is still running.
            this.IsBusy = true;
            Logger.Debug("Save Comments -> Start. [" + DateTime.Now.ToString("O") + "]");

            string commentText = NewCommentText.Text;

            // validate input
            if (string.IsNullOrEmpty(commentText) || this.isSending)
            {
                Logger.Debug("Comment is empty or send comment started yet. Nothing to save. ");
            }
            else
            {
                this.isSending = true;
                // Save Comment

                Logger.Debug("Saving new comment: '" + commentText + "'.");

                // The entry is cleared before the network call and refilled below if posting
                // returns null.
                NewCommentText.Text = string.Empty;
                // Collect UserIDs as a string separated by ";"
                string sTaggedUserIDs = string.Empty;
                // Builds the ID string with ';' between entries; for example, two tagged users
                // give "id1;id2", and none gives an empty string.
                foreach (User taggedUser in this.taggedUsers)
                {
                    if (string.IsNullOrEmpty(sTaggedUserIDs))
                    {
                        sTaggedUserIDs = taggedUser.UserID.ToString();
                    }
                    else
                    {
                        sTaggedUserIDs = sTaggedUserIDs + ";" + taggedUser.UserID.ToString();
                    }
                }

                if (!string.IsNullOrEmpty(sTaggedUserIDs))
                {
                    Logger.Debug("Tagged User IDs: '" + sTaggedUserIDs + "'.");
                }
                else
                {
                    Logger.Debug("No user is tagged in current comment.");
                }

                List<QuestionComments> AllQuestionComments = await App.dbConnectionManager.PostQuestionCommentAsync(questionID: currentQuestionID,
                                                                                                                    comment: commentText,
                                                                                                                    taggedUserIDs: sTaggedUserIDs);

                if (AllQuestionComments == null)
                {
                    NewCommentText.Text = commentText;
                }
                else
                {
                    // Set posted comment ID (get latest comment by user and take last)
                    List<QuestionComments> newComments = AllQuestionComments.Where(c => c.UserID == Settings.UserGUID).OrderBy(c => c.CreationDate).ToList();
                    // The user's own comments are ordered by CreationDate, so the last one is
                    // taken as the comment just posted; if none match, PostedCommentID stays
                    // empty.
                    if (newComments.Count > 0)
                    {
                        Settings.PostedCommentID = newComments.LastOrDefault().CommentID;
                    }

                    // After a successful post, tagged users go back into the proposal list for the
                    // next comment. When posting fails they stay tagged, matching the restored
                    // text.
                    foreach (User taggedUser in this.taggedUsers)
                    {
                        this.userFriends.Add(taggedUser);
                    }
                    this.taggedUsers.Clear();
                }

                Logger.Debug("Update UI data.");
                await SetCommentsAsync(currentQuestionID);

                // Jump to newest comment
                await ScrollToLastComment();
                Logger.Debug("Scrolled to last comment");

                Logger.Debug("Reload all Questions so latest comment is display correct on result page.");
                // Retrieving all questions again lets other pages show this comment as the latest.
                await App.dbConnectionManager.RetrieveAllQuestionsAsync();
                Logger.Debug("Finished retrieving all questions from server.");
                this.isSending = false;
            }

            this.IsBusy = false;
            Logger.Debug("Save Comment -> Finished");
        }

        /// <summary>
        /// When the entry gets focus, the comment list jumps to its end.
        /// </summary>
        private async void Handle_Focused(object sender, FocusEventArgs e)
        {
            await ScrollToLastComment();
        }

        /// <summary>
        /// The appended '@' raises the text-changed handler, which opens the full friend list and
        /// records lastTagMarkIdx.
        /// </summary>
        public void OnTagFriendTapped(object sender, EventArgs e)
        {
            // Add '@' to comment text
            NewCommentText.Text += "@";
            // Focus entry view
            NewCommentText.Focus();
            TagFriendButton.IsEnabled = false;
        }

        /// <summary>
        /// Opens the tag list after an '@', filters it by the text after that '@' while tagging,
        /// ends tagging when the '@' is deleted, and untags users whose name was partly erased. For
        /// chat questions it also cuts the text to 280 characters. Any exception is logged and the
        /// list is hidden.
        /// </summary>
        public async void NewCommentText_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            Logger.Debug("Set Comments -> New: '" + e.NewTextValue + "'");

            try
            {
                // Do not perform text search operation if there is no data left.
                if (string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    // Empty or whitespace text resets all tagging UI state.
                    TagFriendResultsListView.IsVisible = false;
                    isTagging = false;
                    TagFriendButton.IsEnabled = true;
                    return;
                }

                // newText cannot be empty past the check above, so the character read below always
                // exists.
                string newText = string.IsNullOrEmpty(e.NewTextValue) ? string.Empty : e.NewTextValue;
                string oldText = string.IsNullOrEmpty(e.OldTextValue) ? string.Empty : e.OldTextValue;

                // get last char of new Text
                string lastChar = newText.Substring(newText.Length - 1, 1);
                Logger.Debug("Last Character: '" + lastChar + "'");

                if (lastChar == "@" || this.isTagging)
                {
                    // Shown first, so the branches below can hide it again.
                    TagFriendResultsListView.IsVisible = true;

                    // Sorting names in descending lowercase order and scrolling to the last one
                    // puts the alphabetically first name at the bottom, right above the entry; for
                    // example "Ben", "Anna" ends with Anna in view.
                    if (lastChar == "@")
                    {
                        Logger.Debug(string.Format("Show all {0} friends of current user.", this.userFriends.Count));
                        isTagging = true;
                        TagFriendButton.IsEnabled = false;

                        var sortedFriends = userFriends.OrderByDescending(n => n.Name.ToLower());
                        TagFriendResultsListView.ItemsSource = sortedFriends;
                        // Add a wait till the rows are really refreshed so the TagFriendResultsListView.ItemsSource.Last() has a value
                        await Task.Delay(100);

                        if (sortedFriends.Count() > 0)
                        {
                            TagFriendResultsListView.ScrollTo(sortedFriends.Last(), ScrollToPosition.End, false);
                        }

                        // The search text for the following keystrokes starts right after this
                        // position.
                        this.lastTagMarkIdx = newText.LastIndexOf('@');

                    }
                    else if (this.lastTagMarkIdx > newText.Length - 1) //text was deleted with backspaces
                    {
                        // For example, with "hi @" the mark is at 3; one backspace gives "hi "
                        // with length 3, and 3 > 2 ends tagging.
                        Logger.Debug("@ is removed so stop tagging.");
                        isTagging = false;
                        // Set to -1 if no '@' remains.
                        this.lastTagMarkIdx = newText.LastIndexOf('@');
                        TagFriendResultsListView.IsVisible = false;
                        TagFriendButton.IsEnabled = true;
                    }
                    else
                    {

                        // For example, with "hi @an" and the mark at 3, the search text is "an",
                        // which matches "Anna" without regard to case.
                        Logger.Debug(String.Format("Search text '{0}' beginning at position {1}.", newText, this.lastTagMarkIdx));
                        // Apply searchbar filtering
                        string searchText = newText.Substring(this.lastTagMarkIdx + 1);
                        Logger.Debug("searchText: '" + searchText + "'.");
                        var sortedFriends = userFriends.Where(u => u.Name.ToLower().Contains(searchText.ToLower())).OrderByDescending(n => n.Name.ToLower());

                        var dataCount = sortedFriends.Count();

                        Logger.Debug(string.Format("Found {0} friends with searchtext '{1}'.", dataCount, searchText));

                        // No match hides the list, but isTagging stays true, so typing on can show
                        // matches again.
                        if (dataCount == 0)
                        {
                            TagFriendResultsListView.IsVisible = false;
                        }
                        else
                        {
                            TagFriendResultsListView.ItemsSource = sortedFriends;

                            // Add a wait till the rows are really refreshed so the TagFriendResultsListView.ItemsSource.Last() has a value
                            await Task.Delay(100);

                            if (sortedFriends.Count() > 0)
                            {
                                TagFriendResultsListView.ScrollTo(sortedFriends.Last(), ScrollToPosition.End, false);
                            }
                        }
                    }
                }
                else if (oldText.Length > newText.Length) //text was deleted with backspaces
                {
                    // Outside tagging, a deletion checks each tagged user; a user whose full name
                    // no longer appears is untagged. For example, shortening "@Anna hi" to "@Ann
                    // hi" sets the text to the old text with "@Anna" removed, " hi", and returns
                    // Anna to the proposals. Setting Text runs this handler again.
                    Logger.Debug("Scan for removed tag");
                    foreach (User user in taggedUsers.ToList())
                    {
                        if (!newText.Contains(user.Name))
                        {
                            taggedUsers.Remove(user);
                            string removedText = "@" + user.Name;
                            NewCommentText.Text = oldText.Replace(removedText, ""); ;
                            Logger.Debug("Removed friend '" + user.Name + "' from Tagged Users List.");
                            userFriends.Add(user);
                            Logger.Debug("Added user '" + user.Name + "' back to Tagging Proposal List.");
                        }
                    }
                }

                // Limits input to 280 characters when coment is a chat message.
                if (((Questions)BindingContext).QuestionType.Contains("Chat"))
                {
                    // Text of 280 or more characters is cut to 280; the assignment raises this
                    // handler again, and then nothing more changes.
                    if (this.NewCommentText.Text.Count() >= 280)
                    {
                        this.NewCommentText.Text = this.NewCommentText.Text.Substring(0, 280);
                    }
                }

            }
            catch (Exception d)
            {
                Logger.Debug(String.Format("Error with filtering: {0}", d));
                TagFriendResultsListView.IsVisible = false;
            }
        }

        /// <summary>
        /// Builds a new proposal list on every appearance from followers and followed users,
        /// leaving out users with a null or empty name, since the name filter and sorting call
        /// ToLower on it.
        /// </summary>
        private async Task SetupListOfFollowersAsync()
        {
            List<User> allUsers = await App.dbConnectionManager.GetAllMyFollowersAndFollowingAsync();
            this.userFriends = new ObservableCollection<User>();

            foreach (User user in allUsers)
            {
                if (!string.IsNullOrEmpty(user.Name))
                {
                    this.userFriends.Add(user);
                }
            }
            TagFriendResultsListView.ItemsSource = this.userFriends;

            // Add a wait till the rows are really refreshed so the TagFriendResultsListView.ItemsSource.Last() has a value
            await Task.Delay(100);

            // Scrolls so the last entry sits at the bottom edge, as in the '@' branch of the
            // text-changed handler.
            if (this.userFriends.Count() > 0)
            {
                TagFriendResultsListView.ScrollTo(this.userFriends.Last(), ScrollToPosition.End, false);
            }
            Logger.Debug(String.Format("Tagging list has {0} users.", this.userFriends.Count));
        }

        public void TagFriendResultsListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            User selectedUser = e.Item as User;
            TagUserToComment(selectedUser);
        }

        public void TagUserToComment(User user)
        {
            string lastText = NewCommentText.Text;
            // Throws if lastTagMarkIdx + 1 is longer than the current text; the handler that calls
            // this does not catch it.
            lastText = lastText.Substring(0, this.lastTagMarkIdx + 1);

            NewCommentText.Text = lastText + user.Name + " ";
            // A user who is already tagged is not added twice, but the text still gets the name
            // again.
            if (!taggedUsers.Contains(user))
            {
                taggedUsers.Add(user);
                Logger.Debug("Added User '" + user.Name + "' to tagged user list.");
            }
            if (userFriends.Contains(user))
            {
                userFriends.Remove(user);
                Logger.Debug("Removed user '" + user.Name + "' from list of friends proposals.");
            }
            else
            {
                Logger.Debug("Did not find user '" + user.Name + "' in Tagging Proposal list...?");
            }
            Logger.Debug(String.Format("Tagged Users: {0}. Proposal List: {1} friends.", this.taggedUsers.Count, this.userFriends.Count));
            TagFriendResultsListView.IsVisible = false;
            isTagging = false;
            TagFriendButton.IsEnabled = true;
            // Focus goes back to the entry so typing continues after the inserted name.
            NewCommentText.Focus();
        }

        // -------------------------------------------------------------------------
        // Handle User click
        // -------------------------------------------------------------------------
        private async void commentsListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var selectedComment = e.Item as QuestionComments;

            // Rows whose EditedText mentions the community guidelines open them in a web page; the
            // placeholder row has no EditedText, so it is skipped.
            if (selectedComment.EditedText != null && selectedComment.EditedText.Contains("Community-Richtlinien"))
            {
                General.TrackEvent("User opens rules from comments page");
                await this.Navigation.PushModalAsync(new WebSiteModalPage("Community-Richtlinien", new Uri("https://community.example/community-richtlinien/")));
            }

            var l = sender as ListView;

            if (l != null)
            {
                // Selection is cleared so the same row can be tapped again and no highlight
                // remains.
                l.SelectedItem = null;
            }
        }

        private void commentsListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // isBottom becomes true when the last row, by the current item count, scrolls into
            // view.
            if (e.ItemIndex == (sender as ListView).ItemsSource.Cast<QuestionComments>().ToList().Count() - 1)
            {
                this.isBottom = true;
            }
        }

        private void commentsListView_ItemDisappearing(object sender, ItemVisibilityEventArgs e)
        {
            // isBottom becomes false when that last row leaves the view.
            if (e.ItemIndex == (sender as ListView).ItemsSource.Cast<QuestionComments>().ToList().Count() - 1)
            {
                this.isBottom = false;
            }
        }

        /// <summary>
        /// Membership is changed through ChangeGroupStatus, and only on success is the stored
        /// question updated. The button then shows a confirmation for three seconds before the join
        /// area fades out and is hidden.
        /// </summary>
        private async void JoinChat_Clicked(object sender, EventArgs e)
        {
            Logger.Debug(string.Format("Join chat: {0} tapped.", currentQuestionID));
            if (await App.dbConnectionManager.ChangeGroupStatus(this.currentQuestionID, true))
            {
                await App.dbConnectionManager.UpdateQuestionAsync(this.currentQuestionID, isUserMember: true);
                this.optionsIcon.IsVisible = true;
                var button = (sender as Button);
                button.Text = "Du bist jetzt Mitglied dieser Gruppe";
                button.BackgroundColor = Color.Transparent;
                button.TextColor = new Color(1, 1, 1);
                this.optionsIcon.IsVisible = true;

                await Task.Delay(3000);
                // The join area is left at opacity 0; Options_Tapped fades it back to 1 when the
                // user leaves the group.
                await this.joinHolder.FadeTo(0, 500);

                this.joinHolder.IsVisible = false;
            }
        }

        private async void Options_Tapped(object sender, EventArgs e)
        {
            Logger.Debug("Options tapped.");

            // Only the "Gruppe verlassen" choice acts; cancelling or dismissing the sheet does
            // nothing.
            if (await DisplayActionSheet("Optionen", "Abbrechen", "Gruppe verlassen") == "Gruppe verlassen")
            {
                Logger.Debug(string.Format("Leave chat: {0} tapped.", currentQuestionID));
                // On success, the join area is faded back in and its button gets its text and the
                // resource colors again, so the user can rejoin.
                if (await App.dbConnectionManager.ChangeGroupStatus(this.currentQuestionID, false))
                {
                    await App.dbConnectionManager.UpdateQuestionAsync(this.currentQuestionID, isUserMember: false);

                    await this.joinHolder.FadeTo(1, 500);
                    this.joinButton.Text = "Gruppe beitreten";
                    this.joinButton.BackgroundColor = (Color)Application.Current.Resources["ButtonNotSelectedTextColor"];
                    this.joinButton.TextColor = (Color)Application.Current.Resources["ButtonSelectedTextColor"];
                    this.joinHolder.IsVisible = true;
                    this.optionsIcon.IsVisible = false;
                }
            }
        }
    }
}
