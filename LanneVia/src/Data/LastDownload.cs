/*
 * Table row per question recording when its comments were last downloaded and when they were last
 * read.
 */
using System;
using SQLite;

namespace LanneVia.Data
{
    [Table("lastdownload")]
    public class LastDownload
    {
        [PrimaryKey]
        public Guid QuestionID { get; set; }

        public DateTime LastCommentsDownloadFromServer { get; set; }

        public DateTime LastRead { get; set; }
    }
}
