using System;

namespace LanneVia.Data
{
    /// <summary>
    /// Local.
    /// Comments on questions by the user selected user on the comment activity page.
    /// </summary>
    public class QuestionCommentsFromUser
    {
        /// <summary>
        /// Guid of the question.
        /// </summary>
        public Guid QuestionID { get; set; }

        /// <summary>
        /// Question.
        /// </summary>
        public string Question { get; set; }

        /// <summary>
        /// Type of the comment. Answer, Comment, AnswerOnAnswer, CommentOnAnswer.
        /// </summary>
        public string CommentType { get; set; }

        /// <summary>
        /// Comment Guid.
        /// </summary>
        public Guid CommentID { get; set; }

        /// <summary>
         /// If the comment is a reply to another comment, this contains the parent comment ID. Null, if the comment 
         /// is a root comment.
         /// </summary>
        public Guid? ParentCommentID { get; set; }

        /// <summary>
        /// Comment text.
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// Date on which the comment was created.
        /// </summary>
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// URL to the user picture.
        /// </summary>
        public string ImageURL { get; set; }

        /// <summary>
        /// Name of this comment creator.
        /// </summary>
        public string Name { get; set; }
    }
}
