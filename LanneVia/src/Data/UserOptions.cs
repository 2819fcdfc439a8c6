/*
 * Describes selectable options stored in the SQLite "useroptions" table, each with a category,
 * sort keys, a membership flag and image paths computed from stored fields. UserOptionsGrouped is
 * a List of options with a group name attached.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace LanneVia.Data
{
	[Table("useroptions")]
	public class UserOptions
	{
		[PrimaryKey]
		public Guid OptionID { get; set; }
		public string OptionType { get; set; }
		public string OptionCategory { get; set; }
		public int OptionCategorySort { get; set; }
		public string OptionName { get; set; }
		public int OptionSort { get; set; }
		public string ImageURL { get; set; }
		public bool IsMember { get; set; }

		[Ignore]
		public string CategoryImageUrl
		{
			get
			{
				// Lowercases first, so "Ä" becomes "ä" before the umlaut replacements; "Erste
				// Liga" becomes "erste_liga.jpg". A null category throws.
				return "https://images.storage.example/useroptionimages/" + this.OptionCategory.ToLower().Replace(" ", "_").Replace("ä", "ae").Replace("ö", "oe").Replace("ü", "ue") + ".jpg";
			}
		}

		[Ignore]
		public string ImageUrlLocal
		{
			get
			{
				// Keeps the text after the last '/' and prefixes "team_", the same rule as
				// User.MyTeamImageUrlLocal; a null ImageURL throws.
				return "team_" + ImageURL.Substring(ImageURL.LastIndexOf('/') + 1);
			}
		}
	}

	public class UserOptionsGrouped : List<UserOptions>
	{
		public string Name { get; set; }

		/// <summary>
		/// The base constructor copies the given options into this list.
		/// </summary>
		public UserOptionsGrouped(string name, List<UserOptions> userOptions) : base(userOptions)
		{
			this.Name = name;
		}
	}
}
