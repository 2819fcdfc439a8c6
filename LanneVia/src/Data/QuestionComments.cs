using LanneVia.Helpers;
using LanneVia.Views;
using SQLite;
using System;
using Xamarin.Forms;
using NLog;
using Acr.UserDialogs;

namespace LanneVia.Data
{
    /// <summary>
    /// Local DB table for comments.
    /// </summary>
    [Table("questioncomments")]
    public class QuestionComments
    {
        #region Fields

        /// <summary>
        /// Logger.
        /// </summary>
        private readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        #endregion


        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public QuestionComments()
        {
            // Reply to comment.
            this.SwipeToRightCommand = new Command(
                execute: (id) =>
                {
                    // The command parameter must be the comment Guid; OnReplySwiped casts it.
                    this.OnReplySwiped(id);
                });

            // Report comment.
            this.SwipeToLeftCommand = new Command(
                execute: (id) =>
                {
                    // Same Guid requirement as the reply command.
                    this.OnReportSwiped(id);
                });
        }

        #endregion


        #region Database fields

        /// <summary>
        /// ID of this comment's question.
        /// </summary>
        public Guid QuestionID { get; set; }

        /// <summary>
        /// ID of the user how wrote this comment.
        /// </summary>
        public Guid UserID { get; set; }

        /// <summary>
        /// URL of the picture from this comment's author.
        /// </summary>
        public string UserImageUrl { get; set; }

        /// <summary>
        /// Name of the user how wrote this comment.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Guid of the comment.
        /// </summary>
        [PrimaryKey]
        public Guid CommentID { get; set; }

        /// <summary>
        /// Null, if this comment is a normal comment. Could contain the
        /// parent comment if this comment is an answer.
        /// </summary>
        public Guid? ParentCommentID { get; set; }

        /// <summary>
        /// Comment from answer.
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// Number of Likes.
        /// </summary>
        public int Likes { get; set; }

        /// <summary>
        /// Number of Excited.
        /// </summary>
        public int Excited { get; set; }

        /// <summary>
        /// Number of Dislikes.
        /// </summary>
        public int Dislikes { get; set; }

        /// <summary>
        /// Number of Laughings.
        /// </summary>
        public int Laughing { get; set; }

        /// <summary>
        /// Number of Angry.
        /// </summary>
        public int Angry { get; set; }

        /// <summary>
        /// Number of Boreds.
        /// </summary>
        public int Bored { get; set; }

        /// <summary>
        /// The reaction I show. 'Like', null etc.
        /// </summary>
        public string MyReaction { get; set; }

        /// <summary>
        /// Date when the comment was created.
        /// </summary>
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// CommentHTML if sent as HTML comment to the server, otherwise the comment.
        /// </summary>
        public string CommentHTML { get; set; }

        /// <summary>
        /// If user edited the current comment, this is the edited text.
        /// </summary>
        public string EditedText { get; set; }

        /// <summary>
        /// Null is no one verified this comment or contains the name of the person which verified this comment.
        /// </summary>
        public string Verified { get; set; }

        #endregion


        #region Display properties

        /// <summary>
        /// Returns the user image URL or the default value.
        /// </summary>
        [Ignore]
        public string UserImageUrlDisplay
        {
            get
            {
                string path = "usericon.png";

                if (!string.IsNullOrWhiteSpace(this.UserImageUrl))
                {
                    path = this.UserImageUrl;
                }

                return path;
            }
        }

        /// <summary>
        /// True of this comment doesn't have a parent comment (is a root comment).
        /// </summary>
        [Ignore]
        public bool IsRootComment
        {
            get
            {
                // If ParentCommentID is null, the comment is a root comment. Otherwise, it is an
                // answer to another comment.
                return (this.ParentCommentID == null);
            }
        }

        /// <summary>
        /// Title of the question including this comment.
        /// </summary>
        [Ignore]
        public string QuestionTitle
        {
            get
            {
                // Every read queries the database, so binding this in a list costs one lookup per
                // row.
                Questions question = App.dbConnectionManager.GetQuestion(this.QuestionID);

                if (question == null)
                {
                    return string.Empty;
                }

                return question.Question;
            }
        }

        /// <summary>
        /// Return the type of the question including this comment.
        /// </summary>
        [Ignore]
        public string QuestionType
        {
            get
            {
                Questions question = App.dbConnectionManager.GetQuestion(this.QuestionID);

                if (question == null)
                {
                    return string.Empty;
                }

                return question.QuestionType;
            }
        }

        /// <summary>
        /// Visible for members if type is not support chat, and always for group chats.
        /// </summary>
        [Ignore]
        public bool ShowReportIcon
        {
            get
            {
                // && binds tighter than ||, so group chats always show the icon, and other types
                // need membership and must not be support chats.
                return (Settings.IsLanneViaMember && this.QuestionType != "Support-Chat" || this.QuestionType == "Group-Chat");
            }
        }

        /// <summary>
        /// Marked as answer, visible if type is not support chat.
        /// </summary>
        [Ignore]
        public bool ShowAnswerIcon
        {
            get
            {
                return this.QuestionType != "Support-Chat";
            }
        }

        /// <summary>
        /// Gets the username or a default value as name for this comment.
        /// </summary>
        [Ignore]
        private string DisplayName
        {
            get
            {
                string username = "Fan";

                if (!String.IsNullOrWhiteSpace(this.UserName))
                {
                    username = this.UserName;
                }

                return username;
            }
        }

        /// <summary>
        /// Formatted for the categories page.
        /// </summary>
        [Ignore]
        public FormattedString CommentDisplayBlock
        {
            get
            {
                var formatted_string = new FormattedString
                {
                    Spans = {
                        new Span { Text = DisplayName + ": ", FontAttributes = FontAttributes.Bold, FontSize = 12 },
                        new Span { Text = Comment, FontSize = 12 },
                    }
                };

                return formatted_string;
            }
        }

        /// <summary>
        /// Formatted for the comments page.
        /// </summary>
        [Ignore]
        public FormattedString CommentDisplayBlockLarge
        {
            get
            {
                var formatted_string = new FormattedString
                {
                    Spans = {
                        new Span { Text = DisplayName + ": ", FontAttributes = FontAttributes.Bold, FontSize = 16, TextColor = (Color)Xamarin.Forms.Application.Current.Resources["CommentsPageTextColor"] },
                        new Span { Text = Comment, FontSize = 16, TextColor = (Color)Xamarin.Forms.Application.Current.Resources["CommentsPageTextColor"] },
                    }
                };

                return formatted_string;
            }
        }

        /// <summary>
        /// Formatted for the comments page.
        /// </summary>
        [Ignore]
        public string CommentDisplayBlockLargeHTML
        {
            get
            {
                // An empty CommentHTML falls back to the plain Comment; DisplayName is inserted
                // without HTML escaping.
                return "<b>" + DisplayName + ":</b> " + ((String.IsNullOrEmpty(this.CommentHTML)) ? this.Comment : this.CommentHTML);
            }
        }

        /// <summary>
        /// Returns true if the author of this comment is not blocked.
        /// </summary>
        [Ignore]
        public bool NotWrittenByABlockedUser
        {
            get
            {
                return !App.dbConnectionManager.IsUserBlocked(this.UserID);
            }
        }

        /// <summary>
        /// True, if this comment has an author and the user is not blocked.
        /// </summary>
        [Ignore]
        public bool ShowReplyAndReportIcons
        {
            get
            {
                // Guid.Empty marks a comment without an author, which gets neither action.
                return (this.UserID != Guid.Empty && !App.dbConnectionManager.IsUserBlocked(this.UserID));
            }
        }

        /// <summary>
        /// Show if comment is posted by current user.
        /// </summary>
        [Ignore]
        public bool ShowEdit
        {
            get
            {
                // Only the single comment whose ID is stored in PostedCommentID can be edited.
                return (this.CommentID == Settings.PostedCommentID);
            }
        }

        /// <summary>
        /// Show if comment is not posted by current user.
        /// </summary>
        [Ignore]
        public bool ShowReport
        {
            get
            {
                // Comments by the current user cannot be reported.
                return (this.UserID != Settings.UserGUID);
            }
        }

        /// <summary>
        /// Command for swiping to the right to start a reply.
        /// </summary>
        [Ignore]
        public Command SwipeToRightCommand { set; get; }

        /// <summary>
        /// Command for swiping to the left to report a comment.
        /// </summary>
        [Ignore]
        public Command SwipeToLeftCommand { set; get; }

        #endregion


        #region Event handlers

        /// <summary>
        /// Show reply view.
        /// </summary>
        private async void OnReplySwiped(System.Object obj)
        {
            // async void: exceptions never reach the caller, so everything is caught and logged
            // here.
            try
            {
                Logger.Debug("Reply swipped.");

                // The cast throws if the parameter is not a boxed Guid; the catch logs it.
                ReplyPage replyPopup = new ReplyPage((Guid)obj);

                // Show the reply popup.
                await App.Current.MainPage.Navigation.PushModalAsync(replyPopup);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error opening swiped Reply");
            }
        }

        /// <summary>
        /// Report a comment to the server.
        /// </summary>
        private async void OnReportSwiped(System.Object obj)
        {
            try
            {
                // Throws if the parameter is not a Guid; the catch below only logs it.
                Guid CommentID = (Guid)obj;

                string cancelText = "Abbrechen";
                string spamText = "Spam oder Betrug";
                string abusiveText = "Missbräuchlicher Inhalt";
                string inappropriateText = "Unangemessener Inhalt";

                var result = await UserDialogs.Instance.ActionSheetAsync(
                    title: "Warum meldest du diesen Kommentar?",
                    cancel: cancelText,
                    destructive: null,
                    cancelToken: null,
                    buttons: new string[]
                    {
                        spamText,
                        abusiveText,
                        inappropriateText
                    });

                // The result is the button text, so the mapping below compares against the same
                // German strings.
                Logger.Debug("Selected reason: '" + result + "'.");

                string reason;

                // Maps display labels to the fixed reason codes sent to the server.
                if  (result == spamText)
                {
                    reason = "Spam";
                }
                else if(result == abusiveText)
                {
                    reason = "Abusive";
                }
                else if (result == inappropriateText)
                {
                    reason = "Inappropriate";
                }
                else
                {
                    // Cancel or any unmatched result ends up here and nothing is sent.
                    reason = string.Empty;
                }

                if(string.IsNullOrEmpty(reason))
                {
                    Logger.Debug("Nothing to do.");
                    return;
                }

                // Send the report to the server.
                Guid ReportID = await App.dbConnectionManager.ReportContent("Comment", CommentID, reason);

                // An empty Guid is the only failure signal; the user sees an error and may retry.
                if(ReportID == Guid.Empty)
                {
                    this.Logger.Warn("Error appeared while reporting. No Report ID was returned from server.");

                    await UserDialogs.Instance.AlertAsync(
                        message: "Leider ist bei der Meldung ein Fehler aufgetreten. Bitte probiere es später erneut.",
                        title: "Fehler beim Speichern",
                        okText: "OK");

                    return;
                }

                this.Logger.Info("Comment reported successfully. Report ID is '" + ReportID.ToString() + "'.");

                await UserDialogs.Instance.AlertAsync(
                    message: "für deine Unterstützung!",
                    title: "Danke ...",
                    okText: "Gern geschehen");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error saving report");
            }
        }

        #endregion
    }
}
