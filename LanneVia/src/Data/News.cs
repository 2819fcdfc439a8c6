/*
 * News is a SQLite row for one entry in the user's news feed. Its stored fields describe the
 * event: a type string, the sender, a question, a comment, free text and a date. Its [Ignore]
 * properties turn those fields into UI values. NewsDisplayBlock and IconSource both switch on
 * NewsType, one to build German-language text spans and one to pick an image name from
 * Application.Current.Resources, so the app's resource dictionary must hold every key they read.
 * Id joins the key fields, and Equals and GetHashCode both rely on it, so entries that differ only
 * in type or text count as the same entry.
 */
using LanneVia.Converters;
using LanneVia.Helpers;
using SQLite;
using System;
using System.Text;
using Xamarin.Forms;

namespace LanneVia.Data
{
    /// <summary>
    /// Public - news to display to the user.
    /// </summary>
    [Table("news")]
    public class News
    {
        #region Database fields.

        /// <summary>
        /// New question: 'NewQuestion'.
        /// Reply: (someone replied to one of my comments): 'ReplyToMyComment'
        /// Tagged (someone tagged me in a comment): 'TaggedInComment'
        /// Follower (someone is following me): 'NewFollower'
        /// Reaction (new like, dislike, etc. on my comment or answer): 'Reactions'
        /// New Statistics for my question (when the question or the first k hours are over): 'QuestionExpired'
        /// New Answers for a question (manual): 'NewQuestionAnswers'
        /// </summary>
        public string NewsType { get; set; }

        /// <summary>
        /// Text for 'Reactions'
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// User ID of the sender ('NewFollower', 'NewQuestion', 'ReplyToMyComment', 'Reactions')
        /// </summary>
        public Guid UserID { get; set; }

        /// <summary>
        /// User name of the sender ('NewFollower', 'NewQuestion', 'ReplyToMyComment', 'Reactions')
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Question ID ('NewQuestion', 'QuestionExpired', 'ReplyToMyComment', 'Reactions')
        /// </summary>
        public Guid? QuestionID { get; set; }

        /// <summary>
        /// Question ('NewQuestion', 'QuestionExpired', 'Reactions')
        /// </summary>
        public string Question { get; set; }

        /// <summary>
        /// Comment ID ('ReplyToMyComment', 'Reactions')
        /// </summary>
        public Guid? CommentID { get; set; }

        /// <summary>
        /// Comment ('ReplyToMyComment', 'Reactions')
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// Read only through UserImageURL, which swaps in the bundled default icon when this is
        /// null or empty.
        /// </summary>
        public string UserImageFilename { get; set; }

        /// <summary>
        /// Timestamp of the event; it is part of Id, so two events from the same sender about the
        /// same question and comment stay distinct when their dates differ.
        /// </summary>
        public DateTime ActionDate { get; set; }

        #endregion


        #region Display information

        /// <summary>
        /// Id of this database field. Consists of all fields to make the ID unique.
        /// </summary>
        [Ignore]
        public string Id
        {
            get
            {
                // The four parts are joined with no separator, and a null Guid? turns into an
                // empty string. For example, a follower entry with no question or comment yields
                // the 36-character user GUID directly followed by the date text. The result is
                // rebuilt on every read.
                return UserID.ToString() + QuestionID.ToString() + CommentID.ToString() + ActionDate.ToString();
            }
        }

        /// <summary>
        /// True, if this news messages is already tapped by the user.
        /// </summary>
        [Ignore]
        public bool IsTapped { get; set; }

        /// <summary>
        /// UserImageFilename or the default pic.
        /// </summary>
        [Ignore]
        public string UserImageURL
        {
            get
            {
                // Default image name, returned when no filename is stored.
                string itemURL = "usericon.png";

                // Only null or "" fall back to the default; a whitespace-only filename is returned
                // unchanged.
                if (!string.IsNullOrEmpty(UserImageFilename))
                {
                    itemURL = UserImageFilename;
                }

                return itemURL;
            }
        }

        /// <summary>
        /// Username or the default name.
        /// </summary>
        [Ignore]
        public string DisplayName
        {
            get
            {
                // Fallback name shown when the sender has no usable name.
                string username = "Fan";

                // Whitespace-only names count as missing here. Only the QuestionAnswered case uses
                // DisplayName; the other sender-based cases put Username into the span directly,
                // so they get no fallback.
                if(!string.IsNullOrWhiteSpace(Username))
                {
                    username = Username;
                }

                return username;
            }
        }

        /// <summary>
        /// Text to display for this news element.
        /// </summary>
        [Ignore]
        public FormattedString NewsDisplayBlock
        {
            get
            {
                // A new FormattedString is built on every read, so each binding gets its own span
                // list and nothing is cached between reads.
                FormattedString fs = new FormattedString();

                // Some space between text and icon.
                fs.Spans.Add(new Span() { Text = "    " });


                // The colour is looked up before the switch because every case, including default,
                // uses it. Unlike IconSource, this lookup ignores IsTapped.
                var textColor = (Color)Application.Current.Resources["NewsItemTextColor"];

                // Different content based on the news type (some parameters may be empty).
                switch (NewsType)
                {
                    // Bold prefix followed by the question in German quotation marks; if Question
                    // is null, the concatenation yields just the two quote marks.
                    case "NewQuestion":
                        fs.Spans.Add(new Span() { Text = "Deine Frage ist online: ", FontAttributes = FontAttributes.Bold, LineHeight = 1.25, TextColor = textColor, FontSize = 12 });
                        fs.Spans.Add(new Span() { Text = "„" + Question + "“", TextColor = textColor, FontSize = 12 });
                        break;

                    case "ReplyToMyComment":
                        // Header layout shared by most comment-based types: bold sender and bold
                        // phrase, then a 12-point newline that ends the line and a 4-point newline
                        // that adds a short gap, then the comment body.
                        fs.Spans.Add(new Span() { Text = Username, FontAttributes = FontAttributes.Bold, LineHeight = 1.25, TextColor = textColor, FontSize = 12 });
                        fs.Spans.Add(new Span() { Text = " hat auf deinen Kommentar geantwortet:", TextColor = textColor, FontSize = 12, FontAttributes = FontAttributes.Bold, LineHeight = 1.25 });
                        fs.Spans.Add(new Span() { Text = System.Environment.NewLine, FontSize = 12 });
                        fs.Spans.Add(new Span() { Text = System.Environment.NewLine, FontSize = 4 });
                        fs.Spans.Add(new Span() { Text = Comment, TextColor = textColor, FontSize = 12 });
                        break;

                    case "ReplyToMyChatComment":
                        // Same layout as ReplyToMyComment; only the wording differs, marking the
                        // reply as coming from the chat.
                        fs.Spans.Add(new Span() { Text = Username, FontAttributes = FontAttributes.Bold, LineHeight = 1.25, TextColor = textColor, FontSize = 12 });
                        fs.Spans.Add(new Span() 
                        { 
                            Text = " hat im Chat auf deinen Kommentar geantwortet:", 
                            TextColor = textColor, 
                            FontSize = 12, 
                            FontAttributes = FontAttributes.Bold, 
                            LineHeight = 1.25 
                        
                        });
                        fs.Spans.Add(new Span() { Text = System.Environment.NewLine, FontSize = 12 });
                        fs.Spans.Add(new Span() { Text = System.Environment.NewLine, FontSize = 4 });
                        fs.Spans.Add(new Span() { Text = Comment, TextColor = textColor, FontSize = 12 });
                        break;

                    case "SupportChat":
                        // A fixed sender name replaces Username. This span sets no FontSize, so it
                        // keeps the Span default size rather than 12.
                        fs.Spans.Add(new Span() { Text = "LanneVia", FontAttributes = FontAttributes.Bold, LineHeight = 1.25, TextColor = textColor });
                        fs.Spans.Add(new Span() { Text = " hat dir im Support Chat geschrieben:", TextColor = textColor, FontSize = 12, FontAttributes = FontAttributes.Bold, LineHeight = 1.25 });
                        fs.Spans.Add(new Span() { Text = System.Environment.NewLine, FontSize = 12 });
                        fs.Spans.Add(new Span() { Text = System.Environment.NewLine, FontSize = 4 });
                        fs.Spans.Add(new Span() { Text = Comment, TextColor = textColor, FontSize = 12 });
                        break;

                    case "TaggedInComment":
                        // Same header, gap and body layout, used when the user was mentioned in a
                        // comment.
                        fs.Spans.Add(new Span() { Text = Username, FontAttributes = FontAttributes.Bold, LineHeight = 1.25, TextColor = textColor, FontSize = 12 });
                        fs.Spans.Add(new Span() { Text = " hat dich in einem Kommentar erwähnt:", TextColor = textColor, FontSize = 12, FontAttributes = FontAttributes.Bold, LineHeight = 1.25 });
                        fs.Spans.Add(new Span() { Text = System.Environment.NewLine, FontSize = 12 });
                        fs.Spans.Add(new Span() { Text = System.Environment.NewLine, FontSize = 4 });
                        fs.Spans.Add(new Span() { Text = Comment, TextColor = textColor, FontSize = 12 });
                        break;

                    case "TaggedInChatComment":
                        // Same layout again, used when the user was mentioned in the chat.
                        fs.Spans.Add(new Span() { Text = Username, FontAttributes = FontAttributes.Bold, LineHeight = 1.25, TextColor = textColor, FontSize = 12 });
                        fs.Spans.Add(new Span() { Text = " hat dich im Chat erwähnt:", TextColor = textColor, FontSize = 12, FontAttributes = FontAttributes.Bold, LineHeight = 1.25 });
                        fs.Spans.Add(new Span() { Text = System.Environment.NewLine, FontSize = 12 });
                        fs.Spans.Add(new Span() { Text = System.Environment.NewLine, FontSize = 4 });
                        fs.Spans.Add(new Span() { Text = Comment, TextColor = textColor, FontSize = 12 });
                        break;

                    case "NewFollower":
                        // A single bold line with no comment body and no gap spans.
                        fs.Spans.Add(new Span() { Text = Username, FontAttributes = FontAttributes.Bold, LineHeight = 1.25, TextColor = textColor, FontSize = 12 });
                        fs.Spans.Add(new Span() { Text = " folgt dir jetzt.", TextColor = textColor, FontSize = 12, FontAttributes = FontAttributes.Bold, LineHeight = 1.25 });
                        break;

                    case "QuestionExpired":
                        // Same two-span shape as NewQuestion, with the expired wording.
                        fs.Spans.Add(new Span() { Text = "Deine Frage ist abgelaufen, das finale Ergebnis: ", FontAttributes = FontAttributes.Bold, LineHeight = 1.25, TextColor = textColor, FontSize = 12 });
                        fs.Spans.Add(new Span() { Text = "„" + Question + "“", TextColor = textColor, FontSize = 12 });
                        break;

                    case "Reactions":
                        // The bold lead comes from Text rather than Username, so whatever text the
                        // server sends opens the line, followed by the comment it refers to.
                        fs.Spans.Add(new Span() { Text = Text, FontAttributes = FontAttributes.Bold, LineHeight = 1.25, TextColor = textColor, FontSize = 12 });
                        fs.Spans.Add(new Span() { Text = " auf deinen Kommentar:", TextColor = textColor, FontSize = 12, FontAttributes = FontAttributes.Bold, LineHeight = 1.25 });
                        fs.Spans.Add(new Span() { Text = System.Environment.NewLine, FontSize = 12 });
                        fs.Spans.Add(new Span() { Text = System.Environment.NewLine, FontSize = 4 });
                        fs.Spans.Add(new Span() { Text = Comment, TextColor = textColor, FontSize = 12 });
                        break;

                    case "NewComment":
                        // Same header, gap and body layout as the reply types.
                        fs.Spans.Add(new Span() { Text = Username, FontAttributes = FontAttributes.Bold, LineHeight = 1.25, TextColor = textColor, FontSize = 12 });
                        fs.Spans.Add(new Span() { Text = " hat einen Kommentar geschrieben:", TextColor = textColor, FontSize = 12, FontAttributes = FontAttributes.Bold, LineHeight = 1.25 });
                        fs.Spans.Add(new Span() { Text = System.Environment.NewLine, FontSize = 12 });
                        fs.Spans.Add(new Span() { Text = System.Environment.NewLine, FontSize = 4 });
                        fs.Spans.Add(new Span() { Text = Comment, TextColor = textColor, FontSize = 12 });
                        break;

                    case "QuestionAnswered":
                        // The layout is inverted: the question in bold comes first, then after the
                        // gap the sender (through DisplayName, with its fallback) and Text as the
                        // answer.
                        fs.Spans.Add(new Span() { Text = Question, FontAttributes = FontAttributes.Bold, LineHeight = 1.25, TextColor = textColor, FontSize = 12 });
                        fs.Spans.Add(new Span() { Text = System.Environment.NewLine, FontSize = 12 });
                        fs.Spans.Add(new Span() { Text = System.Environment.NewLine, FontSize = 4 });
                        fs.Spans.Add(new Span() { Text = DisplayName + ": ", FontAttributes = FontAttributes.Bold, LineHeight = 1.25, TextColor = textColor, FontSize = 12 });
                        fs.Spans.Add(new Span() { Text = Text, TextColor = textColor, FontSize = 12 });
                        break;

                    case "Skeleton":
                        // Placeholder entry made of space-only spans with the AppBackgroundColor
                        // background. It mimics the two-line header and body shape as coloured
                        // blocks, and needs that extra resource key.
                        fs.Spans.Add(new Span() { Text = "                    ", FontAttributes = FontAttributes.Bold, LineHeight = 1.25, TextColor = textColor, BackgroundColor = (Color)Application.Current.Resources["AppBackgroundColor"] });
                        fs.Spans.Add(new Span() { Text = "                              ", TextColor = textColor, BackgroundColor = (Color)Application.Current.Resources["AppBackgroundColor"], FontSize = 12 });
                        fs.Spans.Add(new Span() { Text = System.Environment.NewLine, FontSize = 12 });
                        fs.Spans.Add(new Span() { Text = System.Environment.NewLine, FontSize = 4 });
                        fs.Spans.Add(new Span() { Text = "                                                                                               ", TextColor = textColor, FontSize = 12, BackgroundColor = (Color)Application.Current.Resources["AppBackgroundColor"] });
                        break;

                    case "QuestionRejected":
                        // A new converter is created on each read.
                        NewsHTMLConverter newsHTMLConverter = new NewsHTMLConverter();
                        // fs is replaced wholesale by the converter output for Text, with
                        // textColor passed as the converter parameter, so the spacer added before
                        // the switch is lost. The cast requires Convert to return a
                        // FormattedString.
                        fs = (FormattedString)newsHTMLConverter.Convert(Text, null, textColor, null);
                        // Puts the leading spacer back at index 0 so rejected entries line up with
                        // the others.
                        fs.Spans.Insert(0, new Span() { Text = "    " });
                        break;

                    default:
                        // Any other or null NewsType shows only Text in bold. This includes
                        // ThanksForReporting and NewQuestionAnswers, which have icons in
                        // IconSource but no case here.
                        fs.Spans.Add(new Span() { Text = Text, FontAttributes = FontAttributes.Bold, TextColor = textColor, FontSize = 12 });
                        break;
                }
                
                return fs;
            }
        }

        /// <summary>
        /// Gets the icon source based on the news type.
        /// </summary>
        [Ignore]
        public string IconSource
        {
            get
            {
                // Entries whose type matches no case, Skeleton among them, end up with an empty
                // source.
                string iconSource = string.Empty;
                var textColor = (Color)Application.Current.Resources[IsTapped ? "NewsItemTextTappedColor" : "NewsItemTextColor"];

                switch (NewsType)
                {
                    case "NewQuestion":
                        // Each case casts a resource value to string, so every listed key must
                        // hold a string image name.
                        iconSource = (string)Application.Current.Resources["NewsQuestionIcon"];
                        break;

                    case "ReplyToMyComment":
                        // NewsAnswerIcon is shared by ReplyToMyComment, ReplyToMyChatComment,
                        // SupportChat, NewComment and QuestionAnswered.
                        iconSource = (string)Application.Current.Resources["NewsAnswerIcon"];
                        break;

                    case "ReplyToMyChatComment":
                        iconSource = (string)Application.Current.Resources["NewsAnswerIcon"];
                        break;

                    case "SupportChat":
                        iconSource = (string)Application.Current.Resources["NewsAnswerIcon"];
                        break;

                    case "TaggedInComment":
                        // Both tag types share one icon.
                        iconSource = (string)Application.Current.Resources["NewsTaggedIcon"];
                        break;

                    case "TaggedInChatComment":
                        iconSource = (string)Application.Current.Resources["NewsTaggedIcon"];
                        break;

                    case "NewFollower":
                        iconSource = (string)Application.Current.Resources["NewsFollowerIcon"];
                        break;

                    case "QuestionExpired":
                        iconSource = (string)Application.Current.Resources["NewsStatisticIcon"];
                        break;

                    case "Reactions":
                        iconSource = (string)Application.Current.Resources["NewsReactionIcon"];
                        break;

                    case "NewComment":
                        iconSource = (string)Application.Current.Resources["NewsAnswerIcon"];
                        break;

                    case "QuestionAnswered":
                        iconSource = (string)Application.Current.Resources["NewsAnswerIcon"];
                        break;

                    case "QuestionRejected":
                        // Rejected questions get their own icon, while their text comes from the
                        // HTML converter in NewsDisplayBlock.
                        iconSource = (string)Application.Current.Resources["NewsRejectedIcon"];
                        break;

                    case "ThanksForReporting":
                        // This type appears only here; its text falls through to the default case
                        // in NewsDisplayBlock.
                        iconSource = (string)Application.Current.Resources["NewsAlertIcon"];
                        break;

                    case "NewQuestionAnswers":
                        // Likewise handled in NewsDisplayBlock only by the default case, which
                        // shows Text.
                        iconSource = (string)Application.Current.Resources["NewsCommentIcon"];
                        break;

                    default:
                        iconSource = string.Empty;
                        break;
                }

                return iconSource;
            }
        }

        /// <summary>
        /// Check if news is equal to current object.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Equality is by Id only; an obj that is null or not a News is never equal.
            bool isEqual = true;

            // Get the other news object.
            News otherNews = obj as News;

            // If ID differ, the other news object is not the same.
            if (otherNews == null || this.Id != otherNews.Id)
                isEqual = false;

            return isEqual;
        }

        /// <summary>
        /// Return the hash code of the obj.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Consistent with Equals because both go through Id. Since Id is recomputed from
            // mutable fields, changing UserID, QuestionID, CommentID or ActionDate after the
            // object is placed in a hash-based collection changes its hash.
            return this.Id.GetHashCode();
        }

        #endregion
    }
}
