using SQLite;
using System;

namespace LanneVia.Data
{
    /// <summary>
    /// Local table.
    /// Saves the selected question options.
    /// </summary>
    [Table("questionoptions")]
    public class QuestionOptions
    {
        #region Database fields.

        /// <summary>
        /// ID of the question this answer option belongs to.
        /// </summary>
        public Guid QuestionID { get; set; }

        /// <summary>
        /// ID of this answer to the parent question.
        /// </summary>
        public int OptionID { get; set; }

        /// <summary>
        /// Answer text.
        /// </summary>
        public string OptionText { get; set; }

        #endregion
    }
}
