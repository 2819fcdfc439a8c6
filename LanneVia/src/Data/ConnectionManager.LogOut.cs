/*
 * Logs the user out by resetting the values held in Settings to empty or default values, then
 * awaiting the shared database manager's Logoff to clear the local tables. The settings are
 * cleared before the database call, so if Logoff throws, the returned task faults with the
 * settings already reset.
 */
using System;
using System.Threading.Tasks;
using LanneVia.Helpers;
using FFImageLoading;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Microsoft.AppCenter;
using NLog;
using Plugin.Contacts;
using Plugin.Settings;
using SQLite;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using ModernHttpClient;
using Plugin.Connectivity.Abstractions;
using LanneVia.Controls;

namespace LanneVia.Data
{
	public partial class ConnectionManager
	{
        /// <summary>
        /// Always completes with true: a failure can only surface as an exception from the awaited
        /// Logoff, never as a false result.
        /// </summary>
        public async Task<bool> LogOut()
        {
            Logger.Debug("Logout -> Start");

            //erase all app settings
            Logger.Debug("Logout -> delete AppSettings");
            // Clearing age verification and setting IsInOnboardingProcess to true marks onboarding
            // as not yet done for whoever uses the app next.
            Settings.HasConfirmedAgeVerification = false;
            Settings.IsInOnboardingProcess = true;

            // Identity and credential values are reset to Guid.Empty or empty strings rather than
            // null.
            Settings.UserGUID = Guid.Empty;
            Settings.PushRegistrationCompleted = false;
            Settings.PasswordHash = string.Empty;
            Settings.CurrentUserEmailAddress = string.Empty;
            Settings.LanneViaDeviceID = Guid.Empty;

            Settings.LastShownAdvert = string.Empty;
            // ChatMessages is stored as a string, so the zero count is written as the text "0".
            Settings.ChatMessages = "0";
            // Timestamps are reset to Settings.MinDate, not to null.
            Settings.LastOpenedMediaNewsAt = Settings.MinDate;
            Settings.OngoingQuizQuestion = Guid.Empty;
            Settings.ScrollToThisQuestionID = Guid.Empty;
            Settings.CurrentSearchTerm = string.Empty;
            Settings.HousekeepingJobsDone = false;
            Settings.EmailCodeReguestedAt = Settings.MinDate;
            Settings.RequestedCodeEmail = string.Empty;
            Settings.EmailRegistrationCodeAttempt = 0;
            Settings.SelectedTab = "";

            Logger.Debug("Logout -> delete static propperties");

            //erase all static Properties
            Settings.CurrentUser = null;
            Settings.DraftCommentID = Guid.Empty;
            Settings.DraftCommentText = string.Empty;
            Settings.PostedCommentID = Guid.Empty;
            Settings.LastSeenQuestionId = Guid.Empty;
            Settings.HasNewMediaNews = false;
            Settings.IsLanneViaMember = false;
            Settings.TransferErrors = 0;
            Settings.ShowQuizRankingCategory = false;
            Settings.SelectedTeam = null;
            Settings.LogShouldBeSent = false;
            Settings.TopQuestionsY = 0;
            Settings.EmailResendAttempts = 0;
            Settings.EmailPageShown = false;

            //erase all tables
            Logger.Debug("Logout -> delete local tables");
            // Clears the tables through the shared App.dbConnectionManager instance, only after
            // every setting above has been reset.
            await App.dbConnectionManager.Logoff();

            Logger.Debug("Logout -> end");
            return true;
        }
    }
}
