using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanneVia.Data;
using static LanneVia.Data.RestClasses;
using LanneVia.Helpers;

namespace LanneVia.Views.Community
{
    /// <summary>
    /// The Community tab of the RootPage: header with bell and avatar like the other tabs, and a
    /// tab strip over the community views. Settings.CommunityActiveTab holds the tab shown.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommunityView : ContentView
    {
        public const int NewsTab = 0;
        public const int ChatsTab = 1;
        public const int FollowersTab = 2;
        public const int RankingTab = 3;
        public const int StatisticsTab = 4;

        private readonly NLog.ILogger Logger = LogManager.GetCurrentClassLogger();

        // The pages in the order of the labels in communityTabsMenu.
        private readonly LatestNewsView latestNewsView = new LatestNewsView();
        private readonly ChatsView chatsView = new ChatsView();
        private readonly FollowersView followersView = new FollowersView();
        private readonly RankingView rankingView = new RankingView();
        // StatisticsView counts as opened when it is built, so it is built when its tab is first
        // shown and this holds its place until then.
        private readonly ContentView statisticsTab = new ContentView();
        private StatisticsView statisticsView;

        private bool isEnabled = true;

        public CommunityView()
        {
            InitializeComponent();

            communityCarouselView.ItemsSource = new List<View> { latestNewsView, chatsView, followersView, rankingView, statisticsTab };
            ShowHeader(Settings.CurrentUser);
        }

        /// <summary>
        /// Shows the tab in Settings.CommunityActiveTab with fresh data.
        /// </summary>
        public async Task UpdateCarousel()
        {
            Logger.Debug($"Update community tab {Settings.CommunityActiveTab}.");
            if (communityCarouselView.SelectedIndex != Settings.CommunityActiveTab)
            {
                // Raises ItemAppearing, which loads the tab.
                communityCarouselView.SelectedIndex = Settings.CommunityActiveTab;
            }
            else
            {
                await ShowTabAsync(Settings.CommunityActiveTab);
            }
        }

        private async void CommunityCarousel_ItemAppearing(PanCardView.CardsView view, PanCardView.EventArgs.ItemAppearingEventArgs args)
        {
            Settings.CommunityActiveTab = view.SelectedIndex;
            await ShowTabAsync(view.SelectedIndex);
        }

        private async void CommunityLabel_Tapped(object sender, EventArgs e)
        {
            // The label's position in the menu is the page index.
            Settings.CommunityActiveTab = communityTabsMenu.Children.IndexOf((Label)sender);
            await UpdateCarousel();
        }

        private async Task ShowTabAsync(int index)
        {
            foreach (Label tabLabel in communityTabsMenu.Children)
            {
                bool isSelected = communityTabsMenu.Children.IndexOf(tabLabel) == index;
                tabLabel.FontAttributes = isSelected ? FontAttributes.Bold : FontAttributes.None;
                tabLabel.TextDecorations = isSelected ? TextDecorations.Underline : TextDecorations.None;
            }

            try
            {
                switch (index)
                {
                    case NewsTab:
                        await latestNewsView.UpdateDataAsync();
                        break;

                    case ChatsTab:
                        List<Questions> chats = await App.dbConnectionManager.GetChats();
                        chatsView.SetChatsListViewData(chats);
                        // The chats are seen now, so the badge on the Community footer icon counts
                        // only comments that come after this.
                        Settings.ChatMessages = chats.Sum(c => (long)c.TotalComments).ToString();
                        break;

                    case FollowersTab:
                        followersView.SetData(false, await App.dbConnectionManager.GetAllMyFollowersAsync(), await App.dbConnectionManager.GetAllIAmFollowingAsync());
                        break;

                    case RankingTab:
                        rankingView.SetData(await App.dbConnectionManager.GetRankingTop10Async(), await App.dbConnectionManager.GetRankingFriendsAsync());
                        break;

                    case StatisticsTab:
                        if (statisticsView == null)
                        {
                            statisticsView = new StatisticsView();
                            statisticsTab.Content = statisticsView;
                        }

                        // The statistics come from the server only; offline the view keeps
                        // showing that they are loading.
                        StatisticsClass statistics = await App.dbConnectionManager.RetrieveAllStatisticsAsync();
                        if (statistics != null)
                        {
                            statisticsView.SetData(statistics);
                        }

                        List<StatisticsAccordanceClass> accordances = await App.dbConnectionManager.RetrieveAllStatisticsAccordanceAsync();
                        if (accordances != null)
                        {
                            statisticsView.SetAccordance(accordances);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                General.TrackException($"Error showing community tab {index}", ex);
            }
        }

        public async void OnHeaderUserImagePressed(object sender, EventArgs e)
        {
            if (isEnabled)
            {
                isEnabled = false;
                await NavigationService.OnHeaderUserImagePressed(sender, e);
                isEnabled = true;
            }
        }

        public void ShowHeader(User u)
        {
            try
            {
                // A missing user or an empty picture both fall back to the default icon.
                if (u == null || string.IsNullOrEmpty(u.Picture))
                {
                    HeaderUserImage.Source = "fusericon.png";
                }
                else
                {
                    HeaderUserImage.Source = u.Picture;
                }

                HasNotOpenedOwnProfileImage.IsVisible = !Settings.HasOpenedHisOwnUserProfile && Settings.AppStartCounter > 1;

                UpdateBell();
            }
            catch (Exception ex)
            {
                General.TrackException("Error showing header", ex);
            }
        }

        public void UpdateBell()
        {
            bell.Source = Settings.BellIconFilename;
        }

        private async void Bell_Tapped(object sender, EventArgs e)
        {
            Logger.Debug("Bell_Tapped");
            if (isEnabled)
            {
                isEnabled = false;
                await Navigation.PushModalAsync(new NewsPage(), true);
                Settings.BellIconFilename = (string)Application.Current.Resources["BellIcon"];
                isEnabled = true;
            }
        }
    }
}
