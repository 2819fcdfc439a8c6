/*
 * Code-behind for a modal page that edits an existing question comment and lets the user tag
 * followers with "@". The constructor loads the comment from the local database and defers the
 * question lookup and field filling to the main thread. OnAppearing loads the follower list, and
 * the text-changed handler uses that list to show and filter tag proposals. A tap on a proposal
 * inserts the name and moves the user from userFriends to taggedUsers. Saving posts the text with
 * the tagged IDs, and on disappearing a comments page found on the modal stack is refreshed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LanneVia.Controls;
using LanneVia.Effects;
using LanneVia.Data;

namespace LanneVia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EditCommentPage : ContentPage
    {
		readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Identifier of the comment being edited, passed as the first argument on save so the
		/// existing comment is posted again rather than a new one.
		/// </summary>
		private Guid commentId;
         
        /// <summary>
        /// Copied from the loaded comment inside the deferred main-thread block, so it stays null
        /// until that block has run.
        /// </summary>
        private Guid? parentCommentID;

        /// <summary>
        /// Set only when the question is found locally or remotely; otherwise save passes null.
        /// </summary>
        private Guid? questionID;

        /// <summary>
        /// Proposal list for tagging; users are removed when tagged and added back when their name
        /// disappears from the text.
        /// </summary>
        private ObservableCollection<User> userFriends;
        
        /// <summary>
        /// Users picked from the proposals; their IDs are joined into the tag string on save.
        /// </summary>
        private List<User> taggedUsers = new List<User>();

        /// <summary>
        /// True from the moment an "@" is typed until a user is picked, the text is cleared or the
        /// marker falls outside the text.
        /// </summary>
        bool isTagging;
        int lastTagMarkIdx;

        bool isSending = false;
        
        public EditCommentPage(Guid commentID)
        {
            InitializeComponent();

			Logger.Debug("Show edit page for comment " + commentID.ToString());
            commentId = commentID;
                        
            QuestionComments qc = App.dbConnectionManager.GetQuestionComment(commentID);
            // A missing comment leaves the page empty: no binding, no text and no question ID.
            if (qc == null)
            {
                Logger.Debug("Could not find comment " + commentID.ToString() + " in datatable.");
                return;
            }

            // The question lookup may await a remote call and then writes to controls, so it runs
            // as an async block on the main thread after the constructor returns.
            Device.BeginInvokeOnMainThread(async () =>
	        {
                Questions q = App.dbConnectionManager.GetQuestion(qc.QuestionID);
                if (q == null)
                {
                    Logger.Debug("Could not find question '{0}' from selected comment '{1}' in table.",
                        qc.QuestionID.ToString(), commentID.ToString());

                    q = await App.dbConnectionManager.RetrieveQuestionAsync(qc.QuestionID);
                }

                // If neither the local table nor the remote retrieve returns the question, nothing
                // is displayed.
                if (q != null)
                {
                    this.QuestionTitle.Text = q.Question;

                    this.BindingContext = qc;
                    parentCommentID = qc.ParentCommentID;

                    NewCommentText.Text = qc.Comment;

                    questionID = q.ID;

				    Logger.Debug("Data displayed completely.");
                    
                }
	        });
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Each appearance builds a fresh userFriends collection from the data manager.
            await SetupListOfFollowersAsync();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            NavigationPage mainPageNav = Application.Current.MainPage as NavigationPage;

			if (mainPageNav != null)
			{
                // Takes the last page on the main navigation's modal stack and, when it is a
                // comments page, starts its refresh without awaiting it.
                QuestionCommentsPage callerPage = mainPageNav.Navigation.ModalStack.LastOrDefault() as QuestionCommentsPage;
				if (callerPage != null)
				{
					callerPage.RefreshCommentsAsync();
				}
			}
        }

        private async void OnSaveCommentClicked(object sender, EventArgs e)
        {
			Logger.Debug("Save Comment -> Start.");
            string txt = NewCommentText.Text;

            // The isSending flag ignores further taps while a save is awaiting; empty text saves
            // nothing.
            if (!string.IsNullOrEmpty(txt) && !isSending)
            {
                isSending = true;

                string tagged = string.Empty;

                // Joins IDs with ";", e.g. two tagged users A and B give "A;B"; with no tags the
                // string stays empty.
                foreach (var item in taggedUsers)
                {
                    if (string.IsNullOrEmpty(tagged))
                    {
                        tagged = item.UserID.ToString();
                    }
                    else
                    {
                        tagged += ";" + item.UserID.ToString();
                    }
                }

                if (!string.IsNullOrEmpty(tagged))
                {
                    Logger.Debug("Tagged User IDs: '" + tagged + "'.");
                }

                var newComment = await App.dbConnectionManager.PostQuestionCommentAsync(commentId, questionID, parentCommentID, txt, tagged);
				
				// The page closes only on a non-null result; otherwise it stays open and isSending
				// is cleared so the user can retry.
				if (newComment != null)
                {
                    await Navigation.PopModalAsync();
                }
                Logger.Debug("Save Comment -> Finished");
                isSending = false;
            }
			else
			{
				Logger.Debug("Comment is empty. Nothing to save.");
			}            	
        } 

        private async void OnCancelCommentClicked(object sender, EventArgs e)
        {			
            Logger.Debug("Saving comment canceled by user.");
            await Navigation.PopModalAsync();
        }

  		public void OnTagFriendTapped(object sender, System.EventArgs e)
        {			
            // Appending "@" raises the text-changed handler, which enters tagging mode because the
            // last character is "@".
            NewCommentText.Text += "@";
            NewCommentText.Focus();
            TagFriendButton.IsVisible = false;
        }

		public void NewCommentText_OnTextChanged(Object sender, TextChangedEventArgs e)
        {
            Logger.Debug("Set Comments -> New: " + e.NewTextValue);

            try
            {
                // Clearing the text ends any tagging and restores the tag button.
                if (string.IsNullOrWhiteSpace(e.NewTextValue))
                {                    
                    this.TagFriendResultsListView.IsVisible = false;
                    isTagging = false;
                    TagFriendButton.IsVisible = true;
                }
                else
                {
                    string newText = string.IsNullOrEmpty(e.NewTextValue) ? string.Empty : e.NewTextValue;
                    string oldText = string.IsNullOrEmpty(e.OldTextValue) ? string.Empty : e.OldTextValue;

                    // Only the last character decides whether a new tag starts; newText is
                    // non-empty here because whitespace-only text was handled above.
                    string lastChar = newText.Substring(newText.Length - 1, 1);

                    if (lastChar == "@" || isTagging)
                    {
                        TagFriendResultsListView.IsVisible = true;

                        if (lastChar == "@")
                        {
                            isTagging = true;
                            TagFriendButton.IsVisible = false;

                            TagFriendResultsListView.BeginRefresh();
                            this.TagFriendResultsListView.ItemsSource = userFriends;
                            TagFriendResultsListView.EndRefresh();

                            lastTagMarkIdx = newText.LastIndexOf('@');
                        }
                        else
                        {
                            // Text shrank so the marker is past its end, e.g. "Hi @an" (index 3)
                            // cut to "Hi" (length 2), so tagging is abandoned and the marker is
                            // re-read.
                            if (lastTagMarkIdx > newText.Length - 1)
                            {
                                // This seems to be a copy / cut operation, remove some text. 
                                // We should reset isTagging var and perform a normal text change here.
                                isTagging = false;
                                lastTagMarkIdx = newText.LastIndexOf('@');

                                this.TagFriendResultsListView.IsVisible = false;
                                TagFriendButton.IsVisible = true;
                            }
                            else
                            {
                                string searchText = newText.Substring(lastTagMarkIdx + 1);
								Logger.Debug("searchText: '" + searchText + "'.");

                                // Case-insensitive substring match on the name, so "an" matches
                                // "Anna"; the query is deferred and evaluated against userFriends
                                // when counted and when the list enumerates it.
                                IEnumerable<User> filteredFriends = userFriends.Where(u => u.Name.ToLower().Contains(searchText.ToLower()));

                                int filteredCnt = filteredFriends.Count();
                                Logger.Debug(string.Format("Found {0} friends with searchtext '{1}'.", filteredCnt, searchText));

                                // No match only hides the list; isTagging stays true, so further
                                // typing can match again.
                                if (filteredCnt == 0)
                                {
                                    this.TagFriendResultsListView.IsVisible = false;
                                }
                                else
                                {
                                    TagFriendResultsListView.BeginRefresh();
                                    this.TagFriendResultsListView.ItemsSource = filteredFriends;
                                    TagFriendResultsListView.EndRefresh();
                                }
                            }
                        }                            
                    }
                    else
                    {
                        // Outside tagging, a shorter text is checked for tagged names that no
                        // longer appear; ToList copies the list so entries can be removed during
                        // the loop.
                        if (oldText.Length > newText.Length)
                        {
                            Logger.Debug("Scan for removed tag");

                            foreach (User user in taggedUsers.ToList())
                            {
                                if (!newText.Contains(user.Name))
                                {
                                    taggedUsers.Remove(user);

                                    string cutUser = "@" + user.Name;

                                    // Rebuilds the text from the pre-edit value with "@Name"
                                    // removed; this assignment raises this handler again with the
                                    // new text.
                                    NewCommentText.Text = oldText.Replace(cutUser, "");

                                    Logger.Debug("Removed friend '" + user.Name + "' from Tagged Users List.");

                                    userFriends.Add(user);

                                    Logger.Debug("Added user '" + user.Name + "' back to Tagging Proposal List.");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
				// Any failure while filtering is logged and only hides the proposal list.
				Logger.Debug(string.Format("Error with filtering: {0}", ex));
                this.TagFriendResultsListView.IsVisible = false;
            }
        }


        /// <summary>
        /// Setups a list of followers.
        /// Used to tag other users in comments.
        /// </summary>
        private async Task SetupListOfFollowersAsync()
        {
            // Followers and followed users come back as one list from the data manager.
            List<User> followers = await App.dbConnectionManager.GetAllMyFollowersAndFollowingAsync();

            userFriends = new ObservableCollection<User>();

            foreach (User u in followers)
            {
                userFriends.Add(u);
            }

            // Binds the list view to the new collection so later removals and additions show up.
            this.TagFriendResultsListView.ItemsSource = userFriends;
            Logger.Debug(string.Format("Tagging list has {0} users.", userFriends.Count));
        }

		public void TagFriendResultsListView_OnItemTapped(Object sender, ItemTappedEventArgs e)
		{
			var user = e.Item as User;
			// The tapped item is cast to User; a non-User item becomes null.
			TagUserToComment(user);
		}

        public void TagUserToComment(User user)
        {
            // Replace the tag text into real text in comment box.
            string comment = NewCommentText.Text;
            // Keeps the text up to and including the "@" and drops the typed search, e.g. "Hi @an"
            // with index 3 becomes "Hi @" and then "Hi @Anna ".
            comment = comment.Substring(0, lastTagMarkIdx + 1);
            NewCommentText.Text = comment + user.Name + " ";

            // Add Tagged User to temporary list of users to notify later
            if (!taggedUsers.Contains(user))
            {
                taggedUsers.Add(user);
                
				Logger.Debug("Added User '" + user.Name + "' to tagged user list.");
            }

            // Remove Tagged User from Friend Proposals
            if (userFriends.Contains(user))
            {
                userFriends.Remove(user);
				Logger.Debug("Removed user '" + user.Name + "' from list of friends proposals.");
            }
            else
            {
				Logger.Debug("Did not find user '" + user.Name + "' in Tagging Proposal list...?");
            }

			Logger.Debug(string.Format("Tagged Users: {0}. Proposal List: {1} friends.", taggedUsers.Count, userFriends.Count));

            // Reset the Filter. 
            TagFriendResultsListView.IsVisible = false;
            isTagging = false;
            TagFriendButton.IsVisible = true;
            NewCommentText.Focus();
        }
	}
}
