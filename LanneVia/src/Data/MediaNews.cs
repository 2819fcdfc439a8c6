/*
 * Table row for one news item with title, images, teaser, text and a start date.
 */
using System;
using SQLite;

namespace LanneVia.Data
{
    [Table("medianews")]
    public class MediaNews
    {
        /// <summary>
        /// Two items are equal only if both `ID` and the `LastModifiedAt` string match. The same ID
        /// with a different modification value counts as a different item.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is MediaNews))
            {
                return false;
            }

            var res = true;

            if (this.ID != ((MediaNews)obj).ID || this.LastModifiedAt != ((MediaNews)obj).LastModifiedAt)
            {
                // MediaNews unterscheiden sich - ein neues Thema
                res = false;
            }

            return res;
        }

        /// <summary>
        /// Hashes `ID` alone; equal items always share an ID, so their hashes agree. It throws if
        /// `ID` is null.
        /// </summary>
        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }


        public string ID { get; set; }

        public DateTime StartDate { get; set; }

        public string Title { get; set; }

        public string ImageURL { get; set; }

        public string ImageUrlInboxHighlight { get; set; }

        public string Teaser { get; set; }

        public string Text { get; set; }

        public string LastModifiedAt { get; set; }

    }
}
