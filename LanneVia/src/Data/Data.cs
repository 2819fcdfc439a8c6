/*
 * Defines the rows the app keeps in its local SQLite database through sqlite-net attributes, plus
 * small list types that group those rows for Xamarin.Forms views. Persisted columns are plain
 * auto-properties, while every member marked [Ignore] is computed on read for data binding and is
 * not stored. Several of those computed members call App.dbConnectionManager or
 * Application.Current.Resources inside their getters, so each time a view reads them a database
 * query or resource lookup runs. Questions and QuestionsSearch share most columns and display
 * logic, and the quiz tables carry a QuizRoundID that matches the key of QuizRounds.
 */
using System;
using PanCardView;
using SQLite;
using Xamarin.Forms;
using LanneVia.Helpers;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LanneVia.Data
{
    /// <summary>
    /// Question row keyed by ID. Equals and GetHashCode below also use only ID, so two instances
    /// with the same ID count as the same item in collections and lookups whatever their other
    /// fields hold.
    /// </summary>
    [Table("questions")]
    public class Questions
    {
        private string question;

        [PrimaryKey]
        public Guid ID { get; set; }
        /// <summary>
        /// The setter always stores the text, but the getter hands it out only while
        /// ShowQuestionTextInApp is true. Otherwise every reader, bindings included, sees null.
        /// Because the getter checks the flag at read time, setting the flag after the text still
        /// changes what is returned.
        /// </summary>
        public string Question { get { return ShowQuestionTextInApp ? question : null; } set { question = value; } }
        public string QuestionInbox { get; set; }
        public string QuestionType { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int Priority { get; set; }
        public bool ShowAnswer { get; set; }
        public string ImageURL { get; set; }
        public string ImageUrlInboxBreaking { get; set; }
        public string ImageUrlInboxHighlight { get; set; }
        public string ImageUrlInbox { get; set; }
        public string ImageURLResult { get; set; }
        public string ImageCopyright { get; set; }
        public string ImageCopyrightSmall { get; set; }
        public string ImageCopyrightResult { get; set; }
        public string ImageURLsmallAnswers { get; set; }
        /// <summary>
        /// Null means the current user has not answered. HasCurrentUserAnswered and OpenForAnswer
        /// test only for null, not for any particular value.
        /// </summary>
        public int? AnsweredByCurrentUser { get; set; }
        public string AnsweredByCurrentUserMulti { get; set; }
        public int TotalAnswers { get; set; }
        public int TotalComments { get; set; }
        public int FriendsAnswers { get; set; }
        public int Reactions { get; set; }
        public string LastComment { get; set; }
        public string LastCommentBy { get; set; }
        public DateTime? LastCommentAt { get; set; }
        public double Popularity { get; set; }
        public Guid? DraftCreatedBy { get; set; }
        public string DraftCreatedByName { get; set; }
        public string DraftCreatedByImage { get; set; }
        public Guid? QuizRoundID { get; set; }
        public string InfoText { get; set; }
        public bool SortResultsByVotes { get; set; }
        public bool ShowRankingOnResult { get; set; }
        public bool FromMyTeam { get; set; }
        public string Category { get; set; }
        public int CategoryID { get; set; }
        public int MaxAllowedAnswers { get; set; }
        public bool StoreAnswerOrder { get; set; }
        public int? CountdownSeconds { get; set; }
        public bool ShowQuestionTextInApp { get; set; }
        public string LabelText { get; set; }
        /// <summary>
        /// One fixed ID is shown with AspectFill, so its image fills the area and is cropped. Every
        /// other question uses AspectFit.
        /// </summary>
        [Ignore]
        public Aspect ListViewAspect { get { return ID == new Guid("00000000-1111-0000-0000-000000000000") ? Aspect.AspectFill : Aspect.AspectFit; } }
        [Ignore]
        public bool HasCurrentUserAnswered { get { return AnsweredByCurrentUser != null; } }
        /// <summary>
        /// OpenForAnswer as a number, 1 when open and 0 otherwise, for places that need an int
        /// instead of a bool.
        /// </summary>
        [Ignore]
        public int OpenForAnswerInt { get { return OpenForAnswer ? 1 : 0; } }
        /// <summary>
        /// A question is open only while the user has not answered and the current UTC time lies
        /// strictly between StartDate and EndDate. A question exactly at its start or end instant
        /// is therefore closed here, while IsOngoingQuestion counts those instants as running.
        /// DateTime comparison ignores Kind, so the stored dates are compared as if they were UTC.
        /// </summary>
        [Ignore]
        public bool OpenForAnswer { get { return AnsweredByCurrentUser == null && StartDate < DateTime.UtcNow && EndDate > DateTime.UtcNow; } }
        /// <summary>
        /// Builds two spans at size 12: the author in bold followed by ': ', then the comment. A
        /// null or whitespace author is shown as 'Fan'. With no comment the result is an empty
        /// FormattedString, not null, so a bound label shows nothing.
        /// </summary>
        [Ignore]
        public FormattedString LastCommentBlock
        {
            get
            {
                var LastCommentBlockString = new FormattedString();

                if (!string.IsNullOrEmpty(LastComment))
                {
                    LastCommentBlockString.Spans.Add(new Span { Text = (string.IsNullOrWhiteSpace(LastCommentBy) ? "Fan" : LastCommentBy) + ": ", FontAttributes = FontAttributes.Bold, FontSize = 12 });
                    LastCommentBlockString.Spans.Add(new Span { Text = LastComment, FontSize = 12 });
                }

                return LastCommentBlockString;
            }
        }
        /// <summary>
        /// Height paired with LastCommentBlock: 0 with no comment, 20 for up to 30 characters, 35
        /// above that. For example, a 30-character comment gets 20 and a 31-character one gets 35.
        /// Only the length is checked, so very long comments also get 35.
        /// </summary>
        [Ignore]
        public int LastCommentBlockHeight
        {
            get
            {
                if (!string.IsNullOrEmpty(LastComment))
                {
                    if (LastComment.Length <= 30)
                    {
                        return 20;
                    }
                    else
                    {
                        return 35;
                    }
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// True when the last comment download for this ID is older than five minutes. A download
        /// six minutes ago lies before UtcNow minus five minutes and gives true, while one two
        /// minutes ago gives false. Every read queries the database.
        /// </summary>
        [Ignore]
        public bool IsCommentDownloadNecessary { get { return App.dbConnectionManager.GetLastDownloadCommentsFromServer(this.ID) < DateTime.UtcNow.AddMinutes(-5); } }
        /// <summary>
        /// First fetches when the user last read this question. It then counts what
        /// GetAllQuestionComments returns for this ID and that time, so each read makes two
        /// database calls.
        /// </summary>
        [Ignore]
        public int NewAnswers
        {
            get
            {
                var readfirst = App.dbConnectionManager.GetLastReadByUser(this.ID);
                var openComments = App.dbConnectionManager.GetAllQuestionComments(this.ID, readfirst);
                return openComments.Count;
                
            }

        }
        /// <summary>
        /// Passes this whole row to the connection manager, which does the counting. A query runs
        /// on each read.
        /// </summary>
        [Ignore]
        public int NewComments { get { return App.dbConnectionManager.GetNumberOfNewComments(this); } }
        /// <summary>
        /// Prefixes the holder with 'Foto: ' and yields an empty string, never null, when
        /// ImageCopyright is unset.
        /// </summary>
        [Ignore]
        public string ImageCopyrightText { get { return !string.IsNullOrEmpty(ImageCopyright) ? "Foto: " + ImageCopyright : string.Empty; } }


        #region Visibility
        /// <summary>
        /// Inclusive at both ends, unlike OpenForAnswer, and independent of whether the user has
        /// answered.
        /// </summary>
        [Ignore]
        public bool IsOngoingQuestion { get { return DateTime.UtcNow >= StartDate && DateTime.UtcNow <= EndDate; } }

        [Ignore]
        public bool HaveFriendsAnswered { get { return FriendsAnswers != 0; } }

        /// <summary>
        /// Grid column for the reactions item. It moves to column 2 when the friends item is shown,
        /// which is when FriendsAnswers is non-zero as in HaveFriendsAnswered, and stays in column
        /// 1 otherwise.
        /// </summary>
        [Ignore]
        public int ColumnForReactions { get { return FriendsAnswers != 0 ? 2 : 1; } }

        /// <summary>
        /// Reads one shared title size from Globals.Text, so every question uses the same font
        /// size.
        /// </summary>
        [Ignore]
        public double QuestionFontSize { get { return Globals.Text.QuestionTitleSinglePage; } }
        #endregion

        #region Result Page Special Visibility
        /// <summary>
        /// A non-null QuizRoundID switches all three result items to quiz mode: score, participants
        /// and comments. Otherwise they show comments, friends and reactions. Each image value is
        /// looked up by key in the application resources and cast to string on every read.
        /// </summary>
        [Ignore]
        public string ResultPageFirstItemImage { get { return QuizRoundID != null ? (string)Application.Current.Resources["ResultsScore"] : (string)Application.Current.Resources["ResultsComments"]; } }

        [Ignore]
        public string ResultPageSecondItemImage { get { return QuizRoundID != null ? (string)Application.Current.Resources["ResultsParticipants"] : (string)Application.Current.Resources["ResultsFriends"]; } }

        [Ignore]
        public string ResultPageThirdItemImage { get { return QuizRoundID != null ? (string)Application.Current.Resources["ResultsComments"] : (string)Application.Current.Resources["ResultsReactions"]; } }

        /// <summary>
        /// Quiz mode shows Reactions as the score whenever it is 0 or more, e.g. 'Score: 7', and a
        /// negative value gives an empty string. Outside quizzes TotalComments is pluralized in
        /// German: 0 gives the bare label 'Kommentare', 1 gives '1 Kommentar' and 4 gives '4
        /// Kommentare'.
        /// </summary>
        [Ignore]
        public string ResultPageFirstItemText
        {
            get
            {
                if (QuizRoundID != null)
                {
                    return Reactions >= 0 ? $"Score: {Reactions}" : string.Empty;
                }
                else
                {
                    return TotalComments == 0 ? "Kommentare" : (TotalComments == 1 ? "1 Kommentar" : $"{TotalComments} Kommentare");
                }
            }
        }

        /// <summary>
        /// Quiz mode shows TotalAnswers as the participant count. Otherwise FriendsAnswers is shown
        /// with 'Freund' for 1 and 'Freunde' for more. A zero count in either mode yields an empty
        /// string, so the text disappears.
        /// </summary>
        [Ignore]
        public string ResultPageSecondItemText
        {
            get
            {
                if (QuizRoundID != null)
                {
                    return TotalAnswers != 0 ? $"{TotalAnswers} Mitspieler" : string.Empty;
                }
                else
                {
                    return FriendsAnswers != 0 ? (FriendsAnswers == 1 ? $"1 Freund" : $"{FriendsAnswers} Freunde") : string.Empty;
                }
            }
        }

        /// <summary>
        /// Quiz mode appends the plural 'e' only above 1: 1 gives '1 Kommentar', 3 gives '3
        /// Kommentare' and 0 gives an empty string. Outside quizzes, 0 reactions still shows the
        /// bare label 'Reaktionen'.
        /// </summary>
        [Ignore]
        public string ResultPageThirdItemText
        {
            get
            {
                if (QuizRoundID != null)
                {
                    return TotalComments != 0 ? $"{TotalComments} Kommentar{(TotalComments > 1 ? "e" : "")}" : string.Empty;
                }
                else
                {
                    return Reactions == 0 ? "Reaktionen" : (Reactions == 1 ? "1 Reaktion" : $"{Reactions} Reaktionen");
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns false for null and for any object that is not a Questions, because the is check
        /// fails for both. Otherwise it compares only the IDs.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool result = true;

            if (!(obj is Questions) || this.ID != ((Questions)obj).ID) { result = false; }

            return result;
        }

        /// <summary>
        /// Hashes the same single field that Equals compares, so equal questions always produce
        /// equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            return this.ID.GetHashCode();
        }
    }

    /// <summary>
    /// Observable list of questions carrying a group title in LongName. A grouped list can show one
    /// header per collection and react to items being added or removed.
    /// </summary>
    public class QuestionsGrouped : ObservableCollection<Questions>
    {
        public string LongName { get; set; }

        public QuestionsGrouped(string longName) : base()
        {
            LongName = longName;
        }

    }

    /// <summary>
    /// Search-result row in its own table. It shares the column shapes and display logic of
    /// Questions but has fewer fields: it lacks QuestionInbox, LastCommentAt, the answer-order and
    /// countdown settings, OpenForAnswer and NewComments, among others. It does not override Equals
    /// or GetHashCode, so instances compare by reference.
    /// </summary>
    [Table("questionssearch")]
    public class QuestionsSearch
    {
        private string question;

        [PrimaryKey]
        public Guid ID { get; set; }
        /// <summary>
        /// Same gating as in Questions: the text is always stored but returned only while
        /// ShowQuestionTextInApp is true.
        /// </summary>
        public string Question { get { return ShowQuestionTextInApp ? question : null; } set { question = value; } }
        public string QuestionType { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int Priority { get; set; }
        public bool ShowAnswer { get; set; }
        public string ImageURL { get; set; }
        public string ImageUrlInboxBreaking { get; set; }
        public string ImageUrlInboxHighlight { get; set; }
        public string ImageUrlInbox { get; set; }
        public string ImageURLResult { get; set; }
        public string ImageCopyright { get; set; }
        public string ImageCopyrightSmall { get; set; }
        public string ImageCopyrightResult { get; set; }
        public string ImageURLsmallAnswers { get; set; }
        public int? AnsweredByCurrentUser { get; set; }
        public int TotalAnswers { get; set; }
        public int TotalComments { get; set; }
        public int FriendsAnswers { get; set; }
        public int Reactions { get; set; }
        public string LastComment { get; set; }
        public string LastCommentBy { get; set; }
        public double Popularity { get; set; }
        public Guid? DraftCreatedBy { get; set; }
        public string DraftCreatedByName { get; set; }
        public string DraftCreatedByImage { get; set; }
        public Guid? QuizRoundID { get; set; }
        public string InfoText { get; set; }
        public bool ShowQuestionTextInApp { get; set; }
        public string LabelText { get; set; }
        [Ignore]
        public Aspect ListViewAspect { get { return ID == new Guid("00000000-1111-0000-0000-000000000000") ? Aspect.AspectFill : Aspect.AspectFit; } }
        [Ignore]
        public bool HasCurrentUserAnswered { get { return AnsweredByCurrentUser != null; } }
        /// <summary>
        /// Same spans as in Questions: a bold author or 'Fan', then the comment, or an empty
        /// FormattedString when there is no comment.
        /// </summary>
        [Ignore]
        public FormattedString LastCommentBlock
        {
            get
            {
                var LastCommentBlockString = new FormattedString();

                if (!string.IsNullOrEmpty(LastComment))
                {
                    LastCommentBlockString.Spans.Add(new Span { Text = (string.IsNullOrWhiteSpace(LastCommentBy) ? "Fan" : LastCommentBy) + ": ", FontAttributes = FontAttributes.Bold, FontSize = 12 });
                    LastCommentBlockString.Spans.Add(new Span { Text = LastComment, FontSize = 12 });
                }

                return LastCommentBlockString;
            }
        }
        /// <summary>
        /// Same 0, 20 or 35 rule as in Questions, decided by comment length alone.
        /// </summary>
        [Ignore]
        public int LastCommentBlockHeight
        {
            get
            {
                if (!string.IsNullOrEmpty(LastComment))
                {
                    if (LastComment.Length <= 30)
                    {
                        return 20;
                    }
                    else
                    {
                        return 35;
                    }
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Applies the five-minute staleness check to the download time stored for this ID, and
        /// queries the database on every read.
        /// </summary>
        [Ignore]
        public bool IsCommentDownloadNecessary { get { return App.dbConnectionManager.GetLastDownloadCommentsFromServer(this.ID) < DateTime.UtcNow.AddMinutes(-5); } }
        [Ignore]
        public int NewAnswers
        {
            get
            {
                var readfirst = App.dbConnectionManager.GetLastReadByUser(this.ID);
                var openComments = App.dbConnectionManager.GetAllQuestionComments(this.ID, readfirst);
                return openComments.Count;

            }

        }
        [Ignore]
        public string ImageCopyrightText { get { return !string.IsNullOrEmpty(ImageCopyright) ? "Foto: " + ImageCopyright : string.Empty; } }

        #region Visibility
        [Ignore]
        public bool IsOngoingQuestion { get { return DateTime.UtcNow >= StartDate && DateTime.UtcNow <= EndDate; } }

        [Ignore]
        public bool HaveFriendsAnswered { get { return FriendsAnswers != 0; } }

        [Ignore]
        public int ColumnForReactions { get { return FriendsAnswers != 0 ? 2 : 1; } }

        [Ignore]
        public double QuestionFontSize { get { return Globals.Text.QuestionTitleSinglePage; } }
        #endregion

        #region Result Page Special Visibility
        [Ignore]
        public string ResultPageFirstItemImage { get { return QuizRoundID != null ? (string)Application.Current.Resources["ResultsScore"] : (string)Application.Current.Resources["ResultsComments"]; } }

        [Ignore]
        public string ResultPageSecondItemImage { get { return QuizRoundID != null ? (string)Application.Current.Resources["ResultsParticipants"] : (string)Application.Current.Resources["ResultsFriends"]; } }

        [Ignore]
        public string ResultPageThirdItemImage { get { return QuizRoundID != null ? (string)Application.Current.Resources["ResultsComments"] : (string)Application.Current.Resources["ResultsReactions"]; } }

        /// <summary>
        /// Same quiz and non-quiz texts as in Questions. A negative quiz score again yields an
        /// empty string.
        /// </summary>
        [Ignore]
        public string ResultPageFirstItemText
        {
            get
            {
                if (QuizRoundID != null)
                {
                    return Reactions >= 0 ? $"Score: {Reactions}" : string.Empty;
                }
                else
                {
                    return TotalComments == 0 ? "Kommentare" : (TotalComments == 1 ? "1 Kommentar" : $"{TotalComments} Kommentare");
                }
            }
        }

        [Ignore]
        public string ResultPageSecondItemText
        {
            get
            {
                if (QuizRoundID != null)
                {
                    return TotalAnswers != 0 ? $"{TotalAnswers} Mitspieler" : string.Empty;
                }
                else
                {
                    return FriendsAnswers != 0 ? (FriendsAnswers == 1 ? $"1 Freund" : $"{FriendsAnswers} Freunde") : string.Empty;
                }
            }
        }

        [Ignore]
        public string ResultPageThirdItemText
        {
            get
            {
                if (QuizRoundID != null)
                {
                    return TotalComments != 0 ? $"{TotalComments} Kommentar{(TotalComments > 1 ? "e" : "")}" : string.Empty;
                }
                else
                {
                    return Reactions == 0 ? "Reaktionen" : (Reactions == 1 ? "1 Reaktion" : $"{Reactions} Reaktionen");
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Pub row keyed by PubID. PostCodeAndCity joins the two parts with one space. A null part
    /// becomes empty text in the concatenation, so the space remains.
    /// </summary>
    [Table("quizpubs")]
    public class QuizPubs
    {
        [PrimaryKey]
        public Guid PubID { get; set; }
        public string PubName { get; set; }
        public string Street { get; set; }
        public string PostCode { get; set; }
        public string City { get; set; }
        [Ignore]
        public string PostCodeAndCity { get { return PostCode + " " + City; } }
    }

    /// <summary>
    /// List of pubs with a Heading. Pubs returns the list itself, not a copy, so changes made
    /// through either reference affect the same items.
    /// </summary>
    public class QuizPubList : List<QuizPubs>
    {
        public string Heading { get; set; }
        public List<QuizPubs> Pubs { get { return this; } }

    }

    /// <summary>
    /// Quiz question row keyed by QuestionID, with QuizRoundID matching a QuizRounds key. A
    /// nullable answer number, a CorrectAnswers string and CorrectAnswerText are stored side by
    /// side.
    /// </summary>
    [Table("quizquestions")]
    public class QuizQuestions
    {
        [PrimaryKey]
        public Guid QuestionID { get; set; }
        public Guid QuizRoundID { get; set; }
        public string Question { get; set; }
        public int Priority { get; set; }
        public DateTime EndDate { get; set; }
        public int Points { get; set; }
        public string MyAnswerText { get; set; }
        public bool IsMyAnswerCorrect { get; set; }
        public int? CorrectAnswer { get; set; }
        public string CorrectAnswers { get; set; }
        public string CorrectAnswerText { get; set; }
        public bool IsFinalAnswer { get; set; }
        public DateTime LastModifiedAt { get; set; }
    }

    /// <summary>
    /// Ranking row with no [PrimaryKey] property. It carries both QuizRoundID and UserID, and keeps
    /// overall score and rank in separate columns from the per-category ones.
    /// </summary>
    [Table("quizranking")]
    public class QuizRanking
    {
        public Guid QuizRoundID { get; set; }
        public Guid UserID { get; set; }
        public string DisplayName { get; set; }
        public int Score { get; set; }
        public string UserImageURL { get; set; }
        public int Rank { get; set; }
        public int CategoryScore { get; set; }
        public int CategoryRank { get; set; }
        public bool ShowAlways { get; set; }
    }

    [Table("quizrounds")]
    public class QuizRounds
    {
        /// <summary>
        /// Backing field of QuizRoundTitle. sqlite-net maps properties rather than fields, so the
        /// column is written and read through the property.
        /// </summary>
        public string quizRoundTitle;

        [PrimaryKey]
        public Guid QuizRoundID { get; set; }
        public Guid QuizCategoryID { get; set; }
        /// <summary>
        /// Falls back to LabelText when no title was set or the title is empty, so a round without
        /// a title still shows its label.
        /// </summary>
        public string QuizRoundTitle
        {
            get
            {
                return !string.IsNullOrEmpty(quizRoundTitle) ? quizRoundTitle : LabelText;
            }
            set
            {
                quizRoundTitle = value;
            }
        }
        public int Priority { get; set; }
        public string ConfirmationText { get; set; }
        public bool NeedPromoCode { get; set; }
        public bool IsParticipating { get; set; }
        public string ScoreEvaluation { get; set; }
        public int MyScore { get; set; }
        public int MyPossibleScore { get; set; }
        public int Participants { get; set; }
        public int Comments { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime EarliestQuestionEnd { get; set; }
        public int Popularity { get; set; }
        public string ImageUrlInboxBreaking { get; set; }
        public string ImageUrlInboxHighlight { get; set; }
        public string ImageUrlInbox { get; set; }
        public string ImageURLRanking { get; set; }
        public string ImageURLFirework { get; set; }
        public string ImageURLsmallAnswers { get; set; }
        public bool AllQuestionsAnsweredByCurrentUser { get; set; }
        public bool IsCountdownQuiz { get; set; }
        public string LabelText { get; set; }

        /// <summary>
        /// Chosen by ScoreEvaluation, compared case-sensitively. 'Finished' or 'Archived' gives the
        /// final-result text and 'Ongoing' the interim text. Any other value shows when evaluation
        /// starts, based on EarliestQuestionEnd, unless a promo code is needed; then it says the
        /// game has not begun. Countdown quizzes skip all of this and show when the quiz ends.
        /// </summary>
        [Ignore]
        public string StatusDisplay
        {
            get
            {
                if (IsCountdownQuiz == false)
                {
                    if (ScoreEvaluation == "Finished" || ScoreEvaluation == "Archived")
                    {
                        return "Endergebnis";
                    }
                    else if (ScoreEvaluation == "Ongoing")
                    {
                        return "Zwischenergebnis";
                    }
                    else if (NeedPromoCode == false)
                    {
                        return "Die Auswertung beginnt " + General.CreateUserFriendlyFutureDate(EarliestQuestionEnd, "ab");
                    }
                    else
                    {
                        return "Das Spiel hat noch nicht begonnen.";
                    }
                }
                else
                {
                    return "Das Quiz endet " + General.CreateUserFriendlyFutureDate(EarliestQuestionEnd, "um");
                }
            }
        }
        /// <summary>
        /// Only 'Finished' and 'Archived' get the first color. Every other state, countdown quizzes
        /// included, gets the second.
        /// </summary>
        [Ignore]
        public string StatusColor
        {
            get
            {
                if (ScoreEvaluation == "Finished" || ScoreEvaluation == "Archived")
                {
                    return "#307030";
                }

                return "#702020";
            }
        }
        /// <summary>
        /// Follows the same branches as StatusDisplay. Finished or archived rounds show the final
        /// score. Ongoing rounds show current and still reachable points on two lines, split by
        /// Environment.NewLine. Otherwise a preview sentence appears that adds 'deiner Kneipe '
        /// when NeedPromoCode is set. Countdown quizzes show only MyScore.
        /// </summary>
        [Ignore]
        public string MyScoreDisplay
        {
            get
            {
                if (IsCountdownQuiz == false)
                {
                    if (ScoreEvaluation == "Finished" || ScoreEvaluation == "Archived")
                    {
                        return $"Finaler Punktestand: {MyScore}";
                    }
                    else if (ScoreEvaluation == "Ongoing")
                    {
                        return $"Aktueller Punktestand: {MyScore}" + System.Environment.NewLine + "Punkte, die du noch erreichen kannst: " + MyPossibleScore;
                    }
                    else
                    {
                        return "Hier kannst du bald die Quizrangliste aller Mitspieler " + (NeedPromoCode ? "deiner Kneipe " : "") + "sehen.";
                    }
                }
                else
                {
                    return $"Deine erreichten Punkte: {MyScore}";
                }


            }
        }
    }

    /// <summary>
    /// Sponsor row keyed by its own ID and tied to a round by QuizRoundID. StartRank and EndRank
    /// hold a range of ranks stored together with the sponsor's header, logo, link and background
    /// image.
    /// </summary>
    [Table("quizroundsponsors")]
    public class QuizRoundSponsors
    {
        [PrimaryKey]
        public Guid QuizRoundSponsorID { get; set; }
        public Guid QuizRoundID { get; set; }
        public string SponsorName { get; set; }
        public int StartRank { get; set; }
        public int EndRank { get; set; }
        public string HeaderEndText { get; set; }
        public string HeaderLogo { get; set; }
        public string HeaderLink { get; set; }
        public string RankingBackgroundImage { get; set; }
    }

    /// <summary>
    /// Same pattern as QuizPubList: a Heading plus a property that returns the list itself.
    /// </summary>
    public class QuizRoundSponsorList : List<QuizRoundSponsors>
    {
        public string Heading { get; set; }
        public List<QuizRoundSponsors> QuizRoundSponsors { get { return this; } }
    }

    [Table("quotes")]
    public class Quotes
    {
        [PrimaryKey]
        public Guid QuoteID { get; set; }
        public string Quote { get; set; }
        public string PersonName { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    /// <summary>
    /// Read marker with no [PrimaryKey]. Equals and GetHashCode use only Id, so two markers with
    /// the same Id but different ReadDate count as equal.
    /// </summary>
    [Table("readednews")]
    public class ReadedNews
    {
        public DateTime ReadDate { get; set; }
        public string Id { get; set; }

        public override bool Equals(object obj)
        {
            bool result = true;

            if (this.Id != ((ReadedNews)obj).Id) { result = false; }

            return result;
        }

        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }
    }
}
