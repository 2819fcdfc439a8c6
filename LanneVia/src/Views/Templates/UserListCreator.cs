/*
 * Turns lists of users, followers, rankings and statistics records into Xamarin.Forms row views,
 * each a template whose BindingContext is the record it shows. Each builder filters or caps its
 * input in its own way and colours rows from application resources. Most builders stripe alternate
 * rows, and the ranking and statistics rows whose UserID matches Settings.UserGUID get a separate
 * highlight colour instead. The quiz ranking builder also puts sponsor header views between rows
 * and groups the rows that follow in Grid containers. It uses two private lookups that match a
 * rank to a sponsor's StartRank or EndRank.
 */
using LanneVia.Data;
using static LanneVia.Data.RestClasses;
using LanneVia.Helpers;
using LanneVia.Views.Quiz;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace LanneVia.Views.Templates
{
	public static class UserListCreator
	{
		/// <summary>
		/// Because even is flipped before each row is built, the first, third and fifth rows get
		/// the alternate background; an empty input gives an empty list.
		/// </summary>
		public static IEnumerable<View> SetupUserList(List<User> allUsers)
		{
			var tempList = new List<View>();
			var even = false;
			foreach (var user in allUsers)
			{
				even = !even;
				View UserData = new UserListItemTemplate();

				if (even)
					UserData.BackgroundColor = (Color)Application.Current.Resources["ListAlternateRowBackgroundColor"];
				UserData.BindingContext = user;
				tempList.Add(UserData);
			}

			return tempList;
		}
		/// <summary>
		/// Same striping as SetupUserList, with follower row templates.
		/// </summary>
		public static List<View> SetupFollowerList(List<User> allUsers)
		{
			var tempList = new List<View>();
			var even = false;
			foreach (var user in allUsers)
			{
				even = !even;
				View UserData = new FollowerListItemTemplate();

				if (even)
					UserData.BackgroundColor = (Color)Application.Current.Resources["ListAlternateRowBackgroundColor"];
				UserData.BindingContext = user;
				tempList.Add(UserData);
			}

			return tempList;
		}
		/// <summary>
		/// Same striping again, using the following template, and each row's margin is cleared.
		/// </summary>
		public static List<View> SetupFollowingList(IEnumerable<User> allUsers)
		{
			var tempList = new List<View>();
			var even = false;
			foreach (var user in allUsers)
			{
				even = !even;
				View UserData = new FollowingListItemTemplate();

				if (even)
					UserData.BackgroundColor = (Color)Application.Current.Resources["ListAlternateRowBackgroundColor"];
				UserData.Margin = new Thickness(0);
				UserData.BindingContext = user;
				tempList.Add(UserData);
			}

			return tempList;
		}
		/// <summary>
		/// The stripe flag flips only for users that pass the filter, so skipped users leave no gap
		/// in the alternation. When showFollowers is false, a user is kept only if
		/// IsFollowedByTargetUser is set.
		/// </summary>
		public static List<View> SetupFollowerForOtherUserList(bool showFollowers, IEnumerable<UserFollowers> allUsers)
		{
			var tempList = new List<View>();
			var even = false;
			foreach (var user in allUsers)
			{
				if ((showFollowers && user.FollowingTargetUser) || (!showFollowers && user.IsFollowedByTargetUser)) // wenn showFollowers=true und User is Follower von TargetUser
				{

					even = !even;
					View UserData = new FollowerListItemTemplate();

					if (even)
						UserData.BackgroundColor = (Color)Application.Current.Resources["ListAlternateRowBackgroundColor"];
					UserData.BindingContext = user;
					tempList.Add(UserData);
				}

			}

			return tempList;
		}
		/// <summary>
		/// startWithAlternateBackground decides whether the first row is striped. The flag flips
		/// after every row, including the current user's row, which takes the highlight colour
		/// instead, so the stripes keep their rhythm around it.
		/// </summary>
		public static IEnumerable<View> SetupRankingList(IEnumerable<UserRanking> allUsers, bool startWithAlternateBackground)
		{
			var tempList = new List<View>();
			var even = startWithAlternateBackground;
			foreach (var user in allUsers)
			{
				View UserData = new RankingListItemTemplate();

				if (user.UserID == Settings.UserGUID)
					UserData.BackgroundColor = (Color)Application.Current.Resources["ListCurrentUserBackgroundColor"];
				else if (even)
					UserData.BackgroundColor = (Color)Application.Current.Resources["ListAlternateRowBackgroundColor"];
				UserData.BindingContext = user;
				tempList.Add(UserData);
				even = !even;
			}

			return tempList;
		}
		public static List<View> SetupRankingList(List<QuizRanking> allUsers, List<QuizRoundSponsors> quizRoundSponsors, bool isCategory, bool isFriendlist, int maxRank)
		{
			var tempList = new List<View>();
			var sponsors = new List<Guid>();
			var sponsorSeparators = new List<Guid>();

			var listContainer = new Grid();
			var listStackLayout = new StackLayout();
			listContainer.Children.Add(listStackLayout);
			// The rank used is CategoryRank when isCategory is set, else Rank, and rank 0 is
			// dropped in both branches. With maxRank 10 and ranks 0, 3 and 12, the normal list
			// keeps 3, and the friend list keeps 12 only if it is ShowAlways. Ties are ordered by
			// DisplayName.
			if (isFriendlist)
				allUsers = allUsers.Where(q => (isCategory ? q.CategoryRank : q.Rank) > maxRank).Where(q => (isCategory ? q.CategoryRank : q.Rank) > 0).Where(q => q.ShowAlways).OrderBy(u => isCategory ? u.CategoryRank : u.Rank).ThenBy(q => q.DisplayName).ToList();
			else
				allUsers = allUsers.Where(q => (isCategory ? q.CategoryRank : q.Rank) <= maxRank).Where(q => (isCategory ? q.CategoryRank : q.Rank) > 0).OrderBy(u => isCategory ? u.CategoryRank : u.Rank).ThenBy(q => q.DisplayName).ToList();
			foreach (var user in allUsers)
			{

				// sponsor vor User einfügen
				View userView;
				if (quizRoundSponsors != null)
				{
					// Tied users share a rank, so several of them may match the same sponsor; the
					// sponsors list makes the header appear only once, before the first of them.
					var startSponsor = AddSponsorBeforeUser(isCategory ? user.CategoryRank : user.Rank, quizRoundSponsors);

					if (startSponsor != null && !sponsors.Contains(startSponsor.QuizRoundSponsorID))
					{
						View sponsor = new QuizRankingSponsorItemTemplate
						{
							Margin = 0,
							BindingContext = startSponsor,
						};
						// The container built so far is added only if it holds rows, so a sponsor
						// starting at the first user leaves no empty Grid at the front.
						if (listStackLayout.Children.Count > 0)
							tempList.Add(listContainer);
						tempList.Add(sponsor);
						sponsors.Add(startSponsor.QuizRoundSponsorID);

						// Each new sponsor starts a fresh Grid, with its background image
						// underneath. A new listStackLayout is placed in it, so the user rows that
						// follow are collected under this sponsor.
						listStackLayout = new StackLayout();
						listContainer = new Grid();
						if (!string.IsNullOrEmpty(startSponsor.RankingBackgroundImage))
						{
							var backgroundImage = new Image { Source = startSponsor.RankingBackgroundImage, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Aspect = Aspect.AspectFill };
							listContainer.Children.Add(backgroundImage);
						}

						listContainer.Children.Add(listStackLayout);
					}
				}
				else
				{
					listContainer = new Grid();
					listContainer.Children.Add(listStackLayout);
				}


				if (isCategory)
				{
					userView = new QuizCategoryRankingItemTemplate();
				}
				else
				{
					userView = new QuizRankingItemTemplate();
				}

				userView.Margin = new Thickness(0);
				userView.BindingContext = user;
				listStackLayout.Children.Add(userView);

				// sponsor nach User einfügen
				if (quizRoundSponsors != null)
				{
					// At a sponsor's EndRank, the first matching user gets a full-width silver
					// line closing the block. Tied users after it, and every other row, get a line
					// indented 35 on the left.
					var endSponsor = AddSponsorSeparatorAfterUser(isCategory ? user.CategoryRank : user.Rank, quizRoundSponsors);
					if (endSponsor != null)
					{
						if (!sponsorSeparators.Contains(endSponsor.QuizRoundSponsorID))
						{
							listStackLayout.Children.Add(new StackLayout { HeightRequest = 1, BackgroundColor = Color.Silver, Margin = 0 });
							sponsorSeparators.Add(endSponsor.QuizRoundSponsorID);
						}
						else
						{
							listStackLayout.Children.Add(new StackLayout { HeightRequest = 1, BackgroundColor = Color.Silver, Margin = new Thickness(35, 0, 0, 0) });
						}
					}
					else
					{
						listStackLayout.Children.Add(new StackLayout { HeightRequest = 1, BackgroundColor = Color.Silver, Margin = new Thickness(35, 0, 0, 0) });
					}
				}
			}

			// The list returned holds each sponsor header followed by its container, ending with
			// the last container built.
			tempList.Add(listContainer);
			return tempList;
		}

		/// <summary>
		/// Returns the first sponsor whose StartRank equals the rank, or null if none does; list
		/// order decides between sponsors that share a StartRank.
		/// </summary>
		private static QuizRoundSponsors AddSponsorBeforeUser(int uRank, List<QuizRoundSponsors> quizRoundSponsors)
		{
			foreach (var quizRoundSponsor in quizRoundSponsors)
			{
				if (uRank == quizRoundSponsor.StartRank)
					return quizRoundSponsor;
			}

			return null;
		}

		/// <summary>
		/// Same lookup as AddSponsorBeforeUser, matched on EndRank instead.
		/// </summary>
		private static QuizRoundSponsors AddSponsorSeparatorAfterUser(int uRank, List<QuizRoundSponsors> quizRoundSponsors)
		{
			foreach (var quizRoundSponsor in quizRoundSponsors)
			{
				if (uRank == quizRoundSponsor.EndRank)
					return quizRoundSponsor;
			}

			return null;
		}

		/// <summary>
		/// Stops at the first user with Accordance 0, even if later users have more. The
		/// numberOfUsers cap is checked only when the accordance changes, so ties with the last
		/// admitted value still get rows. With numberOfUsers 2 and accordances 9, 8, 8, 7, the rows
		/// are 9, 8 and 8, and the loop breaks at 7.
		/// </summary>
		public static List<View> SetupStatisticsAccordanceList(List<StatisticsAccordanceClass> allUsers, int numberOfUsers, bool friendsOnly)
		{
			var tempList = new List<View>();

			// The flag flips after each row, so here the first row keeps the default background.
			var even = false;
			var usersShown = 0;
			var accordance = 0;
			foreach (var user in allUsers)
			{
				if (user.Accordance == 0) break;
				if (!friendsOnly || user.Follow)
				{
					usersShown++;
					// accordance starts at 0 and zero values have already ended the loop, so the
					// first shown user always reaches the cap check, and numberOfUsers 0 gives no
					// rows.
					if (user.Accordance != accordance)
					{
						if (usersShown > numberOfUsers) break;
						accordance = user.Accordance;
					}
					View UserData = new StatisticsUserAccordanceTemplate();

					if (user.UserID == Settings.UserGUID)
						UserData.BackgroundColor = (Color)Application.Current.Resources["ListCurrentUserBackgroundColor"];
					else if (even)
						UserData.BackgroundColor = (Color)Application.Current.Resources["ListAlternateRowBackgroundColor"];
					UserData.BindingContext = user;
					tempList.Add(UserData);
					even = !even;
				}
			}

			return tempList;
		}
		/// <summary>
		/// The cutoff is the Accordance at position Count − numberOfUsers among the users
		/// considered (friends only when friendsOnly is set), or at position 0 when there are no
		/// more than numberOfUsers of them. Rows are built for every considered user at or below
		/// the cutoff. With accordances 5, 4, 3, 2, 1 and numberOfUsers 2, the cutoff is 2, giving
		/// rows for 2 and 1; ties with the cutoff anywhere in the list are shown too.
		/// </summary>
		public static List<View> SetupStatisticsNoAccordanceList(List<StatisticsAccordanceClass> allUsers, int numberOfUsers, bool friendsOnly)
		{
			var tempList = new List<View>();

			if (allUsers.Count > 0)
			{
				var even = false;
				var maxAccordanceShown = 0;
				if (friendsOnly)
				{
					var friends = allUsers.FindAll(u => u.Follow);
					// The early return also keeps friends[0] from being read on an empty list.
					if (friends.Count == 0)
						return tempList;
					if (friends.Count <= numberOfUsers)
						maxAccordanceShown = friends[0].Accordance;
					else
						maxAccordanceShown = friends[friends.Count - numberOfUsers].Accordance;
				}
				else
				{
					if (allUsers.Count <= numberOfUsers)
						maxAccordanceShown = allUsers[0].Accordance;
					else
						maxAccordanceShown = allUsers[allUsers.Count - numberOfUsers].Accordance;
				}

				foreach (var user in allUsers)
				{
					if (user.Accordance <= maxAccordanceShown)
					{
						if (!friendsOnly || user.Follow)
						{
							View UserData = new StatisticsUserAccordanceTemplate();

							if (user.UserID == Settings.UserGUID)
								UserData.BackgroundColor = (Color)Application.Current.Resources["ListCurrentUserBackgroundColor"];
							else if (even)
								UserData.BackgroundColor = (Color)Application.Current.Resources["ListAlternateRowBackgroundColor"];
							UserData.BindingContext = user;
							tempList.Add(UserData);
							even = !even;
						}
					}
				}
			}

			return tempList;
		}
	}
}
