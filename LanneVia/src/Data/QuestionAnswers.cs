/*
 * SQLite row for one answer option's final result: question and option IDs, the vote share as a
 * decimal fraction, and Buddies text.
 */
using SQLite;
using System;

namespace LanneVia.Data
{
    /// <summary>
    /// Local; Final results of questions.
    /// </summary>
    [Table("questionanswers")]
    public class QuestionAnswers
    {
        #region Database fields.

        public Guid QuestionID { get; set; }
        public int OptionID { get; set; }

        /// <summary>
        /// 0.5 = 50 %, 1.0 = 100 %
        /// </summary>
        public decimal VotesPercent { get; set; }
        public string Buddies { get; set; }

        #endregion
    }
}
