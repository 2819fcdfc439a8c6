/*
 * Displays another user's profile: it loads that user's record, created questions and posted
 * comments from the server through App.dbConnectionManager, shows counts and follow/block icons,
 * and lets the viewer follow, unfollow, block, unblock or report the user. OnAppearing checks
 * connectivity and reloads through SetValuesForUnknownUser only when nothing is loaded yet or when
 * the question/comment profile settings differ from the copies cached at the last load. That
 * reload must run LoadDataForSelectedUser before LoadDataUpdatesForSelectedUser, because the
 * second reads the user record that the first stores. Questions and comments are paged into two
 * stack layouts, and only one of them is visible at a time. The two lists, the two shown-counts
 * and the two cached setting flags are shared by the loaders, the tab handlers and the LoadMore
 * button.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using NLog;
using FFImageLoading.Forms;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using LanneVia.Data;
using System.Linq;
using Device = Xamarin.Forms.Device;
using LanneVia.Helpers;

namespace LanneVia.Views.UserProfile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OtherUserPage : ContentPage
    {
        private readonly ILogger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set once in the constructor and passed to every server call on this page.
        /// </summary>
        private Guid userId;
        /// <summary>
        /// Stays null until the first successful lookup; OnAppearing uses null as the signal to
        /// load.
        /// </summary>
        private User user;
        /// <summary>
        /// Null means either not fetched yet or cleared because the settings hide questions;
        /// DisplayMoreQuestions shows a placeholder label in that case.
        /// </summary>
        private List<Questions> userQuestions;
        /// <summary>
        /// Null means either not fetched yet or cleared because the settings hide comments;
        /// DisplayMoreComments shows a placeholder label in that case.
        /// </summary>
        private List<QuestionCommentsFromUser> userComments;

        // Identifies how many questions to add to view on each click of LoadMore
        private const int LoadMoreIncreaseQuestions = 4;
        // Identifies how many comments to add to view on each click of LoadMore
        private const int LoadMoreIncreaseComments = 6;

        // Count of questions currently shown in view of user profile
        private int QuestionsShowing = 0;
        // Count of comments currently shown in view of user profile
        private int CommentsShowing = 0;

        // Identifies wheather questions or comments are currently shown
        private bool showComments = false;
        /// <summary>
        /// Both flags cache the ConfigValues settings from the last load, so OnAppearing can tell
        /// that they changed (for example after returning from the settings page) and reload.
        /// </summary>
        private bool showQuestions = false;

        /// <summary>
        /// Set on the first back tap and never reset, so repeated taps cannot pop the modal stack
        /// twice.
        /// </summary>
        private bool backButtonClicked = false;

        /// <summary>
        /// Only stores the id; all loading waits until the page appears.
        /// </summary>
        public OtherUserPage(Guid selectedUserId)
        {
            InitializeComponent();
            userId = selectedUserId;

            General.TrackEvent("Opened userprofile from other user");
        }

        /// <summary>
        /// Runs on every appearance, including a return from a modal page pushed from here, so the
        /// reload condition below keeps the existing data when nothing relevant changed.
        /// </summary>
        protected async override void OnAppearing()
        {
            Logger.Debug("OnAppearing OtherUserPage -> Start.");
            base.OnAppearing();

            if (await ConnectivityCheck.CheckIfOnline())
            {
                // Reloads when no user is loaded yet or when either profile setting no longer
                // matches its cached copy.
                if (user == null || showQuestions != ConfigValues.ShowQuestionsInProfile() || showComments != ConfigValues.ShowCommentsInProfile())
                {
                    IsBusy = true;
                    Logger.Debug("Retrieving user data from server.");
                    await SetValuesForUnknownUser();
                    IsBusy = false;
                }

                // The main layout is revealed after a load, or at once when the cached data is
                // reused.
                LoadingStackLayout.IsVisible = false;
                MainStackLayout.IsVisible = true;
            }
            else
            {
                // When offline, the page closes itself first and the alert is shown afterwards.
                await Navigation.PopModalAsync();
                Logger.Debug("Show Infobox Server nicht erreichbar");
                General.TrackEvent("server not available");
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Da Du momentan nicht online bist, kannst Du nicht auf das Benutzerprofil zugreifen!", "Server nicht erreichbar", "OK");
            }

            Logger.Debug("OnAppearing OtherUserPage -> End.");
        }

        /// <summary>
        /// Always returns true; exceptions thrown by either loader pass through to the caller after
        /// the loaders have closed their loading dialogs.
        /// </summary>
        public async Task<bool> SetValuesForUnknownUser()
        {
            // Get user data and questions; the profile settings decide what is loaded and shown
            await LoadDataForSelectedUser();
            // Reads the user field that LoadDataForSelectedUser has just set.
            QuestionsCreatedLabel.Text = "Fragen von " + user.Name;

            // Get user comments data; shown at once when their list is the one in view
            await LoadDataUpdatesForSelectedUser();
            CommentsPostedLabel.Text = "Kommentare von " + user.Name;
            // The first page of comments is added here only when the comments list is the visible
            // one; otherwise it is added later by OnShowUserComments_Tapped.
            if (CommentsPostedSL.IsVisible)
            {
                DisplayMoreComments();
            }

            // Change display of quesitons and comments on user profile
            await ShowUserCountsAsync();

            // Change visibility and color of icons for following and blocked user
            if (user.isBlocked)
            {
                Logger.Debug("Block-icon set visible.");
                imgBlocked.IsVisible = true;
                imgBlocked.IconImageSource = ImageSource.FromResource("LanneVia.Images.block_red.png");
            }
            else
            {
                Logger.Debug("Block-icon set not visible.");
                imgBlocked.IsVisible = false;
            }

            if (user.isFollowed)
            {
                Logger.Debug("Follow-icon set visible.");
                imgFollow.IsVisible = true;
                imgFollow.IconImageSource = ImageSource.FromResource("LanneVia.Images.follow_green.png");
            }
            else
            {
                Logger.Debug("Follow-icon set not visible.");
                imgFollow.IsVisible = false;
            }

            return true;
        }

        /// <summary>
        /// Writes the question, comment, follower and following counts into their labels using
        /// singular and plural wording. It also fetches the followers and followings from the server
        /// each time it runs.
        /// </summary>
        private async Task ShowUserCountsAsync()
        {
            // Show number of questions
            switch (user.QuestionsCreated ?? 0)
            {
                case 0:
                    lblQuestion.Text = "Noch keine Fragen gestellt";
                    break;
                case 1:
                    lblQuestion.Text = user.QuestionsCreated.ToString() + " Frage gestellt";
                    break;
                default:
                    lblQuestion.Text = user.QuestionsCreated.ToString() + " Fragen gestellt";
                    break;
            }

            // Show number of comments
            switch (user.CommentsPosted ?? 0)
            {
                case 0:
                    lblComment.Text = "Noch keine Kommentare geschrieben";
                    break;
                case 1:
                    lblComment.Text = user.CommentsPosted.ToString() + " Kommentar geschrieben";
                    break;
                default:
                    lblComment.Text = user.CommentsPosted.ToString() + " Kommentare geschrieben";
                    break;
            }

            // Get numbers of followers and following
            if (IsBusy == false)
            {
                IsBusy = true;
            }
            // The server returns one list of both directions; the flags tell who follows this
            // user and whom this user follows.
            List<UserFollowers> followersAndFollowing = await App.dbConnectionManager.RetrieveFollowersFromOtherUserAsync(userId);
            List<UserFollowers> userFollowers = followersAndFollowing.Where(f => f.FollowingTargetUser).ToList();
            List<UserFollowers> userFollowing = followersAndFollowing.Where(f => f.IsFollowedByTargetUser).ToList();
            IsBusy = false;

            // Counts of 0, 1 and more each get their own wording.
            switch (userFollowers.Count)
            {
                case 0:
                    lblFollowers.Text = "Noch keine Abonnenten";
                    break;
                case 1:
                    lblFollowers.Text = userFollowers.Count.ToString() + " Abonnent";
                    break;
                default:
                    lblFollowers.Text = userFollowers.Count.ToString() + " Abonnenten";
                    break;
            }
            // The 1 and many cases both end in "Benutzer", so only the zero case reads
            // differently.
            switch (userFollowing.Count)
            {
                case 0:
                    lblFollowing.Text = "Abonniert noch keine Benutzer";
                    break;
                case 1:
                    lblFollowing.Text = "Abonniert " + userFollowing.Count.ToString() + " Benutzer";
                    break;
                default:
                    lblFollowing.Text = "Abonniert " + userFollowing.Count.ToString() + " Benutzer";
                    break;
            }
        }

        /// <summary>
        /// Adds the next block of up to four question templates to the questions layout, or shows a
        /// placeholder label when there is no list. With 10 questions, the first calls show items 0
        /// to 3, then 4 to 7, and the third call's end of 12 is clamped to 10, so it shows 8 and 9.
        /// </summary>
        private void DisplayMoreQuestions()
        {
            if (userQuestions != null)
            {
                // When all questions are already shown, nothing is added, and only the visibility
                // of the buttons below is recomputed.
                if (QuestionsShowing == userQuestions?.Count) {
                    Logger.Debug($"Already showing all {userQuestions.Count} user questions so nothing to add.");
                }
                else
                {
                    int lastQuestionToDisplay = QuestionsShowing + LoadMoreIncreaseQuestions;

                    if (lastQuestionToDisplay > userQuestions.Count)
                    {
                        // Clamps the end so the loop never indexes past the list.
                        lastQuestionToDisplay = userQuestions.Count;
                    }

                    // The first block clears the layout first, which removes any placeholder label
                    // left from an earlier state.
                    if (QuestionsShowing == 0)
                    {
                        QuestionsCreatedSL.Children.Clear();
                        ChangeSettings.IsVisible = false;
                    }

                    View questionTemplate;
                    for (int i = QuestionsShowing; i < lastQuestionToDisplay; i++)
                    {
                        // Each template receives the whole list and gets its own question through
                        // its BindingContext.
                        questionTemplate= new Templates.UserProfileCreatedQuestionsTemplate(userQuestions);
                        questionTemplate.BindingContext = userQuestions[i];
                        QuestionsCreatedSL.Children.Add(questionTemplate);
                    }

                    // Stores the exclusive end index, so the next call continues from there.
                    QuestionsShowing = lastQuestionToDisplay;

                    Logger.Debug($"Now showing {QuestionsShowing} user questions.");
                }
            }
            else if (QuestionsCreatedSL.Children.Count == 0 || showQuestions != ConfigValues.ShowQuestionsInProfile())
            {
                // Refreshes the cached flag, so the same setting change does not trigger a second
                // rebuild.
                showQuestions = ConfigValues.ShowQuestionsInProfile();

                Label noHistoryFoundLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                    Margin = new Thickness(10),
                    TextColor = (Color)Application.Current.Resources["AppSecondTextColor"],
                    HorizontalTextAlignment = TextAlignment.Center
                };

                if (showQuestions)
                {
                    // With no user loaded, the label is added with no text.
                    if (user != null)
                    {
                        noHistoryFoundLabel.Text = user.Name + " hat bislang noch keine Fragen erstellt.";
                    }
                }
                else
                {
                    noHistoryFoundLabel.Text = "Du hast in deinen Einstellungen das Anzeigen der Fragen deaktiviert.";
                }

                QuestionsCreatedSL.Children.Clear();
                QuestionsCreatedSL.Children.Add(noHistoryFoundLabel);
                // Resetting the list and count means the next call with a new list starts again
                // from the first question.
                userQuestions = null;
                QuestionsShowing = 0;
            }

            // The settings button is offered only while questions are hidden by the viewer's
            // settings.
            ChangeSettings.IsVisible = !showQuestions;
            // LoadMore stays visible only while at least one question is shown and more remain; a
            // zero count stops the check before the list is read.
            LoadMore.IsVisible = (QuestionsShowing != 0 && QuestionsShowing < userQuestions.Count);
        }

        /// <summary>
        /// Works like DisplayMoreQuestions but adds up to six comment templates per call. With 8
        /// comments, the first call shows items 0 to 5 and the second shows 6 and 7.
        /// </summary>
        private void DisplayMoreComments()
        {
            if (userComments != null)
            {
                // When every comment is already shown, nothing is added.
                if (CommentsShowing == userComments?.Count)
                {
                    Logger.Debug($"Already showing all {userComments.Count} user comments so nothing to add.");
                }
                else
                {
                    int lastCommentToDisplay = CommentsShowing + LoadMoreIncreaseComments;

                    if (lastCommentToDisplay > userComments.Count)
                    {
                        lastCommentToDisplay = userComments.Count;
                    }

                    // The first block clears the layout, which removes any placeholder label.
                    if (CommentsShowing == 0)
                    {
                        CommentsPostedSL.Children.Clear();
                        ChangeSettings.IsVisible = false;
                    }

                    View commentTemplate;
                    for (int i = CommentsShowing; i < lastCommentToDisplay; i++)
                    {
                        commentTemplate = new Templates.UserProfileCreatedCommentsTemplate();
                        commentTemplate.BindingContext = userComments[i];
                        CommentsPostedSL.Children.Add(commentTemplate);
                    }

                    // The next call continues from this exclusive end index.
                    CommentsShowing = lastCommentToDisplay;

                    Logger.Debug($"Now showing {CommentsShowing} user comments.");
                }
            }
            else if (CommentsPostedSL.Children.Count == 0 || showComments != ConfigValues.ShowCommentsInProfile())
            {
                showComments = ConfigValues.ShowCommentsInProfile();

                Label noHistoryFoundLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                    Margin = new Thickness(10),
                    TextColor = (Color)Application.Current.Resources["AppSecondTextColor"],
                    HorizontalTextAlignment = TextAlignment.Center
                };

                if (showComments)
                {
                    // Reads user.Name directly, so a user must already be loaded when this branch
                    // runs.
                    noHistoryFoundLabel.Text = user.Name + " hat bislang noch keine Kommentare geschrieben.";
                }
                else
                {
                    noHistoryFoundLabel.Text = "Du hast in deinen Einstellungen das Anzeigen der Kommentare deaktiviert.";
                }

                CommentsPostedSL.Children.Clear();
                CommentsPostedSL.Children.Add(noHistoryFoundLabel);
                // Cleared state, so the next list is shown again from its first comment.
                userComments = null;
                CommentsShowing = 0;
            }

            ChangeSettings.IsVisible = !showComments;
            // LoadMore is shown only while some comments are shown and more remain.
            LoadMore.IsVisible = (CommentsShowing != 0 && CommentsShowing < userComments.Count);
        }

        public async void OnHeaderBackImagePressed(object sender, EventArgs e)
        {
            if (!backButtonClicked)
            {
                backButtonClicked = true;
                Logger.Debug("Close OtherUserPage.");
                await Navigation.PopModalAsync();
            }
        }

        /// <summary>
        /// Switches between 50 and 200 units, judged from the laid-out width, with a tolerance of
        /// one unit. Any width other than about 50 counts as enlarged and is reset to 50.
        /// </summary>
        public void OnShowUserImagePressed(object sender, EventArgs e)
        {
            Logger.Debug("Show User Image.");
            Logger.Debug($"Current Image size: {UserImage.Width}x{UserImage.Height}");

            if (Math.Abs(UserImage.Width - 50) < 1)
            {
                Logger.Debug("Set image to full screen now.");
                UserImage.WidthRequest = 200;
                UserImage.HeightRequest = 200;
            }
            else
            {
                Logger.Debug("Set image back to default size.");
                UserImage.WidthRequest = 50;
                UserImage.HeightRequest = 50;
            }
            // Width and Height reflect the last layout pass, so this log may still report the old
            // size.
            Logger.Debug($"New Image size: {UserImage.Width}x{UserImage.Height}");
        }

        public async void OnOtherUserActionPressed(object sender, EventArgs e)
        {
            Logger.Debug("Other User Action tapped.");

            if (await ConnectivityCheck.CheckIfOnline())
            {
                string cancelText = "Abbrechen";
                // The label of the block option follows the current state, and the answer below is
                // matched against this same text.
                string blockText = user.isBlocked ? "Blockierung aufheben" : "Blockieren";
                string reportText = "Melden";
                string shareText = "Dieses Profil teilen";

                string answer = await Acr.UserDialogs.UserDialogs.Instance.ActionSheetAsync(
                    string.Empty,
                    cancelText,
                    null,
                    null,
                    new string[] { blockText, reportText, shareText });
                Logger.Debug($"Selected reason: '{answer}'.");

                // Choices are matched by their button text. Cancelling returns the cancel text,
                // which matches no option and ends in the last branch.
                if (answer == blockText)
                {
                    if (user.isBlocked)
                    {
                        Logger.Debug("User wants to unblock current user.");
                        await ChangeBlockUser(false);
                    }
                    else
                    {
                        Logger.Debug("User wants to block current user.");
                        await ChangeBlockUser(true);
                    }
                }
                else if (answer == reportText)
                {
                    Logger.Debug("User wants to report current user.");
                    string nameText = "Name melden";
                    string profileText = "Profiltext melden";
                    string imageText = "Bild melden";
                    string otherText = "Sonstiges";

                    answer = await Acr.UserDialogs.UserDialogs.Instance.ActionSheetAsync(
                        "Warum willst du das Profil melden?", 
                        cancelText,
                        null, 
                        null, 
                        new string[] { nameText, profileText, imageText, otherText });
                    Logger.Debug($"Selected reason: '{answer}'.");

                    // Only the four reason texts lead to a report; cancelling or any other answer
                    // stops here.
                    if (answer != nameText && answer != profileText && answer != imageText && answer != otherText)
                    {
                        Logger.Debug("User does not want to report user. Cancelled Action.");
                    }
                    else
                    {
                        // The chosen button text is sent as the report reason; an empty Guid in
                        // return is treated as failure.
                        Guid ReportId = await App.dbConnectionManager.ReportContent("User", userId, answer);
                        if (ReportId == Guid.Empty)
                        {
                            Logger.Debug("Error appeared while reporting. No Report ID was returned from server.");
                            await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Leider ist bei der Meldung ein Fehler aufgetreten. Bitte probiere es später erneut.", "Fehler beim Speichern", "OK");
                        }
                        else
                        {
                            Logger.Debug("Comment reported successfully. Report ID is '" + ReportId.ToString() + "'.");
                            await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Wir haben deine Nachricht erhalten und werden uns darum kümmern.", "Melden war erfolgreich", "OK");
                        }
                    }
                }
                else if (answer == shareText)
                {
                    Logger.Debug("User wants to share current user profile.");
                    General.TrackEvent("Share Profile from other user");
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Diese Funktion ist noch nicht vorhanden.", "Kommt bald...", null);
                }
                else
                {
                    Logger.Debug("Nothing to do.");
                }
            }
            else
            {
                Logger.Debug("Show Infobox Server nicht erreichbar");
                General.TrackEvent("server not available");
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Da Du momentan nicht online bist, kannst Du zur Zeit die Funktion nicht nutzen!", "Server nicht erreichbar", "OK");
            }

            Logger.Debug("Other User Action tapped. -> End.");
        }

        /// <summary>
        /// Adds the next block to whichever list is visible. It then hides the button once the
        /// shown count reaches the list length.
        /// </summary>
        private void LoadMore_Clicked(object sender, EventArgs e)
        {
            Logger.Debug("LoadMore -> Start.");
            if (QuestionsCreatedSL.IsVisible)
            {
                Logger.Debug($"Add {LoadMoreIncreaseQuestions} more questions to currently {QuestionsShowing} displayed questions.");
                DisplayMoreQuestions();
                if (QuestionsShowing >= userQuestions.Count)
                {
                    Logger.Debug($"All {userQuestions.Count} questions are shown. Hide LoadMore-Button.");
                    LoadMore.IsVisible = false;
                }
            }
            else if (CommentsPostedSL.IsVisible)
            {
                Logger.Debug($"Add {LoadMoreIncreaseComments} more comments to currently {CommentsShowing} displayed comments.");
                DisplayMoreComments();
                if (CommentsShowing >= userComments.Count)
                {
                    Logger.Debug($"All {userComments.Count} comments are shown. Hide LoadMore-Button.");
                    LoadMore.IsVisible = false;
                }
            }
            Logger.Debug("LoadMore -> End.");
        }

        /// <summary>
        /// The first page of questions is built only the first time this tab opens. Later, only
        /// LoadMore visibility is recomputed, since the comments tab may have changed it.
        /// </summary>
        private void OnShowUserQuestions_Tapped(object sender, EventArgs e)
        {
            Logger.Debug("OnShowUserQuestions_Tapped -> Start.");
            if (QuestionsCreatedSL.IsVisible)
            {
                Logger.Debug("Questions are already displayed. Nothing to do.");
            }
            else
            {
                if (QuestionsShowing == 0)
                {
                    DisplayMoreQuestions();
                }
                else
                {
                    LoadMore.IsVisible = QuestionsShowing < userQuestions.Count;
                }
                // Only one of the two layouts is visible at a time, and the bold label marks the
                // active tab.
                QuestionsCreatedSL.IsVisible = true;
                CommentsPostedSL.IsVisible = false;

                Logger.Debug($"Stacklayout with Questions has {QuestionsCreatedSL.Children.Count} children.");

                QuestionsCreatedLabel.FontAttributes = FontAttributes.Bold;
                CommentsPostedLabel.FontAttributes = FontAttributes.None;

                // The settings button is shown when questions are hidden by the viewer's settings.
                ChangeSettings.IsVisible = !showQuestions;
            }

            Logger.Debug("OnShowUserQuestions_Tapped -> End.");
        }

        /// <summary>
        /// The counts and follower numbers are fetched again from the server each time the comments
        /// tab is opened.
        /// </summary>
        private async void OnShowUserComments_Tapped(object sender, EventArgs e)
        {
            Logger.Debug("OnShowUserComments_Tapped -> Start.");
            if (CommentsPostedSL.IsVisible)
            {
                Logger.Debug("Comments are already displayed. Nothing to do.");
            }
            else
            {
                await ShowUserCountsAsync();

                // Comments are built only if none are shown yet; otherwise the existing templates
                // are simply made visible.
                if (CommentsShowing == 0)
                {
                    DisplayMoreComments();
                }
                QuestionsCreatedSL.IsVisible = false;
                CommentsPostedSL.IsVisible = true;

                Logger.Debug($"Stacklayout with Comments has {CommentsPostedSL.Children.Count} children.");

                QuestionsCreatedLabel.FontAttributes = FontAttributes.None;
                CommentsPostedLabel.FontAttributes = FontAttributes.Bold;

                ChangeSettings.IsVisible = !showComments;
            }

            Logger.Debug("OnShowUserComments_Tapped -> End.");
        }

        /// <summary>
        /// Each of these three handlers only delegates to ChangeFollow or ChangeBlockUser with a
        /// fixed flag.
        /// </summary>
        private async void FollowUser_Clicked(object sender, EventArgs e)
        {
            Logger.Debug("FollowUser_Clicked -> Start.");
            await ChangeFollow(true);
            Logger.Debug("FollowUser -> End.");
        }

        private async void UnFollowUser_Clicked(object sender, EventArgs e)
        {
            Logger.Debug("UnFollowUser_Clicked -> Start.");
            await ChangeFollow(false);
            Logger.Debug("UnFollowUser -> End.");
        }

        private async void UnblockUser_Clicked(object sender, EventArgs e)
        {
            Logger.Debug("UnblockUser -> Start.");
            await ChangeBlockUser(false);
            Logger.Debug("UnblockUser -> End.");
        }

        /// <summary>
        /// Calls the block or unblock endpoint, then reloads the user and shows a result alert.
        /// Unlike ChangeFollow, it does not check connectivity itself; OnOtherUserActionPressed
        /// checks before calling it.
        /// </summary>
        private async Task ChangeBlockUser(bool blockUser)
        {
            Logger.Debug($"User: '{user.Name}'. Block: {blockUser}. ({userId}).");
            Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Aktualisierung wird durchgeführt...");
            bool isSuccessfull;

            if (blockUser)
            {
                isSuccessfull = await App.dbConnectionManager.BlockUserAsync(userId);
            } 
            else
            {
                isSuccessfull = await App.dbConnectionManager.UnblockUserAsync(userId);
            }

            if (isSuccessfull)
            {
                Logger.Debug("Action is successfull.");
                // The user is fetched again so isBlocked reflects the server, and resetting
                // BindingContext rebinds the XAML to the new record.
                user = await App.dbConnectionManager.RetrieveUserAsync(userId);
                BindingContext = user;

                Logger.Debug($"New block status: {user.isBlocked}.");

                // Setting these retrieval timestamps to MinDate makes the next table update fetch
                // questions, answers and friends as if never fetched.
                Settings.LastRetrievalQuestions = Settings.MinDate;
                Settings.LastRetrievalQuestionAnswers = Settings.MinDate;
                Settings.LastRetrievalFriends = Settings.MinDate;
                // Called without await, so the alert below does not wait for the table update.
                General.updateTablesSilentAsync(false);

                // The loading dialog is closed on both the success and failure paths before any
                // alert opens.
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();

                if (blockUser)
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Ab sofort werden dir keine Kommentare von diesem Benutzer mehr angezeigt.", "Benutzer geblockt.", "OK");
                }
                else
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Ab sofort werden dir Kommentare von diesem Benutzer wieder angezeigt.", "Benutzer entsperrt", "OK");
                }
            } 
            else
            {
                Logger.Debug("Block is NOT successfull.");
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();

                if (blockUser)
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Leider ist beim Blockieren des Benutzers ein Fehler aufgetreten. Bitte prüfe deine Netzverbindung und probiere es später erneut.", "Fehler", "OK");
                } 
                else
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Leider ist beim Aufheben der Benutzersperre ein Fehler aufgetreten. Bitte prüfe deine Netzverbindung und probiere es später erneut.", "Fehler", "OK");
                }
            }
        }

        /// <summary>
        /// Checks connectivity, calls follow or unfollow, and on success reloads the user and
        /// refreshes answers and ranking. On failure it only shows an error alert.
        /// </summary>
        private async Task ChangeFollow(bool followUser)
        {
            Logger.Debug($"User: '{user?.Name}'. Follow: {followUser}.");

            if (await ConnectivityCheck.CheckIfOnline())
            {
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Aktualisierung wird durchgeführt...");
                bool isSuccessfull;

                if (followUser)
                {
                    isSuccessfull = await App.dbConnectionManager.FollowUserAsync(userId);
                }
                else
                {
                    isSuccessfull = await App.dbConnectionManager.UnfollowUserAsync(userId);
                }

                if (isSuccessfull)
                {
                    Logger.Debug("Action was successfull.");
                    // The fresh record replaces the field and the binding context, so the follow
                    // state shown in bindings comes from the server.
                    user = await App.dbConnectionManager.GetUserAsync(userId, true);
                    BindingContext = user;

                    Logger.Debug($"New follow status: {user.isFollowed}.");

                    // The loading dialog is closed before the two follow-up retrievals, which are
                    // still awaited but run with no dialog shown.
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    await App.dbConnectionManager.RetrieveAllQuestionAnswersAsync();
                    await App.dbConnectionManager.RetrieveRankingAsync();
                }
                else
                {
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    Logger.Debug("Follow is NOT successfull.");

                    if (followUser)
                    {
                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Leider ist beim Abonnieren des Benutzers ein Fehler aufgetreten. Bitte prüfe deine Netzverbindung und probiere es später erneut.", "Fehler", "OK");
                    }
                    else
                    {
                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Leider ist beim Beenden des Abonnierens des Benutzers ein Fehler aufgetreten. Bitte prüfe deine Netzverbindung und probiere es später erneut.", "Fehler", "OK");
                    }
                }
            }
            else
            {
                Logger.Debug("Show Infobox Server nicht erreichbar");
                General.TrackEvent("server not available");
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Da Du momentan nicht online bist, kannst Du zur Zeit keine Aktualisierung durchgeführt werden!", "Server nicht erreichbar", "OK");
            }
        }

        /// <summary>
        /// When this modal page closes, OnAppearing runs again and reloads if the profile settings
        /// were changed there.
        /// </summary>
        private async void ChangeSettings_ClickedAsync(object sender, EventArgs e)
        {
            Logger.Debug("ChangeSettings.");
            await Navigation.PushModalAsync(new UserSettingsPage("Questions"));
        }

        /// <summary>
        /// Both follower handlers fetch the same combined list; only the first FollowersPage
        /// argument differs, false here and true in OnShowFollowersTapped.
        /// </summary>
        private async void OnShowFollowingTapped(object sender, EventArgs e)
        {
            Logger.Debug("Show Following Page.");
            var userFollowers = await App.dbConnectionManager.RetrieveFollowersFromOtherUserAsync(userId);
            await Navigation.PushModalAsync(new FollowersPage(false, userFollowers, user));
        }

        private async void OnShowFollowersTapped(object sender, EventArgs e)
        {
            Logger.Debug("Show Following Page.");
            var userFollowers = await App.dbConnectionManager.RetrieveFollowersFromOtherUserAsync(userId);
            await Navigation.PushModalAsync(new FollowersPage(true, userFollowers, user));
        }

        // --------------------------------------------------------------------
        // Loading data methods
        // --------------------------------------------------------------------

        /// <summary>
        /// Load data from specified selected user including questions and comments created by this user.
        /// </summary>
        /// <returns>Success of data retrieval.</returns>
        public async Task<bool> LoadDataForSelectedUser()
        {
            try
            {
                Logger.Debug(string.Format("Loading data for selected user '{0}' from server...", userId));
                UserDialogs.Instance.ShowLoading("Profil wird geladen");
                // This local shadows the field; the field is assigned only when the lookup returns
                // a user, so a failed lookup keeps any earlier user.
                User user = await App.dbConnectionManager.RetrieveUserAsync(userId);

                // The settings are cached here, and OnAppearing later compares against these
                // copies to decide whether to reload.
                this.showComments = ConfigValues.ShowCommentsInProfile();
                this.showQuestions = ConfigValues.ShowQuestionsInProfile();

                if (user != null)
                {
                    Logger.Info("User '" + user.Name + "' retrieved from server.");
                    this.user = user;
                    this.BindingContext = user;

                    // A null question count counts as zero and goes to the placeholder branch.
                    int questionsCreated = user.QuestionsCreated ?? 0;
                    if (questionsCreated > 0)
                    {
                        if (showQuestions)
                        {
                            // Questions are fetched at most once per page instance; reloads after
                            // a settings change reuse the stored list.
                            if (userQuestions == null)
                            {
                                Logger.Debug(string.Format("Get all {0} questions created by current user '{1}'.", user.QuestionsCreated, user.Name));
                                this.userQuestions = await App.dbConnectionManager.RetrieveAllQuestionsAsync(userId, Guid.Empty);
                                Logger.Debug(string.Format("Retrieved {0} questions created by user '{1}' from server.", userQuestions?.Count, userId));

                            }
                            else
                            {
                                Logger.Debug(string.Format("All {0} are already retrieved. No need to retrieve again.", userQuestions.Count));
                            }
                        }
                        else
                        {
                            Logger.Debug("User has selected not to show questions in profile.");
                            // When the settings now hide questions that were shown, the list is
                            // dropped and DisplayMoreQuestions replaces the templates with the
                            // settings placeholder.
                            if (QuestionsShowing > 0)
                            {
                                Logger.Debug(string.Format("Currently {0} questions are shown so clear display.", QuestionsShowing));
                                QuestionsCreatedSL.Children.Clear();
                                this.userQuestions = null;
                                DisplayMoreQuestions();
                            }
                        }
                    }
                    else
                    {
                        Logger.Debug("User did not create any questions so far. No need to retrieve.");
                        // With no questions, the layout is cleared so DisplayMoreQuestions takes
                        // its empty-layout branch and adds the placeholder.
                        QuestionsCreatedSL.Children.Clear();
                        DisplayMoreQuestions();
                    }

                    // Change bindings in case there are no questions to display
                    if ((userQuestions == null || userQuestions?.Count == 0) && (userComments?.Count > 0))
                    {
                        QuestionsCreatedSL.IsVisible = false;
                        CommentsPostedSL.IsVisible = true;
                        QuestionsCreatedLabel.FontAttributes = FontAttributes.None;
                        CommentsPostedLabel.FontAttributes = FontAttributes.Bold;
                    }
                }
                else
                {
                    Logger.Warn("Could not find any information about user '" + Settings.UserGUID.ToString() + "'.");
                }

                // Fills whichever list is visible. A repeated placeholder call changes nothing,
                // because the layout is no longer empty and the cached flag already matches.
                if (QuestionsCreatedSL.IsVisible)
                {
                    DisplayMoreQuestions();
                }
                else
                {
                    DisplayMoreComments();
                }
                // The dialog is closed before returning true, including when no user was found.
                UserDialogs.Instance.HideLoading();
                return true;
            }
            catch (Exception)
            {
                // The loading dialog is closed before an exception is rethrown.
                UserDialogs.Instance.HideLoading();
                throw;
            }
        }

        /// <summary>
        /// Load data from server for the selected user. This is used in frequent updates and
        /// it is simplified as not all data is reloaded. This method is to retrieve specific
        /// information that can be changed. Other information should be retrieved from the server
        /// if it is loaded the first time only.
        /// </summary>
        public async Task LoadDataUpdatesForSelectedUser()
        {
            // Fetches comments or shows the comment placeholder. It reads the user field, so it
            // must run after LoadDataForSelectedUser has set it.
            try
            {
                // A null comment count compares as false and goes to the placeholder branch.
                if (user.CommentsPosted > 0)
                {
                    // The loading dialog opens only in this branch, but the HideLoading call below
                    // runs on every path.
                    UserDialogs.Instance.ShowLoading("Kommentare werden geladen");

                    if (showComments)
                    {
                        // Comments are fetched at most once per page instance and reused on later
                        // reloads.
                        if (userComments == null)
                        {
                            Logger.Debug(string.Format("Get all {0} comments posted by current user '{1}'.", user.CommentsPosted, user.Name));
                            this.userComments = await App.dbConnectionManager.RetrieveAllQuestionCommentsFromUserAsync(userId);
                            Logger.Debug(string.Format("Retrieved {0} comments posted by user '{1}' from server.", userComments?.Count, userId));
                        }
                        else
                        {
                            Logger.Debug(string.Format("Already retrieved {0} comments from server for current user. No need to retrieve again.", userComments.Count));
                        }
                    }
                    else
                    {
                        Logger.Debug("User has selected not to show comments in profile.");
                        // When the settings now hide comments that were shown, the list is dropped
                        // and the settings placeholder replaces the templates.
                        if (CommentsShowing > 0)
                        {
                            Logger.Debug(string.Format("Currently {0} comments are shown so clear display.", CommentsShowing));
                            CommentsPostedSL.Children.Clear();
                            this.userComments = null;
                            DisplayMoreComments();
                        }
                    }
                }
                else
                {
                    Logger.Debug("User did not post any comments yet. No need to retrieve.");
                    // Clearing the layout lets DisplayMoreComments add the placeholder through its
                    // empty-layout branch.
                    CommentsPostedSL.Children.Clear();
                    DisplayMoreComments();
                }
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception)
            {
                // The loading dialog is closed before an exception is rethrown.
                UserDialogs.Instance.HideLoading();
                throw;
            }
        }
    }
}
