/*
 * Table row for one interest, keyed by `InterestID`, with a flag that records whether it is
 * selected.
 */
using System;
using SQLite;

namespace LanneVia.Data
{
    [Table("interests")]
    public class Interests
    {
        [PrimaryKey]
        public Guid InterestID { get; set; }

        public string Interest { get; set; }

        public bool Selected { get; set; }

        /// <summary>
        /// Computed on each read and not stored as a column. It throws if `Interest` is null.
        /// </summary>
        [Ignore]
        public string InterestSmallLetters
        {
            get
            {
                return Interest.ToLowerInvariant();
            }
        }
    }
}
