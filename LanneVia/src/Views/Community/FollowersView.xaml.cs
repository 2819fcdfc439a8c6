/*
 * Shows a user's followers, or the users they follow, as a paged list of views with twenty users
 * per page. SetData stores both lists and the mode, resets the page counter, and then either fills
 * the stack layout with the first page or shows an empty-state label. AddFriendsToDisplayList
 * appends the next slice, starting at _friendsShown, and sets whether the show-more button is
 * visible. The button handler calls it again with the stored lists, so SetData must run before any
 * click.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using LanneVia.Data;
using LanneVia.Views.Templates;
using NLog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Community
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FollowersView : ContentView
    {
        #region Properties

        /// <summary>
        /// Both lists are kept so that the show-more handler can page through the same data that
        /// SetData received.
        /// </summary>
        private List<User> _userFollowers;
        private List<User> _allIAmFollowing;

        private const int FriendsToShow = 20;
        /// <summary>
        /// Number of users already added to the layout. It is the start index of the next page, and
        /// SetData resets it to zero.
        /// </summary>
        private int _friendsShown = 0;

        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Mode set by the last SetData call: true lists followers, false lists followed users.
        /// </summary>
        private bool ShowFollowers { get; set; }

        #endregion

        public FollowersView()
        {
            InitializeComponent();
        }

        public void SetData(bool showMyFollowers, List<User> myFollowers, List<User> followedByMe)
        {
            // Resetting this together with clearing the layout makes paging restart at the first
            // user.
            _friendsShown = 0;
            ShowFollowers = showMyFollowers;
            _userFollowers = myFollowers;
            _allIAmFollowing = followedByMe;

            if (showMyFollowers)
            {
                ListHeader.Text = "Fans, die dir folgen";
                // The search box appears only in the following mode.
                SearchFansBox.IsVisible = SearchFansBoxTitle.IsVisible = false;

                _logger.Debug($"User has {myFollowers.Count} followers.");
                if (myFollowers.Count.Equals(0))
                {
                    NoFollowers.IsVisible = true;
                    MeFollowingStackLayout.IsVisible = false;
                }
                else
                {
                    MeFollowingStackLayout.Children.Clear();
                    AddFriendsToDisplayList(showMyFollowers, myFollowers, followedByMe);
                    NoFollowers.IsVisible = false;
                    MeFollowingStackLayout.IsVisible = true;
                }
            }
            else
            {
                ListHeader.Text = "Fans, denen du folgst";
                SearchFansBox.IsVisible = SearchFansBoxTitle.IsVisible = true;

                _logger.Debug($"User follows {followedByMe.Count} other users.");
                if (followedByMe.Count.Equals(0))
                {
                    NoFollowing.IsVisible = true;
                    MeFollowingStackLayout.IsVisible = false;
                }
                else
                {
                    MeFollowingStackLayout.Children.Clear();
                    AddFriendsToDisplayList(showMyFollowers, myFollowers, followedByMe);
                    NoFollowing.IsVisible = false;
                    MeFollowingStackLayout.IsVisible = true;
                }
            }
        }

        private void AddFriendsToDisplayList(bool showMyFollowers, List<User> myFollowers, List<User> followedByMe)
        {
            // Only the list for the current mode is paged. numUsers keeps that list's full length
            // for the show-more check, after setupUsers has been narrowed.
            var setupUsers = showMyFollowers ? myFollowers : followedByMe;
            var numUsers = setupUsers.Count;

            // Lists of twenty or fewer are added whole, and longer ones are sliced from
            // _friendsShown. For 45 users, the calls take indices 0–19, then 20–39, then 40–44,
            // because 40 + 20 exceeds 45.
            if(setupUsers.Count > FriendsToShow)
            {
                _logger.Debug($"Only add {FriendsToShow} users of {setupUsers.Count} total users on list.");
                if (_friendsShown + FriendsToShow > setupUsers.Count)
                {
                    _logger.Debug($"Show last {setupUsers.Count-_friendsShown} of all {setupUsers.Count} friends.");
                    setupUsers = setupUsers.GetRange(_friendsShown, setupUsers.Count - _friendsShown);
                }
                else
                {
                    setupUsers = setupUsers.GetRange(_friendsShown, FriendsToShow);
                }
            }

            var list = showMyFollowers ? UserListCreator.SetupFollowerList(setupUsers) : UserListCreator.SetupFollowingList(setupUsers);

            foreach (var listElement in list)
            {
                MeFollowingStackLayout.Children.Add(listElement);
            }

            // Adding the number of created elements moves the start of the next page forward.
            _friendsShown += list.Count();

            // The button is hidden once every user is shown, as when 45 of 45 have been added.
            ShowMoreFriends.IsVisible = _friendsShown < numUsers;
        }

        private void ShowMoreFriends_OnClicked(object sender, EventArgs e)
        {
            _logger.Debug("Show More Friends -> Start.");
            UserDialogs.Instance.ShowLoading("Liste wird erweitert...");
            // Uses the lists and mode stored by SetData.
            AddFriendsToDisplayList(ShowFollowers, _userFollowers, _allIAmFollowing);
            UserDialogs.Instance.HideLoading();
            _logger.Debug("Show More Friends -> End.");
        }
    }
}
