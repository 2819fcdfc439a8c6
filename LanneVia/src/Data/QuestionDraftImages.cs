using System;
using SQLite;

namespace LanneVia.Data
{
    /// <summary>
    /// Local.
    /// Draft images.
    /// </summary>
    [Table("questiondraftimages")]
    public class QuestionDraftImages
    {
        #region Database fields.

        /// <summary>
        /// ID of the image.
        /// </summary>
        [PrimaryKey]
        public Guid ID { get; set; }

        /// <summary>
        /// Title of the image.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// ID of the option this image is available for. Null if available for all options
        /// of the draft.
        /// </summary>
        public Guid? AvailableForOptionID { get; set; }

        /// <summary>
        /// The text of the option this image is available for. Empty if this image is available for
        /// all options.
        /// </summary>
        public string AvailableForOptionText { get; set; }

        /// <summary>
        /// Complete path to the image (local storage filename).
        /// </summary>
        public string ImageURL { get; set; }

        /// <summary>
        /// Complete path to the Inbox optimized image for the Inbox Breaking news flag.
        /// </summary>
        public string ImageUrlInboxBreaking { get; set; }

        /// <summary>
        /// Complete path to the Inbox optimized image for the Inbox Highlight news flag.
        /// </summary>
        public string ImageUrlInboxHighlight { get; set; }

        /// <summary>
        /// Complete path to the Inbox optimized image.
        /// </summary>
        public string ImageUrlInbox { get; set; }

        #endregion
    }
}
