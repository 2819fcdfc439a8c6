/*
 * Shows a statistics panel that starts in a loading state and switches to the statistics layout
 * once SetData supplies a binding context. SetAccordance rebuilds two user lists from one
 * accordance list, passing a count of 5 to each builder. Tapping the header image opens the
 * current user's profile as a modal page, reloading the user first when both follower and
 * following counts are zero.
 */
using System;
using System.Collections.Generic;
using LanneVia.Data;
using static LanneVia.Data.RestClasses;
using LanneVia.Views.Templates;
using LanneVia.Views.UserProfile;
using NLog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Community
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatisticsView : ContentView
    {
        readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public bool isDataSet { get; set; }

        public StatisticsView()
        {
            InitializeComponent();

            Logger.Debug("Show Statistics Page.");
            isDataSet = false;

            // The two panels always get opposite visibility, so only the loading panel shows until
            // SetData runs.
            ShowLoadingSL.IsVisible = !isDataSet;
            ShowStatsSL.IsVisible = isDataSet;

            Helpers.General.TrackEvent("User opens statistics");
        }

        public void SetData(StatisticsClass currentStats)
        {
            BindingContext = currentStats;

            isDataSet = true;
            ShowLoadingSL.IsVisible = !isDataSet;
            ShowStatsSL.IsVisible = isDataSet;
        }

        /// <summary>
        /// Lists the fans whose answers agree most and least with the user's answers.
        /// </summary>
        public void SetAccordance(List<StatisticsAccordanceClass> accordances)
        {
            // Clearing first makes repeated calls replace the lists instead of appending to them.
            AccordanceSL.Children.Clear();
            NoAccordanceSL.Children.Clear();
            UserListCreator.SetupStatisticsAccordanceList(accordances, 5, false).ForEach(AccordanceSL.Children.Add);
            UserListCreator.SetupStatisticsNoAccordanceList(accordances, 5, false).ForEach(NoAccordanceSL.Children.Add);
        }

        public async void OnHeaderUserImagePressed(object sender, EventArgs e)
        {
            // Disabling the view while awaiting keeps repeated taps from pushing several profile
            // pages.
            IsEnabled = false;

            User currentUser = await App.dbConnectionManager.GetCurrentUserAsync();
            // Zero followers and zero followings is treated as possibly stale: the cached
            // Settings.CurrentUser is cleared so the next read reloads from the local database,
            // and the server is queried only if counts are still zero.
            if (currentUser.Followers == 0 && currentUser.Following == 0)
            {
                Logger.Debug("User has no followers and no followings. Refresh from local db.");
                Helpers.Settings.CurrentUser = null;
                currentUser = await App.dbConnectionManager.GetCurrentUserAsync();

                if (currentUser.Followers == 0 && currentUser.Following == 0)
                {
                    Logger.Debug("User still has no followers and followings. Refresh from server.");
                    await App.dbConnectionManager.RetrieveAllFriendsAndUserAsync();
                    currentUser = await App.dbConnectionManager.GetCurrentUserAsync();
                    Logger.Debug($"After retrieval from server, user has {currentUser.Followers} followers and {currentUser.Following} followings.");
                }
            }

            await Navigation.PushModalAsync(new UserPage(currentUser));

            IsEnabled = true;
        }
    }
}
