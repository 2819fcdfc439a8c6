/*
 * Shows a modal page whose bindings read the given statistics object, and handles header taps to
 * close it or open the current user's profile. Before the profile opens, a user with zero
 * followers and zero followings is re-read after clearing the stored setting, then after a server
 * retrieval if both counts are still zero.
 */
using System;
using LanneVia.Data;
using static LanneVia.Data.RestClasses;
using LanneVia.Helpers;
using LanneVia.Interfaces;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NLog;

namespace LanneVia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StatisticsPage : ContentPage
	{
		private readonly NLog.ILogger Logger = LogManager.GetCurrentClassLogger();

		public StatisticsPage (StatisticsClass currentStats)
		{
			InitializeComponent();
            BindingContext = currentStats;
			Logger.Debug("Show Statistics Page.");
			Helpers.General.TrackEvent("User opens statistics");
		}

		public async void OnHeaderBackImagePressed(object sender, EventArgs e)
        {
			Logger.Debug("Close Statistics Page.");
 			await Navigation.PopModalAsync();
		}

		public async void OnHeaderUserImagePressed(object sender, EventArgs e)
		{
			// Disabled while the lookups and the push are awaited, so repeated taps start no
			// second run.
			IsEnabled = false;
			User currentUser = await App.dbConnectionManager.GetCurrentUserAsync();
			if (currentUser.Followers == 0 && currentUser.Following == 0)
			{
				Logger.Debug("User has no followers and no followings. Refresh from local db.");
				// The log above names this step a refresh from the local database.
				Settings.CurrentUser = null;
				currentUser = await App.dbConnectionManager.GetCurrentUserAsync();

				if (currentUser.Followers == 0 && currentUser.Following == 0)
				{
					Logger.Debug("User still has no followers and followings. Refresh from server.");
					// Reached only when both counts are still zero after the local re-read.
					await App.dbConnectionManager.RetrieveAllFriendsAndUserAsync();
					currentUser = await App.dbConnectionManager.GetCurrentUserAsync();
					Logger.Debug($"After retrieval from server, user has {currentUser.Followers} followers and {currentUser.Following} followings.");
				}
			}
			await Navigation.PushModalAsync(new UserProfile.UserPage(currentUser));
			IsEnabled = true;
		}	
	}
}
