using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReplyPage : ContentPage
    {
        private Guid parentCommentID;

        private readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();

        private ObservableCollection<Data.User> userFriends;

        private List<Data.User> taggedUsers = new List<Data.User>();

        private bool isTagging;

        private int lastTagMarkIdx;

        private bool isSending;

        /// <summary>
        /// Display page to respond to comment by displaying the comment to reply to and a text field to respond.
        /// </summary>
        /// <param name="commentID">Comment identifier.</param>
        public ReplyPage(Guid commentID)
        {
            this.InitializeComponent();

            Logger.Debug("Show reply page for comment " + commentID.ToString());
            this.parentCommentID = commentID;

            var qc = App.dbConnectionManager.GetQuestionComment(commentID);
            if (qc == null)
            {
                Logger.Debug("Could not find comment " + commentID.ToString() + " in datatable.");
                // If the comment is unknown, the page stays empty and nothing is pre-filled.
                return;
            }

            // Display data of comment
            Device.BeginInvokeOnMainThread(async () =>
            {
                var q = App.dbConnectionManager.GetQuestion(qc.QuestionID);
                if (q == null)
                {
                    Logger.Debug("Could not find question '{0}' from selected comment '{1}' in table.", qc.QuestionID.ToString(), commentID.ToString());
                    // If the question is not in the local table, it is fetched from the server.
                    q = await App.dbConnectionManager.RetrieveQuestionAsync(qc.QuestionID);
                }
                if (q != null)
                {
                    this.QuestionTitle.Text = q.Question;
                    this.BindingContext = qc;

                    // Pre-fills a mention of the original commenter's name.
                    this.NewCommentText.Text = "@" + qc.UserName+", ";

                    // The commenter counts as tagged from the start, so deleting the mention is
                    // caught by the removal scan.
                    taggedUsers.Add(new Data.User { Name = qc.UserName, UserID = qc.UserID });

                    Logger.Debug("Data displayed completely.");
                }
            });
        }

        // Get the user list
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // The friend list is loaded on every appearance and replaces any earlier proposal
            // list.
            await this.SetupListOfFollowersAsync();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Refresh list of comments
            var navPage = Application.Current.MainPage as NavigationPage;
            if (navPage != null)
            {
                // Only a QuestionCommentsPage at the top of the modal stack has its comments
                // refreshed.
                var questioncommentpage = navPage?.Navigation?.ModalStack?.LastOrDefault() as QuestionCommentsPage;
                if (questioncommentpage != null)
                {
                    questioncommentpage.RefreshCommentsAsync();
                }
            }
        }

        /// <summary>
        /// Save the new comment to the backend and on success pop navigation back to the QuestionCommentsPage.
        /// </summary>
        /// <param name="sender">Sender of event.</param>
        /// <param name="e">Event args.</param>
        private async void OnSaveCommentClicked(object sender, EventArgs e)
        {
            Logger.Debug("Save Comment -> Start.");

            var commentText = this.NewCommentText.Text;
            // isSending blocks a second tap while a post is in flight.
            if (!string.IsNullOrEmpty(commentText) && !isSending)
            {
                isSending = true;

                // Tagged user IDs are sent as one semicolon-separated string, e.g. "id1;id2". An
                // empty string means no tags.
                var taggedUserIDs = string.Empty;
                foreach (var user in taggedUsers)
                {
                    if (string.IsNullOrEmpty(taggedUserIDs))
                    {
                        taggedUserIDs = user.UserID.ToString();
                    }
                    else
                    {
                        taggedUserIDs = taggedUserIDs + ";" + user.UserID.ToString();
                    }
                }
                if (!string.IsNullOrEmpty(taggedUserIDs))
                {
                    Logger.Debug("Tagged User IDs: '" + taggedUserIDs + "'.");
                }

                var comments = await App.dbConnectionManager.PostQuestionCommentAsync(null, null, this.parentCommentID, commentText, taggedUserIDs);
                if (comments != null)
                {
                    // get ID of new posted comment in case of taggings
                    var myComments = comments.Where(c => c.UserID == LanneVia.Helpers.Settings.UserGUID).OrderBy(c => c.CreationDate).ToList();
                    if (myComments.Count > 0)
                    {
                        LanneVia.Helpers.Settings.PostedCommentID = myComments.LastOrDefault().CommentID;
                    }

                    // The page closes only on a non-null result. Otherwise it stays open with the
                    // text intact.
                    await this.Navigation.PopModalAsync();
                }

                Logger.Debug("Save Comment -> Finished");
                // Reset only after the await, so the guard covers the whole round trip.
                isSending = false;
            }
            else
            {
                Logger.Debug("Comment is empty. Nothing to save.");
            }
        }

        /// <summary>
        /// Cancel new comment posting and go back to previous page.
        /// </summary>
        /// <param name="sender">Sender of cancel button clicked event.</param>
        /// <param name="e">event arguments.</param>
        private async void OnCancelCommentClicked(object sender, EventArgs e)
        {
            Logger.Debug("Saving comment canceled by user.");
            await this.Navigation.PopModalAsync();
        }

        /// <summary>
        /// Tag a friend while editing the comment text.
        /// Therefore a tag mark is appended to the comment text so that the list of friends is displayed.
        /// </summary>
        public void OnTagFriendTapped(object sender, EventArgs e)
        {
            // We need to know whether the "@" was already set, so we can detect the removal or alteration of a tagging!
            // That means not only adding a "@"-sign into the text but also using the display list shows that we already 
            // tag someone!
            this.NewCommentText.Text += "@";

            // Set Focus on container, so that the keyboard shows.
            this.NewCommentText.Focus();
            // The button stays hidden while tagging, until a friend is picked or the text is
            // cleared.
            this.TagFriendButton.IsVisible = false;
        }

        public void NewCommentText_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            Logger.Debug("Set Comments -> New: " + e.NewTextValue);

            try
            {
                if (string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    // Empty or whitespace-only text always leaves tagging mode and restores the
                    // "@" button.
                    this.TagFriendResultsListView.IsVisible = false;
                    isTagging = false;
                    this.TagFriendButton.IsVisible = true;
                    return;
                }

                var newText = string.IsNullOrEmpty(e.NewTextValue) ? string.Empty : e.NewTextValue;
                var oldText = string.IsNullOrEmpty(e.OldTextValue) ? string.Empty : e.OldTextValue;
                // The whitespace check above guarantees at least one character here.
                var lastCharacter = newText.Substring(newText.Length - 1, 1);

                // TagFriend Feature enabled?
                if (lastCharacter == "@" || isTagging)
                {
                    this.TagFriendResultsListView.IsVisible = true;

                    // New Tag mark or continue tagging mode?
                    if (lastCharacter == "@")
                    {
                        isTagging = true;
                        this.TagFriendButton.IsVisible = false;

                        // Start new refresh for the tagging list
                        // list with friends is stored here: userFriends
                        this.TagFriendResultsListView.BeginRefresh();
                        // A fresh "@" always restarts with the full, unfiltered friend list.
                        this.TagFriendResultsListView.ItemsSource = userFriends;
                        this.TagFriendResultsListView.EndRefresh();

                        // remember position of the tag mark
                        lastTagMarkIdx = newText.LastIndexOf('@');
                    }
                    else if (lastTagMarkIdx > newText.Length - 1)
                    {
                        // Deletion of @ 
                        // Go back to normal mode.
                        isTagging = false;
                        lastTagMarkIdx = newText.LastIndexOf('@');
                        this.TagFriendResultsListView.IsVisible = false;
                        this.TagFriendButton.IsVisible = true;
                    }
                    else
                    {
                        // The search text is everything after the tag mark. For example, "Hi @an"
                        // with the mark at 3 gives "an", which is compared case-insensitively
                        // against friend names.
                        var searchText = newText.Substring(lastTagMarkIdx + 1);
                        Logger.Debug("searchText: '" + searchText + "'.");
                        var filteredUsers = from user in userFriends
                                            where user.Name.ToLower().Contains(searchText.ToLower())
                                            select user;

                        // hide list if we have no filtered friends - no need to scroll or wait:
                        var noOfFilteredEntries = filteredUsers.Count();
                        Logger.Debug($"Found {noOfFilteredEntries} friends with searchtext '{searchText}'.");
                        if (noOfFilteredEntries == 0)
                        {
                            this.TagFriendResultsListView.IsVisible = false;
                        }
                        else
                        {
                            // Start new refresh for the tagging list
                            this.TagFriendResultsListView.BeginRefresh();
                            // filteredUsers is a lazy query over userFriends, so it is evaluated
                            // again whenever the list enumerates it.
                            this.TagFriendResultsListView.ItemsSource = filteredUsers;
                            this.TagFriendResultsListView.EndRefresh();
                        }
                    }
                }
                else
                {
                    // Deleted "@" from comment so that the name list can no longer be displayed

                    // do we detect a removal of chars?
                    if (oldText.Length > newText.Length)
                    {
                        Logger.Debug("Scan for removed tag");
                        foreach (var user in taggedUsers.ToList())
                        {
                            // Any tagged user whose name no longer appears anywhere in the text
                            // counts as untagged.
                            if (!newText.Contains(user.Name))
                            {
                                taggedUsers.Remove(user);
                                var tagMarker = "@" + user.Name;
                                // This works on the previous text, removing the whole "@Name"
                                // marker at once. Setting Text raises TextChanged again.
                                this.NewCommentText.Text = oldText.Replace(tagMarker, "");
                                Logger.Debug("Removed friend '" + user.Name + "' from Tagged Users List.");

                                // The untagged user becomes selectable again in the proposal list.
                                userFriends.Add(user);
                                Logger.Debug("Added user '" + user.Name + "' back to Tagging Proposal List.");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while filtering only hides the list, so typing continues
                // uninterrupted.
                Logger.Debug($"Error with filtering: {ex}");
                this.TagFriendResultsListView.IsVisible = false;
            }
        }


        /// <summary>
        /// Loads an additional list of users (all my followers & who I am following) from the server.
        /// </summary>
        private async Task SetupListOfFollowersAsync()
        {
            // Call method in DBConnectionManager
            var fullListOfUsers = await App.dbConnectionManager.GetAllMyFollowersAndFollowingAsync();
            userFriends = new ObservableCollection<Data.User>();
            foreach (var user in fullListOfUsers)
            {
                userFriends.Add(user);
            }
            this.TagFriendResultsListView.ItemsSource = userFriends;

            Logger.Debug($"Tagging list has {userFriends.Count} users.");
        }

        public void TagFriendResultsListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            var sel_user = e.Item as Data.User;
            TagUserToComment(sel_user);
        }

        public void TagUserToComment(Data.User user)
        {
            var oldComment = this.NewCommentText.Text;

            // remove search text
            oldComment = oldComment.Substring(0, lastTagMarkIdx + 1);
            
            // set new comment text with a space behind - till another tag is entered
            this.NewCommentText.Text = oldComment + user.Name + " ";

            
            if (!taggedUsers.Contains(user))
            {
                taggedUsers.Add(user);
                Logger.Debug("Added User '" + user.Name + "' to tagged user list.");
            }

            // remove from friends proposals
            if (userFriends.Contains(user))
            {
                userFriends.Remove(user);
                Logger.Debug("Removed user '" + user.Name + "' from list of friends proposals.");
            }
            else
            {
                Logger.Debug("Did not find user '" + user.Name + "' in Tagging Proposal list...?");
            }

            Logger.Debug($"Tagged Users: {taggedUsers.Count}. Proposal List: {userFriends.Count} friends.");

            // re-set GUI-elements
            this.TagFriendResultsListView.IsVisible = false;
            isTagging = false;
            // Leaves tagging mode so that the next "@" starts a new tag.
            this.TagFriendButton.IsVisible = true;

            // Set Focus back on additional text, so that keyboard appears.
            this.NewCommentText.Focus();
        }
    }
}
