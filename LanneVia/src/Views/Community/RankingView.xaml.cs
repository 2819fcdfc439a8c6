/*
 * Shows a top-ten ranking and a paged list of friends' rankings. SetData replaces both lists and
 * resets the paging state. AddFriendsRanking then appends up to MaxFriendsOutsideTop10 friend rows
 * per call, starting at the _friendsShown count. The show-more button calls it again until every
 * friend has been added. SetData must run before the button handler, because paging reads the
 * friend list that SetData stores.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using Acr.UserDialogs;
using LanneVia.Data;
using LanneVia.Views.Templates;
using NLog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Community
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RankingView : ContentView
    {
        /// <summary>
        /// Number of friend rows added per page.
        /// </summary>
        private const int MaxFriendsOutsideTop10 = 20;
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Count of friend rows already added, which is also the start index of the next page.
        /// </summary>
        private int _friendsShown;
        private List<UserRanking> _friendsRanking;

        public RankingView()
        {
            InitializeComponent();
        }

        public void SetData(List<UserRanking> topRanking, List<UserRanking> friendRanking)
        {
            _friendsShown = 0;
            _friendsRanking = friendRanking;

            _logger.Debug($"Found {topRanking.Count} top 10 Rankings.");
            // An empty top list leaves any existing rows in place rather than clearing them.
            if (topRanking.Count > 0)
            {
                RankingTop10.Children.Clear();
                foreach (var rankingList in UserListCreator.SetupRankingList(topRanking, false))
                {
                    RankingTop10.Children.Add(rankingList);
                }
            }

            _logger.Debug($"Found {friendRanking.Count} friend Rankings outside top 10.");
            // With no friends, the section is hidden and paging never starts.
            if (friendRanking.Count == 0)
            {
                RankingFriends.IsVisible = false;
                return;
            }

            RankingFriends.Children.Clear();
            AddFriendsRanking();
        }

        private void AddFriendsRanking()
        {
            List<UserRanking> showFriends;
            // Example with 45 friends: the first call adds 0–19 and the second adds 20–39. The
            // third adds the last 5 (45 minus 40 shown), then the button hides. With 20 or fewer
            // friends, the whole list is added in one call.
            if (_friendsRanking.Count > MaxFriendsOutsideTop10)
            {
                _logger.Debug($"Restrict {_friendsRanking.Count} friends outside top 10 to maximum of {MaxFriendsOutsideTop10} users.");
                if (_friendsShown + MaxFriendsOutsideTop10 > _friendsRanking.Count)
                {
                    _logger.Debug($"Show last {_friendsRanking.Count - _friendsShown} of all {_friendsRanking.Count} friends.");
                    showFriends = _friendsRanking.GetRange(_friendsShown, _friendsRanking.Count - _friendsShown);
                }
                else
                {
                    showFriends = _friendsRanking.GetRange(_friendsShown, MaxFriendsOutsideTop10);
                }
            }
            else
            {
                showFriends = _friendsRanking;
            }

            foreach (var rankingList in UserListCreator.SetupRankingList(showFriends, true))
            {
                RankingFriends.Children.Add(rankingList);
            }

            _friendsShown += showFriends.Count;
            // The button stays visible only while rows remain unadded.
            ShowMoreFriends.IsVisible = _friendsShown < _friendsRanking.Count;
        }

        private async void OnShowRankingInfoTapped(object sender, EventArgs e)
        {
            _logger.Debug("Show Ranking Help Page.");
            await Navigation.PushModalAsync(new WebSiteModalPage("Fan Rangliste", new Uri("https://fan-app.example/punkte-fan-rangliste/")));
        }

        private void ShowMoreFriends_OnClicked(object sender, EventArgs e)
        {
            _logger.Debug("Show More Friends -> Start.");
            UserDialogs.Instance.ShowLoading("Rangliste wird erweitert...");
            AddFriendsRanking();
            UserDialogs.Instance.HideLoading();
            _logger.Debug("Show More Friends -> End.");
        }
    }
}
