using SQLite;
using System;

namespace LanneVia.Data
{
    /// <summary>
    /// One row per question, keyed on QuestionID.
    /// </summary>
    [Table("questionscommentslastopened")]
    public class QuestionCommentsLastOpened
    {
        /// <summary>
        /// UUID of the question.
        /// </summary>
        [PrimaryKey]
        public Guid QuestionID { get; set; }

        /// <summary>
        /// Date when the question's comments where opened the last time (or null if they where never opened).
        /// </summary>
        public DateTime LastOpened { get; set; }

        /// <summary>
        /// Number of comments which are saved in the database (= comments the user has seen).
        /// </summary>
        public int Comments { get; set; }
    }
}
