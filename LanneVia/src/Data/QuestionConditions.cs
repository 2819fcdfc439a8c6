/*
 * SQLite row keyed by ConditionID that stores, for a QuestionID, another question GUID, an integer
 * answer value, an end date and question text.
 */
using System;
using SQLite;

namespace LanneVia.Data
{
    [Table("questionconditions")]
    public class QuestionConditions
    {
        [PrimaryKey]
        public Guid ConditionID { get; set; }

        public Guid QuestionID { get; set; }

        public Guid QuestionConditionID { get; set; }

        public int QuestionConditionAnswer { get; set; }

        public DateTime EndDate { get; set; }

        public string Question { get; set; }
    }
}
