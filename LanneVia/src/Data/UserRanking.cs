/*
 * Ranking entry stored in the SQLite "userranking" table and keyed by UserID, with German display
 * strings for score and rank, a default image fallback, and equality and hashing based only on the
 * ID.
 */
using System;
using SQLite;

namespace LanneVia.Data
{
	[Table("userranking")]
	public class UserRanking
	{
		[PrimaryKey]
		public Guid UserID { get; set; }
		public string DisplayName { get; set; }
		public int Score { get; set; }
		public string ImageURL { get; set; }
		public int Rank { get; set; }
		public bool IsFollowed { get; set; }

		[Ignore]
		public string DisplayScore
		{
			get
			{
				// Only a score of exactly 1 uses the singular "Punkt"; 0 and negative scores use
				// "Punkte".
				if (this.Score == 1)
				{
					return "1 Punkt";
				}
				else
				{
					return this.Score.ToString() + " Punkte";
				}
			}
		}

		[Ignore]
		public string DisplayRank
		{
			get
			{
				// The rank is hidden whenever Score is 0, whatever Rank holds; Rank 3 with Score 0
				// gives "", and with Score 10 gives "3.".
				if (this.Score == 0)
				{
					return "";
				}
				else
				{
					return this.Rank.ToString() + ".";
				}
			}
		}

		[Ignore]
		public string UserImageURL 
		{ 
			get
			{
				if (!string.IsNullOrWhiteSpace(ImageURL))
				{
					return ImageURL;
				}
				else
				{
					return "usericon.png";
				}
			}
		}

		public override bool Equals(object obj)
		{
			bool equals = true;

			// Null or any non-UserRanking object compares unequal; otherwise only UserID decides.
			if (!(obj is UserRanking) || this.UserID != ((UserRanking)obj).UserID)
				equals = false;

			return equals;
		}

		public override int GetHashCode()
		{
			return this.UserID.GetHashCode();
		}
	}
}
