/*
 * Fills a modal diagnostics page each time it appears. It shows the current user, stored settings
 * IDs, the App Center install ID, device details, the database path, a row count for each local
 * table, and lists of quiz rounds and users, each written into controls declared in the page
 * markup. The back-image handler closes the page.
 */
#pragma warning disable RCS1036 // Remove unnecessary blank line.

using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using System.Threading.Tasks;
using LanneVia.Data;
using LanneVia.Helpers;

namespace LanneVia.Views
{
	public partial class DebugPage : ContentPage
	{
		private readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();

		public DebugPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Runs on every appearance, so going back to this page re-reads every value from the
		/// database and device.
		/// </summary>
		protected override async void OnAppearing()
		{
			Logger.Debug("OnAppearing UserPage -> Start.");
			base.OnAppearing();
			await SetValuesAsync();
		}

		public async void OnHeaderBackImagePressed(object sender, EventArgs e)
		{
			Logger.Debug("Close DebugPage.");
			// Pops the top modal page, so this page must have been pushed with PushModalAsync.
			await Navigation.PopModalAsync();
		}

		public async Task SetValuesAsync()
		{
			var CurrentUser = await App.dbConnectionManager.GetCurrentUserAsync();

			// With no current user, a bundled icon and the fixed name Fan fill the header.
			if (CurrentUser == null)
			{
				HeaderUserImage.Source = "usericon.png";
				HeaderUserName.Text = "Fan";
			}
			else
			{
				// A null or empty Picture falls back to the bundled icon. Otherwise the string is
				// passed as an image source through Xamarin's implicit string-to-ImageSource
				// conversion.
				if (string.IsNullOrEmpty(CurrentUser.Picture))
				{
					HeaderUserImage.Source = "usericon.png";
				}
				else
				{
					HeaderUserImage.Source = CurrentUser.Picture;
				}

				HeaderUserName.Text = CurrentUser.DisplayName;
			}

			UserGuid.Text = Settings.UserGUID.ToString();
			LanneViaDeviceID.Text = Settings.LanneViaDeviceID.ToString();
			// The null-conditional leaves the label text null when no install ID is returned.
			AppCenterPushID.Text = (await Microsoft.AppCenter.AppCenter.GetInstallIdAsync())?.ToString();
			DeviceID.Text = Plugin.DeviceInfo.CrossDeviceInfo.Current.Id;
			Model.Text = Plugin.DeviceInfo.CrossDeviceInfo.Current.Model;
			MyPlatform.Text = Plugin.DeviceInfo.CrossDeviceInfo.Current.Platform.ToString();
			Version.Text = Plugin.DeviceInfo.CrossDeviceInfo.Current.Version;
			VersionNumber.Text = Plugin.DeviceInfo.CrossDeviceInfo.Current.VersionNumber.ToString();
			DatabaseLocation.Text = App.dbConnectionManager.PathToDb();

			// The count queries are awaited one after another, so each label fills only after the
			// previous query finishes.
			CountUsers.Text = (await App.dbConnectionManager.CountAllUsersAsync()).ToString();
			CountNews.Text = (await App.dbConnectionManager.CountAllNewsAsync()).ToString();
			CountQuotes.Text = (await App.dbConnectionManager.CountAllQuotesAsync()).ToString();
			CountQuestions.Text = (await App.dbConnectionManager.CountAllQuestionsAsync(true, true)).ToString();
			CountQuestionOptions.Text = (await App.dbConnectionManager.CountallQuestionOptionsAsync()).ToString();
			CountQuestionComments.Text = (await App.dbConnectionManager.CountAllQuestionCommentsAsync()).ToString();
			CountQuestionConditions.Text = (await App.dbConnectionManager.CountallQuestionConditionsAsync()).ToString();
			CountQuestionDraftImages.Text = (await App.dbConnectionManager.CountAllQuestionDraftImagesAsync()).ToString();
			CountQuizPubs.Text = (await App.dbConnectionManager.CountAllQuizPubsAsync()).ToString();
			CountQuizrounds.Text = (await App.dbConnectionManager.CountAllQuizRoundsAsync()).ToString();
			CountQuizRankings.Text = (await App.dbConnectionManager.CountAllQuizRankingAsync()).ToString();
			countLastDownloads.Text = (await App.dbConnectionManager.CountLastDownloadAsync()).ToString();
			countReadedNews.Text = (await App.dbConnectionManager.CountReadedNewsAsync()).ToString();

			List<QuizRounds> RoundsToShow = await App.dbConnectionManager.GetAllQuizRoundsAsync();

			// The stack is cleared only when at least one round exists. With an empty list,
			// whatever children it already holds stay visible.
			if (RoundsToShow.Count > 0)
			{
				QuizRoundStackLayout.Children.Clear();

				foreach (QuizRounds round in RoundsToShow)
				{
					Label myRoundLabel = new Label();
					// Each round becomes one label line built by concatenating its fields, using
					// each value's default string formatting.
					myRoundLabel.Text = round.QuizRoundTitle + " - Status: " + round.ScoreEvaluation
						+ " - " + string.Format("Start: {0} - Ende: {1}", round.StartDate, round.EndDate)
						+ string.Format(" - Teilnehmer: {0} - Meine Punktzahl: {1}", round.Participants, round.MyScore)
						+ string.Format(" - Promocode: {0} - Ich nehme teil: {1}", round.NeedPromoCode, round.IsParticipating)
						+ string.Format(" - ID: {0}", round.QuizRoundID);

					QuizRoundStackLayout.Children.Add(myRoundLabel);
				}
			}

			List<User> MyUsers = await App.dbConnectionManager.GetAllUsersByNameAsync();
			// This stack is cleared on every call before the views from SetupFollowerList are
			// added, so repeat appearances do not duplicate user rows.
			MyUsersStackLayout.Children.Clear();
			foreach (View aView in LanneVia.Views.Templates.UserListCreator.SetupFollowerList(MyUsers))
			{
				MyUsersStackLayout.Children.Add(aView);
			}
		}
	}
}
