/*
 * Shows a modal page with two ranking lists passed in at construction; SetData builds their rows
 * with UserListCreator and swaps them into two containers declared in the XAML. The back image
 * closes this modal, and the info tap opens a help web page as another modal.
 */
using System;
using System.Collections.Generic;
using LanneVia.Data;
using LanneVia.Views.Templates;
using NLog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.UserProfile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserRankingPage : ContentPage
    {
        readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public UserRankingPage(List<UserRanking> topRanking, List<UserRanking> friendRanking)
        {
            // This must run before SetData, because it creates RankingTop10 and RankingFriends.
            InitializeComponent();

            SetData(topRanking, friendRanking);
        }

        public async void OnHeaderBackImagePressed(object sender, EventArgs e)
        {
            Logger.Debug("Close UserRankingPage.");
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Both lists must be non-null, since Count is read on each.
        /// </summary>
        void SetData(List<UserRanking> topRanking, List<UserRanking> friendRanking)
        {
            Logger.Debug("Found " + topRanking.Count + " top 10 Rankings.");

            // With an empty top list, the container keeps whatever children the XAML gave it.
            if (topRanking.Count > 0)
            {
                RankingTop10.Children.Clear();
                var rankingTop10 = UserListCreator.SetupRankingList(topRanking, false);
                foreach (var userListElement in rankingTop10)
                {
                    RankingTop10.Children.Add(userListElement);
                }
            }

            Logger.Debug("Found " + friendRanking.Count + " friend Rankings outside top 10.");

            // With no friend entries, the whole friend section is hidden and nothing more is
            // built.
            if (friendRanking.Count == 0)
            {
                RankingFriends.IsVisible = false;
                return;
            }

            RankingFriends.Children.Clear();
            // This is the same builder as the top list, with true instead of false as the second
            // argument.
            var userList = UserListCreator.SetupRankingList(friendRanking, true);
            foreach (var userListElement in userList)
            {
                RankingFriends.Children.Add(userListElement);
            }
        }

        async void OnShowRankingInfoTapped(object sender, EventArgs e)
        {
            Logger.Debug("Show Ranking Help Page.");
            await Navigation.PushModalAsync(new WebSiteModalPage("Fan Rangliste", new Uri("https://ranking-help.example/punkte-fan-rangliste/")));
        }
    }
}
