/*
 * Shows one user's created questions and posted comments in two switchable sections of a modal
 * page, and fills each section in slices behind a load-more button. When the page appears and the
 * device is online, the user and both lists are fetched from the server. They are fetched again
 * only if no user is loaded yet or the cached visibility flags no longer match the current config
 * values; when offline, the page closes and shows an alert. The two DisplayMore methods share the
 * lists, counters and cached flags with the tap and button handlers. Each one either appends the
 * next slice of templates or, when its list is null, replaces the section with a placeholder label
 * and resets its counter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using LanneVia.Data;
using LanneVia.Helpers;
using LanneVia.Views.Templates;
using NLog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.UserProfile {

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OwnQuestionsAndCommentsPage : ContentPage {

        readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Stays null until a server lookup succeeds, and OnAppearing treats null as the signal to
        /// load.
        /// </summary>
        private User user;
        /// <summary>
        /// Set once in the constructor and used for every server request, so the page always shows
        /// the same user.
        /// </summary>
        private Guid userId;
        /// <summary>
        /// Copy of the config value taken when the data was loaded; a mismatch with the current
        /// config forces a reload and a rebuild of the placeholder.
        /// </summary>
        private bool showComments;
        private bool showQuestions;

        /// <summary>
        /// Null means either not fetched yet or hidden by settings; DisplayMoreQuestions shows a
        /// placeholder label in that case.
        /// </summary>
        private List<Questions> userQuestions;
        private List<QuestionCommentsFromUser> userComments;

        /// <summary>
        /// Slice sizes for paging. For example, with 10 questions the counter goes 0, 4, 8, 10, and
        /// the load-more button is hidden at 10.
        /// </summary>
        private readonly int LoadMoreIncreaseQuestions = 4;
        private readonly int LoadMoreIncreaseComments = 6;
        /// <summary>
        /// Number of items already rendered, which is also the index of the next item to append; 0
        /// means the section still holds no templates.
        /// </summary>
        private int QuestionsShowing;
        private int CommentsShowing;

        public OwnQuestionsAndCommentsPage(Guid selectedUserId) {

            InitializeComponent();

            userId = selectedUserId;

        }

        /// <summary>
        /// async void, because the framework calls this override without awaiting it; exceptions
        /// after the first await are not returned to any caller.
        /// </summary>
        protected override async void OnAppearing() {

            Logger.Debug("OnAppearing OwnQuestionsAndCommentsPage -> Start.");
            base.OnAppearing();

            if (await ConnectivityCheck.CheckIfOnline()) {

                // Reloads on the first appearance, or after a settings change, for example when
                // the user comes back from the page that ChangeSettings opens.
                if (user == null || showQuestions != ConfigValues.ShowQuestionsInProfile() || showComments != ConfigValues.ShowCommentsInProfile()) {

                    // IsBusy is true only while SetValuesForUnknownUser runs.
                    IsBusy = true;
                    Logger.Debug("Retrieving user data from server.");

                    await SetValuesForUnknownUser();

                    IsBusy = false;
                }

                // The main layout is revealed whether or not a reload happened, so a cached result
                // is shown straight away.
                LoadingStackLayout.IsVisible = false;
                MainStackLayout.IsVisible = true;

            } else {

                // The modal is closed before the alert is awaited, so the alert appears over the
                // previous page.
                await Navigation.PopModalAsync();

                Logger.Debug("Show Infobox Server nicht erreichbar");
                General.TrackEvent("server not available");

                await UserDialogs.Instance.AlertAsync("Da Du momentan nicht online bist, kannst Du nicht auf das Benutzerprofil zugreifen!",
                                                      "Server nicht erreichbar",
                                                      "OK");

            }

            Logger.Debug("OnAppearing OtherUserPage -> End.");
        }

        public async void OnHeaderBackImagePressed(object sender, EventArgs e) {

            Logger.Debug("Close OwnQuestionsAndCommentsPage.");
            await Navigation.PopModalAsync();

        }

        /// <summary>
        /// Switches to the questions section; the first switch renders the first slice if nothing
        /// has been rendered yet.
        /// </summary>
        private void OnShowUserQuestions_Tapped(object sender, EventArgs e) {

            Logger.Debug("OnShowUserQuestions_Tapped -> Start.");

            if (QuestionsCreatedSL.IsVisible) {
                Logger.Debug("Questions are already displayed. Nothing to do.");
            } else {

                if (QuestionsShowing == 0) {
                    DisplayMoreQuestions();
                }

                QuestionsCreatedSL.IsVisible = true;
                CommentsPostedSL.IsVisible = false;

                Logger.Debug($"Stacklayout with Questions has {QuestionsCreatedSL.Children.Count} children.");

                QuestionsCreatedLabel.FontAttributes = FontAttributes.Bold;
                CommentsPostedLabel.FontAttributes = FontAttributes.None;

                // The settings button is offered only when questions are hidden by the user's own
                // setting.
                ChangeSettings.IsVisible = !showQuestions;
                // The short-circuit keeps userQuestions from being read when nothing is shown,
                // which also covers the case where it is null.
                LoadMore.IsVisible = QuestionsShowing != 0 && QuestionsShowing < userQuestions.Count;
            }

            Logger.Debug("OnShowUserQuestions_Tapped -> End.");
        }

        /// <summary>
        /// Mirrors the questions handler for the comments section but leaves the load-more button
        /// unchanged, unless DisplayMoreComments runs and sets it.
        /// </summary>
        private void OnShowUserComments_Tapped(object sender, EventArgs e) {

            Logger.Debug("OnShowUserComments_Tapped -> Start.");

            if (CommentsPostedSL.IsVisible) {
                Logger.Debug("Comments are already displayed. Nothing to do.");
            } else {

                if (CommentsShowing == 0) {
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
        /// Pages only the section that is currently visible; if neither section is visible, it does
        /// nothing.
        /// </summary>
        private void LoadMore_Clicked(object sender, EventArgs e) {

            Logger.Debug("LoadMore -> Start.");

            if (QuestionsCreatedSL.IsVisible) {
                
                Logger.Debug($"Add {LoadMoreIncreaseQuestions} more questions to currently {QuestionsShowing} displayed questions.");
                DisplayMoreQuestions();

                // After the append, QuestionsShowing is clamped to the count, so reaching the end
                // hides the button.
                if (QuestionsShowing >= userQuestions.Count) {
                    Logger.Debug($"All {userQuestions.Count} questions are shown. Hide LoadMore-Button.");
                    LoadMore.IsVisible = false;
                }

            } else if (CommentsPostedSL.IsVisible) {
                
                Logger.Debug($"Add {LoadMoreIncreaseComments} more comments to currently {CommentsShowing} displayed comments.");
                DisplayMoreComments();

                if (CommentsShowing >= userComments.Count) {
                    Logger.Debug($"All {userComments.Count} comments are shown. Hide LoadMore-Button.");
                    LoadMore.IsVisible = false;
                }

            }

            Logger.Debug("LoadMore -> End.");
        }

        /// <summary>
        /// Fetches the user and, as needed, the question and comment lists, then renders the
        /// visible section. It returns true whenever it completes, and the loading dialog is hidden
        /// only on that normal path.
        /// </summary>
        public async Task<bool> SetValuesForUnknownUser() {

            Logger.Debug($"Loading data for selected user '{this.userId}' from server...");
            UserDialogs.Instance.ShowLoading("Fragen und Kommentare werden geladen");

            User serverUser = await App.dbConnectionManager.RetrieveUserAsync(userId);

            // The flags are cached before branching, so OnAppearing can later tell whether the
            // config has changed since this load.
            showComments = ConfigValues.ShowCommentsInProfile();
            showQuestions = ConfigValues.ShowQuestionsInProfile();

            if (serverUser != null) {

                Logger.Info($"User '{serverUser.Name}' retrieved from server.");
                user = serverUser;

                BindingContext = serverUser;

                // QuestionsCreated is the server's count. The list itself is fetched only when the
                // count is positive and the user allows questions in the profile.
                if (serverUser.QuestionsCreated > 0) {

                    if (showQuestions) {

                        // An existing list is reused, so on a later reload triggered by the other
                        // flag the questions are not fetched again.
                        if (userQuestions == null) {

                            Logger.Debug($"Get all {serverUser.QuestionsCreated} questions created by current user '{serverUser.Name}'.");
                            userQuestions = await App.dbConnectionManager.RetrieveAllQuestionsAsync(userId, Guid.Empty);

                            Logger.Debug($"Retrieved {userQuestions?.Count} questions created by user '{userId}' from server.");

                        } else {
                            Logger.Debug($"All {userQuestions.Count} are already retrieved. No need to retrieve again.");
                        }

                    } else {

                        Logger.Debug("User has selected not to show questions in profile.");
                        // Questions were rendered under the old setting, so they are cleared and
                        // the list is dropped. DisplayMoreQuestions then sees null plus the
                        // changed flag and puts in the "disabled" placeholder.
                        if (QuestionsShowing > 0) {
                            Logger.Debug($"Currently {QuestionsShowing} questions are shown so clear display.");

                            QuestionsCreatedSL.Children.Clear();
                            userQuestions = null;
                            DisplayMoreQuestions();
                        }

                    }

                } else {
                    // The children are cleared first, so DisplayMoreQuestions sees an empty
                    // section and puts in the "no questions" placeholder.
                    Logger.Debug("User did not create any questions so far. No need to retrieve.");
                    QuestionsCreatedSL.Children.Clear();
                    DisplayMoreQuestions();
                }

                // Same decisions as for questions, using CommentsPosted and the comment flag.
                if (serverUser.CommentsPosted > 0) {

                    if (showComments) {

                        if (userComments == null) {

                            Logger.Debug($"Get all {serverUser.CommentsPosted} comments posted by current user '{serverUser.Name}'.");
                            userComments = await App.dbConnectionManager.RetrieveAllQuestionCommentsFromUserAsync(userId);

                            Logger.Debug($"Retrieved {userComments?.Count} comments posted by user '{userId}' from server.");

                        } else {
                            Logger.Debug($"Already retrieved {userComments.Count} comments from server for current user. No need to retrieve again.");
                        }

                    } else {

                        Logger.Debug("User has selected not to show comments in profile.");
                        if (CommentsShowing > 0) {
                            Logger.Debug($"Currently {CommentsShowing} comments are shown so clear display.");

                            CommentsPostedSL.Children.Clear();
                            userComments = null;
                            DisplayMoreComments();
                        }

                    }

                } else {
                    Logger.Debug("User did not post any comments yet. No need to retrieve.");
                    CommentsPostedSL.Children.Clear();
                    DisplayMoreComments();
                }

                // If there is nothing to show under questions but comments exist, the page opens
                // on the comments section instead.
                if ((userQuestions == null || userQuestions?.Count == 0) &&
                    userComments?.Count > 0) {

                    QuestionsCreatedSL.IsVisible = false;
                    CommentsPostedSL.IsVisible = true;

                    QuestionsCreatedLabel.FontAttributes = FontAttributes.None;
                    CommentsPostedLabel.FontAttributes = FontAttributes.Bold;

                }

            } else {
                // This logs Settings.UserGUID, not the requested userId.
                Logger.Warn($"Could not find any information about user '{Settings.UserGUID}'.");
            }

            // Renders the first slice of the visible section. If the section was already filled,
            // this appends one more slice.
            if (QuestionsCreatedSL.IsVisible) {
                DisplayMoreQuestions();
            } else {
                DisplayMoreComments();
            }

            UserDialogs.Instance.HideLoading();

            return true;

        }

        /// <summary>
        /// Appends the next slice of question templates, or shows a placeholder when the list is
        /// null. It ends by setting the visibility of the settings and load-more buttons from the
        /// resulting state.
        /// </summary>
        private void DisplayMoreQuestions() {

            if (userQuestions != null) {

                if (QuestionsShowing == userQuestions?.Count) {

                    Logger.Debug($"Already showing all {userQuestions.Count} user questions so nothing to add.");

                } else {

                    // Example: 4 shown out of 6 gives 8, which is clamped to 6, so only two
                    // templates are added.
                    int lastQuestionToDisplay = QuestionsShowing + LoadMoreIncreaseQuestions;
                    if (lastQuestionToDisplay > userQuestions.Count) {
                        lastQuestionToDisplay = userQuestions.Count;
                    }

                    // Starting from zero removes any placeholder label before the first real
                    // templates are added.
                    if (QuestionsShowing == 0) {
                        QuestionsCreatedSL.Children.Clear();
                        ChangeSettings.IsVisible = false;
                    }

                    for (int i = QuestionsShowing; i < lastQuestionToDisplay; i++) {

                        // Each template receives the whole list as well as its own item, which is
                        // bound as the context.
                        UserProfileCreatedQuestionsTemplate createdQuestionsTemplate = new UserProfileCreatedQuestionsTemplate(userQuestions);
                        createdQuestionsTemplate.BindingContext = userQuestions[i];
                        QuestionsCreatedSL.Children.Add(createdQuestionsTemplate);
                    }
                    QuestionsShowing = lastQuestionToDisplay;
                    Logger.Debug($"Now showing {QuestionsShowing} user questions.");
                }

            } else if (QuestionsCreatedSL.Children.Count == 0 || showQuestions != ConfigValues.ShowQuestionsInProfile()) {

                // Need to reload display of questions
                showQuestions = ConfigValues.ShowQuestionsInProfile();
                Label label = new Label {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    Margin = new Thickness(10),
                    TextColor = (Color)Application.Current.Resources["AppSecondTextColor"],
                    HorizontalTextAlignment = TextAlignment.Center
                };

                if (showQuestions) {
                    // When the setting allows questions but no user is loaded, the label keeps no
                    // text.
                    if (user != null) {
                        label.Text = user.Name + " hat bislang noch keine Fragen erstellt.";
                    }
                } else {
                    label.Text = "Du hast in deinen Einstellungen das Anzeigen der Fragen deaktiviert.";
                }

                QuestionsCreatedSL.Children.Clear();
                QuestionsCreatedSL.Children.Add(label);

                // Resetting the counter to 0 makes the load-more check below skip reading the null
                // list.
                userQuestions = null;
                QuestionsShowing = 0;
            }

            ChangeSettings.IsVisible = !showQuestions;
            LoadMore.IsVisible = QuestionsShowing != 0 && QuestionsShowing < userQuestions.Count;

        }

        /// <summary>
        /// Same paging and placeholder logic as DisplayMoreQuestions, applied to comments with a
        /// slice size of 6.
        /// </summary>
        private void DisplayMoreComments() {

            if (userComments != null) {

                if (CommentsShowing == userComments?.Count) {
                    Logger.Debug($"Already showing all {userComments.Count} user comments so nothing to add.");
                } else {

                    // Example: with 14 comments the counter goes 0, 6, 12, 14.
                    int lastCommentToDisplay = CommentsShowing + LoadMoreIncreaseComments;
                    if (lastCommentToDisplay > userComments.Count) {
                        lastCommentToDisplay = userComments.Count;
                    }

                    if (CommentsShowing == 0) {
                        CommentsPostedSL.Children.Clear();
                        ChangeSettings.IsVisible = false;
                    }

                    for (int i = CommentsShowing; i < lastCommentToDisplay; i++) {

                        UserProfileCreatedCommentsTemplate createdCommentsTemplate = new UserProfileCreatedCommentsTemplate();
                        createdCommentsTemplate.BindingContext = userComments[i];
                        CommentsPostedSL.Children.Add(createdCommentsTemplate);
                    }
                    CommentsShowing = lastCommentToDisplay;
                    Logger.Debug($"Now showing {CommentsShowing} user comments.");
                }

            } else if (CommentsPostedSL.Children.Count == 0 || showComments != ConfigValues.ShowCommentsInProfile()) {

                // Need to reload display of comments
                showComments = ConfigValues.ShowCommentsInProfile();
                Label label = new Label {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    Margin = new Thickness(10),
                    TextColor = (Color)Application.Current.Resources["AppSecondTextColor"],
                    HorizontalTextAlignment = TextAlignment.Center
                };

                if (showComments) {
                    if (user != null) {
                        label.Text = user.Name + " hat bislang noch keine Kommentare geschrieben.";
                    }
                } else {
                    label.Text = "Du hast in deinen Einstellungen das Anzeigen der Kommentare deaktiviert.";
                }

                CommentsPostedSL.Children.Clear();
                CommentsPostedSL.Children.Add(label);

                // The list is dropped and the counter reset, so a later display starts over with a
                // clean section.
                userComments = null;
                CommentsShowing = 0;
            }

            ChangeSettings.IsVisible = !showComments;
            LoadMore.IsVisible = CommentsShowing != 0 && CommentsShowing < userComments.Count;

        }

        /// <summary>
        /// Opens the settings page modally. Changes made there are detected the next time
        /// OnAppearing runs and compares the cached flags.
        /// </summary>
        async void ChangeSettings_ClickedAsync(object sender, EventArgs e) {

            Logger.Debug("ChangeSettings.");
            await Navigation.PushModalAsync(new UserSettingsPage("Questions"));

        }

    }
}
