/*
 * Shows a list of users for a modal page, either people who follow someone or people someone
 * follows, chosen by a boolean flag. When no list is handed in, OnAppearing calls SetDataAsync,
 * which loads the current user's followers or followed users from App.dbConnectionManager. When a
 * list and a user are handed in, SetData renders that list under the given user's name instead.
 * Both paths turn users into views with UserListCreator, replace the children of
 * MeFollowingStackLayout, and toggle NoFollowers or NoFollowing when the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LanneVia.Data;
using LanneVia.Views.Templates;
using NLog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.UserProfile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FollowersPage : ContentPage
    {
        private readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// True selects the followers list and false the followed-users list; it also picks the
        /// header text and which UserListCreator method is used.
        /// </summary>
        private bool showFollowers;
        /// <summary>
        /// Stays null with the first constructor, and that null makes OnAppearing query the
        /// database instead of rendering a given list.
        /// </summary>
        private List<UserFollowers> userFollowers;
        private User selectedUser;

        public FollowersPage(bool showMyFollowers)
        {
            InitializeComponent();

            showFollowers = showMyFollowers;
        }

        public FollowersPage(bool showMyFollowers, List<UserFollowers> followers, User currentSelectedUser)
        {            
            InitializeComponent();

            showFollowers = showMyFollowers;
            
            userFollowers = followers;
            selectedUser = currentSelectedUser;
        }

        /// <summary>
        /// Runs on every appearance, so the list is rebuilt each time the page is shown. The method
        /// is async void, so the caller does not wait for the load to finish.
        /// </summary>
        protected override async void OnAppearing()
        {
            Logger.Debug("OnAppearing UserPage -> Start.");

            base.OnAppearing();
            
            if (this.userFollowers == null)
            {
                await this.SetDataAsync(this.showFollowers);
            }
            else
            {
                this.SetData(this.showFollowers, this.userFollowers, this.selectedUser);
            }
        }

        /// <summary>
        /// Closes this page with PopModalAsync, so the page must have been pushed onto the modal
        /// stack.
        /// </summary>
        public async void OnHeaderBackImagePressed(System.Object sender, EventArgs e)
        {
            Logger.Debug("Close UserPage.");

            await this.Navigation.PopModalAsync();
        }

        #region -- Private helpers --
        private async Task SetDataAsync(bool showMyFollowers)
        {
            if (showMyFollowers)
            {
                this.ListHeader.Text = "Abonnenten";

                List<User> userFollowers = await App.dbConnectionManager.GetAllMyFollowersAsync();
                Logger.Debug($"User has {userFollowers.Count} followers.");

                // With zero users, the stack is hidden rather than cleared, and the empty-state
                // label is shown in its place.
                if (userFollowers.Count == 0)
                {
                    this.NoFollowers.IsVisible = true;
                    this.MeFollowingStackLayout.IsVisible = false;
                }
                else
                {
                    // Clearing first keeps a repeated OnAppearing from adding the same users a
                    // second time.
                    this.MeFollowingStackLayout.Children.Clear();

                    foreach (View followerView in UserListCreator.SetupFollowerList(userFollowers))
                    {
                        this.MeFollowingStackLayout.Children.Add(followerView);
                    }

                    this.NoFollowers.IsVisible = false;
                    this.MeFollowingStackLayout.IsVisible = true;
                }
            }
            else
            {
                this.ListHeader.Text = "Abonniert";

                List<User> userIsFollowing = await App.dbConnectionManager.GetAllIAmFollowingAsync();
                Logger.Debug($"User follows {userIsFollowing.Count} other users.");

                if (userIsFollowing.Count == 0)
                {
                    this.NoFollowing.IsVisible = true;
                    this.MeFollowingStackLayout.IsVisible = false;
                }
                else
                {
                    this.MeFollowingStackLayout.Children.Clear();

                    foreach (View followingView in UserListCreator.SetupFollowingList(userIsFollowing))
                    {
                        this.MeFollowingStackLayout.Children.Add(followingView);
                    }

                    this.NoFollowing.IsVisible = false;
                    this.MeFollowingStackLayout.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Needs a non-null user and followers list, because user.Name and followers.Count are read
        /// without a check.
        /// </summary>
        private void SetData(bool showMyFollowers, List<UserFollowers> followers, User user)
        {
            if (showMyFollowers)
            {
                this.ListHeader.Text = "Abonnenten von " + user.Name;
            }
            else
            {
                this.ListHeader.Text = "Abonniert von " + user.Name;
            }

            Logger.Debug($"User has {followers.Count} followers.");
                        
            if (followers.Count == 0)
            {
                this.NoFollowers.IsVisible = true;
                this.MeFollowingStackLayout.IsVisible = false;
            }
            else
            {
                this.MeFollowingStackLayout.Children.Clear();

                // The showMyFollowers flag is passed through, so UserListCreator decides which
                // side of each UserFollowers entry to show.
                List<View> views = UserListCreator.SetupFollowerForOtherUserList(showMyFollowers, followers);

                // If the creator returns no views, both labels and the stack's visibility stay as
                // they were, and the stack is left empty.
                if (views.Count > 0)
                {
                    foreach (View view in views)
                    {
                        this.MeFollowingStackLayout.Children.Add(view);
                    }

                    this.NoFollowing.IsVisible = false;
                    this.MeFollowingStackLayout.IsVisible = true;
                }
            }
        }
        #endregion
    }
}
