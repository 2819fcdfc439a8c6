/*
 * Describes a user profile stored in the SQLite "user" table and keyed by UserID. Computed
 * properties marked [Ignore] are not stored and supply display fallbacks and derived values.
 * Equality and hashing use only UserID, so two User objects with the same ID are equal even when
 * other fields differ. UserFollowers is a separate plain record for follow relationships.
 */
using System;
using LanneVia.Helpers;
using SQLite;

namespace LanneVia.Data
{
	[Table("user")]
	public class User 
	{
		[PrimaryKey]
		public Guid UserID { get; set; }
		public string Email { get; set; }
		public string Name { get; set; }
		public string Picture { get; set; }
		public DateTime? CreationDate { get; set; }
		public bool? PushEnabled { get; set; }
		public int Friends { get; set; }
		public bool isFriend { get; set; }
		public bool isBlocked { get; set; }
		public bool isFollowed { get; set; }
		public bool FollowingMe { get; set; }
		public string MyTeam { get; set; }
		public string MyTeamImageURL { get; set; }
		public string MyInterests { get; set; }
		public string FollowerProposalReason { get; set; }
		public string LocationDisplay { get; set; }
		public DateTime? BirthDay { get; set; }
		public int? Age { get; set; }
		public string PictureOriginal { get; set; }
		public int? RankingRank { get; set; }
		public int? RankingScore { get; set; }
		public int? Followers { get; set; }
		public int? Following { get; set; }
		public int? QuizLastRank { get; set; }
		public string AboutMe { get; set; }
		public string BestMoment { get; set; }
		public string MyIdol { get; set; }
		public int? QuestionsCreated { get; set; }
		public int? CommentsPosted { get; set; }
		public string Postcode { get; set; }
		public string City { get; set; }
		public string State { get; set; }
		public string Verified { get; set; }

		[Ignore]
		public string DisplayName
		{
			get
			{
				// An empty or whitespace name falls back to "Fan".
				if (!string.IsNullOrWhiteSpace(Name))
				{
					return Name;
				}

				return "Fan";
			}
		}

		[Ignore]
		public string ImageURL
		{
			get
			{
				// An empty or whitespace picture falls back to the local "usericon.png".
				if (!string.IsNullOrWhiteSpace(Picture))
				{
					return Picture;
				}
				else
				{
					return "usericon.png";
                }
			}
		}

		[Ignore]
		public string[] MyInterestsList
		{
			get
			{
				// Splits on semicolons; "a;b" gives ["a", "b"], an empty string gives one empty
				// entry, and null gives null.
				return MyInterests?.Split(";".ToCharArray());
			}
		}

		[Ignore]
		public string MyTeamImageUrlLocal 
		{ 
			get
			{
				if (!string.IsNullOrEmpty(MyTeam))
				{
					// Keeps the text after the last '/' in MyTeamImageURL and prefixes "team_", so
					// ".../img/x.png" gives "team_x.png"; with no '/', LastIndexOf returns -1 and
					// the whole value is kept.
					return "team_" + MyTeamImageURL.Substring(MyTeamImageURL.LastIndexOf('/') + 1);
				}
				else
				{
					return string.Empty;
                }
			}
		}

		public override bool Equals(object obj)
		{
			bool equals = true;

			// Null or any non-User object compares unequal.
			if (!(obj is User) || this.UserID != ((User)obj).UserID)
				equals = false;

			return equals;
		}

		public override int GetHashCode()
		{
			return this.UserID.GetHashCode();
		}
	}

	/// <summary>
	/// Not mapped to a table; holds one user's follow flags, both toward the current user and
	/// toward a target user.
	/// </summary>
	public class UserFollowers
	{
		public Guid UserID { get; set; }
		public string DisplayName { get; set; }
		public string ImageURL { get; set; }
		public bool isFollowed { get; set; }
		public bool FollowingMe { get; set; }

		// follower or following target user
		public bool IsFollowedByTargetUser { get; set; }
		public bool FollowingTargetUser { get; set; }
    }
}
