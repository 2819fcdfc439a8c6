/*
 * Gathers static helpers the app shares: event and exception tracking, a time-based refresh
 * scheduler for locally cached server tables, German date texts, avatar images, log-level control
 * and zipping of log files for error reports. Every refresh decision passes a stored
 * last-retrieval timestamp and an age in minutes to Settings.isUpdateNecessary, and the downloads
 * themselves are handed to App.dbConnectionManager. TrackEvent and TrackDebugEvent feed back into
 * the private SendLog when a configured event name matches, and SendLog builds its archive with
 * CreateZipFile and QuickZip. The log helpers work on NLog's global LogManager configuration,
 * which SetLogLevel changes in place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using LanneVia.Data;
using LanneVia.Interfaces;
using LanneVia.Views;
using LanneVia.Views.Static;
using LanneVia.Views.UserProfile;
using FFImageLoading.Forms;
using Lottie.Forms;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using NLog;
using NLog.Config;
using Plugin.DeviceInfo;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LanneVia.Helpers
{
	/// <summary>
	/// Contains general used functions.
	/// </summary>
	public class General
	{
        /// <summary>
        /// Names each locally cached data set that can be refreshed. updateTableAsync switches on
        /// it and also uses its ToString() value to build the '&lt;Name&gt;-Updating' and
        /// '&lt;Name&gt;-Updated' MessagingCenter messages, so renaming a member changes the
        /// message names that subscribers listen for.
        /// </summary>
        public enum UpdateRequests
		{
			/// <summary>
			/// updateTableAsync has no branch for Adverts, so passing it only sends the two
			/// messages and returns false; the per-table isUpdateNecessary throws for it.
			/// </summary>
			Adverts,
			Answers,
			Configuration,
			Friends,
			Login,
			News,
			Options,
			Questions,
			QuizPubs,
			QuizRanking,
			QuizRounds,
			Quotes,
			Ranking,
			/// <summary>
			/// UserOptions, Interests and MediaNews are refreshed by updateTableAsync but have no
			/// case in the per-table isUpdateNecessary switch, which throws NotImplementedException
			/// for them.
			/// </summary>
			UserOptions,
			Interests,
			QuizRoundSponsors,
			MediaNews
		}

		/// <summary>
		/// Tracks the given event via Analytics.
		/// Send the text also to the Firebase analytics.
		/// </summary>
		/// <param name="text">The text.</param>
		public static void TrackEvent(string text)
		{
			// The null-conditional call skips Firebase when no platform implementation of
			// IFirebaseAnalyticsService is registered. The two constant arguments are the same on
			// every call; only the text varies.
			DependencyService.Get<IFirebaseAnalyticsService>()?.LogEvent("lannevia", "custom_event", text);

			// App Center Analytics receives the raw text as the event name, so each distinct
			// caller text shows up as its own event there.
			Analytics.TrackEvent(text);

            //always track in nlog (independend from secure mode of AppCenter Analytics)
            var logger = LogManager.GetCurrentClassLogger();
            logger.Info(text);

			// Forwards the text over MessagingCenter with a string as sender,
			// 'TrackEventWithAdjustSdk' as the message name and the text as argument. A subscriber
			// only receives it if it registers with exactly these sender and argument types and
			// this message name.
			MessagingCenter.Send("AdjustEvent", "TrackEventWithAdjustSdk", text);

			//check for automatic sending of logfiles
			Task.Run(async () =>
			{
				// The lookup runs on a thread-pool task that nobody awaits, so TrackEvent returns
				// at once and the config lookup cannot delay the caller; an exception inside stays
				// in that task.
				var automaticSendFor = await ConfigValues.GetLogSendOnTheseEventsAsync();
				// Whether the text matches depends on Contains of the collection the config value
				// returns. On a match the private SendLog zips and posts the logs, with the event
				// text as the report details and 'AutoReport' as frequency.
				if (automaticSendFor.Contains(text))
				{
					SendLog(text, "AutoReport");
				}
			});
		}

		/// <summary>
		/// Records an exception in three places: the NLog error log with the exception attached, an
		/// App Center analytics event that joins the caller text and the exception message, and an
		/// App Center handled-error report carrying the text and the current user GUID. If any of
		/// these throws, the catch falls back to a bare analytics event with only the text, and a
		/// failure there is swallowed too, so errors inside the try block do not reach the caller.
		/// </summary>
		public static void TrackException(string text, Exception ex)
		{
			var logger = LogManager.GetCurrentClassLogger();
			try
			{
				logger.Error(ex, text);
				// For example, text 'Sync failed' with exception message 'Timeout' gives the event
				// name 'Sync failed - Timeout'.
				Analytics.TrackEvent($"{text} - {ex.Message}");
				//Also send the dictionary information with the exception:
				var properties = new Dictionary<string, string> { { "Message", text }, { "User", Settings.UserGUID.ToString()} };
				Crashes.TrackError(ex, properties);
			}
			catch
			{
				// Reached when any step of the main block throws. It retries with the simplest
				// signal so that at least the text is recorded.
				try
				{
					//fall back: simple analytics event
					Analytics.TrackEvent(text);
				}
				catch
				{
					//ignore
				}
			}
		}

		/// <summary>
		/// Track debug message if enabled in settings.
		/// </summary>
		/// <param name="text"></param>
		public static void TrackDebugEvent(string text)
		{
			// Analytics only receives the text when debug logging is switched on in Settings.
			// Unlike TrackEvent, nothing goes to Firebase, NLog or MessagingCenter here.
			if (Settings.DebugLogEnabled)
			{
				Analytics.TrackEvent(text);
			}

            //check for automatic sending of logfiles
            Task.Run(async () =>
			{
				// The automatic log upload check runs even when debug logging is off, so a
				// configured debug event name starts SendLog whatever DebugLogEnabled is.
				var automaticSendFor = await ConfigValues.GetLogSendOnTheseEventsAsync();
				if (automaticSendFor.Contains(text))
				{
					SendLog(text, "AutoReport");
				}
			});
		}

        /// <summary>
        /// Creates a new circle image for the given user (default user image if none).
        /// </summary>
        /// <returns></returns>
        public static CachedImage CreateCircleImage(User user, bool addTapEvent)
        {
            // The image source is chosen first: the placeholder for a missing user or an empty
            // picture, otherwise the user's picture value. Navigation is attached only afterwards,
            // so the image layout is identical in all three cases.
            CachedImage userIconImage;
            if (user == null)
            {
                // 'usericon.png' is the placeholder both when no user is given and, below, when
                // the user has no picture. It is passed as a source string like any URL.
                userIconImage = CreateCircleImage("usericon.png");
            }
            else
            {
                if (string.IsNullOrEmpty(user.Picture))
                {
                    userIconImage = CreateCircleImage("usericon.png");
                }
                else
                {
                    userIconImage = CreateCircleImage(user.Picture);
                }
            }

            //make image tapable
            if (addTapEvent && user != null)
            {
                // The gesture is only added when a user object exists. The null-user placeholder
                // is therefore never tappable, while a real user shown with the placeholder
                // picture still is.
                var tapGestureRecognizer = new TapGestureRecognizer();
                // Comparing against Settings.UserGUID decides the target page. Tapping your own
                // avatar opens UserPage with the full user object; anyone else's opens
                // OtherUserPage with just the ID. Both are pushed modally on
                // Application.Current.MainPage's navigation, so the page that created the image
                // does not have to be the one that navigates.
                if (user.UserID == Settings.UserGUID)
                {
                    tapGestureRecognizer.Tapped += async (sender, e) => {
                        await Application.Current.MainPage.Navigation.PushModalAsync(new UserPage(user));
                    };
                }
                else
                {
                    tapGestureRecognizer.Tapped += async (sender, e) => {
                        await Application.Current.MainPage.Navigation.PushModalAsync(new OtherUserPage(user.UserID));
                    };
                }

                userIconImage.GestureRecognizers.Add(tapGestureRecognizer);
            }

            return userIconImage;
        }

        /// <summary>
        /// Creates a new circle image with the defined image.
        /// </summary>
        /// <returns></returns>
        public static CachedImage CreateCircleImage(string imageUrl)
        {
            // The string converts implicitly to an ImageSource, which treats an absolute non-file
            // URI as a remote image and anything else as a file name. The image is a fixed 45 by
            // 45 square centered in its container, and AspectFill scales the picture to cover the
            // square and crops the overflow, so non-square pictures keep their proportions.
            CachedImage circleImage = new CachedImage();
			circleImage.Source = imageUrl;
            circleImage.WidthRequest = 45;
            circleImage.HeightRequest = 45;
			circleImage.Aspect = Aspect.AspectFill;
			circleImage.HorizontalOptions = LayoutOptions.Center;
			circleImage.VerticalOptions = LayoutOptions.Center;

            return circleImage;
        }

        /// <summary>
        /// Returns if an update of one of the relevant tables is needed or not.
        /// </summary>
        /// <returns>True when updates necessary, false otherwise.</returns>
        public static bool isUpdateNecessary()
        {
            // The checks form a chain of ||, so the first stale table ends the evaluation. The
            // second argument is an age in minutes; 1440, for instance, means a table older than a
            // day counts as stale. The thresholds here do not all match the per-table overload:
            // options count as stale here after 60 minutes but after 15 there. QuestionDraftImages
            // is checked here but has no UpdateRequests member.
            bool updateNecessary = Settings.isUpdateNecessary(Settings.LastRetrievalQuestions, Constants.questionsUpdateInterval);
            updateNecessary = updateNecessary || Settings.isUpdateNecessary(Settings.LastRetrievalQuestionOptions, 60);
            updateNecessary = updateNecessary || Settings.isUpdateNecessary(Settings.LastRetrievalQuestionAnswers, 15);
            updateNecessary = updateNecessary || Settings.isUpdateNecessary(Settings.LastRetrievalFriends, 1440/*24h*/);
            updateNecessary = updateNecessary || Settings.isUpdateNecessary(Settings.LastRetrievalNews, 15);
            updateNecessary = updateNecessary || Settings.isUpdateNecessary(Settings.LastRetrievalQuotes, 1440/*24h*/);
            updateNecessary = updateNecessary || Settings.isUpdateNecessary(Settings.LastRetrievalConfigValues, 60);
            updateNecessary = updateNecessary || Settings.isUpdateNecessary(Settings.LastLoginOnServer, 60);
            updateNecessary = updateNecessary || Settings.isUpdateNecessary(Settings.LastRetrievalUserRanking, 60);
            updateNecessary = updateNecessary || Settings.isUpdateNecessary(Settings.LastRetrievalQuestionDraftImages, 1440/*24h*/);
            updateNecessary = updateNecessary || Settings.isUpdateNecessary(Settings.LastRetrievalQuizPubs, 60);
            updateNecessary = updateNecessary || Settings.isUpdateNecessary(Settings.LastRetrievalQuizRounds, 60);
            updateNecessary = updateNecessary || Settings.isUpdateNecessary(Settings.LastRetrievalQuizRankings, 60);

            return updateNecessary;
        }

        /// <summary>
        /// Returns if a refresh of a specific table may be needed or not.
        /// </summary>
        /// <param name="table">Table to check</param>
        /// <returns>True if refresh necessary, false otherwise.</returns>
        public static bool isUpdateNecessary(UpdateRequests table)
        {
            // Maps each supported table to its last-retrieval timestamp and maximum age in
            // minutes. Adverts, UserOptions, Interests and MediaNews have no case and throw
            // NotImplementedException, so callers may only pass the listed members.
            switch (table)
            {
                case UpdateRequests.Questions:
                    return Settings.isUpdateNecessary(Settings.LastRetrievalQuestions, Constants.questionsUpdateInterval);
                case UpdateRequests.Options:
                    // Options count as stale here after 15 minutes. This matches updateTableAsync
                    // but not the 60-minute options threshold in the parameterless overload.
                    return Settings.isUpdateNecessary(Settings.LastRetrievalQuestionOptions, 15);
                case UpdateRequests.Answers:
                    return Settings.isUpdateNecessary(Settings.LastRetrievalQuestionAnswers, 15);
                case UpdateRequests.Friends:
                    return Settings.isUpdateNecessary(Settings.LastRetrievalFriends, 1440/*24h*/);
                case UpdateRequests.News:
                    return Settings.isUpdateNecessary(Settings.LastRetrievalNews, 15);
                case UpdateRequests.Quotes:
                    return Settings.isUpdateNecessary(Settings.LastRetrievalQuotes, 1440/*24h*/);
                case UpdateRequests.Configuration:
                    return Settings.isUpdateNecessary(Settings.LastRetrievalConfigValues, 60);
                case UpdateRequests.Login:
                    return Settings.isUpdateNecessary(Settings.LastLoginOnServer, 60);
                case UpdateRequests.Ranking:
                    return Settings.isUpdateNecessary(Settings.LastRetrievalUserRanking, 60);
                case UpdateRequests.QuizPubs:
                    return Settings.isUpdateNecessary(Settings.LastRetrievalQuizPubs, 60);
                case UpdateRequests.QuizRounds:
                    return Settings.isUpdateNecessary(Settings.LastRetrievalQuizRounds, 60);
                case UpdateRequests.QuizRanking:
                    return Settings.isUpdateNecessary(Settings.LastRetrievalQuizRankings, 60);
                case UpdateRequests.QuizRoundSponsors:
                    return Settings.isUpdateNecessary(Settings.LastRetrievalQuizRoundSponsors, 60);
                default:
                    throw new NotImplementedException($"Check for Table '{table}' not implemented.");
            }
        }

        /// <summary>
        /// Update the given datatable (if necessary OR because alwaysUpdate == true).
        /// Show an infobox if Showinfobox == true.
        /// </summary>
        /// <param name="tableToUpdate">Datatable to update.</param>
        /// <param name="alwaysUpdate">True to update always (independend of last refreshed timestamp).</param>
        /// <param name="showInfobox">True to show an infobox about updating.</param>
        /// <returns>True when table got updated, false otherwise.</returns>
        public static async Task<bool> updateTableAsync(UpdateRequests tableToUpdate, bool alwaysUpdate = false, bool showInfobox = false, bool tapPush=false)
        {
            // Sends '<Table>-Updating' before any check and '<Table>-Updated' at the end of every
            // path that finishes normally, including when nothing was downloaded, so subscribers
            // can use the pair to show and hide a busy indicator. The result is true only when a
            // retrieval branch ran. For example, Options with alwaysUpdate false and a last
            // retrieval 10 minutes ago logs the skip message and returns false. Nothing here
            // catches exceptions from the retrieval calls, so on failure the caller gets the
            // exception and '-Updated' is not sent.
            var Logger = LogManager.GetCurrentClassLogger();
            Logger.Debug("UpdateTableAsync -> Start [{0} - Always update: {1}]", tableToUpdate.ToString(), alwaysUpdate.ToString());

            // For tableToUpdate = News the message name is 'News-Updating'. It is sent with
            // Application.Current as sender, so subscribers must register with sender type object
            // and that exact string.
            var sendResult = tableToUpdate.ToString() + "-Updating";
            //send a message that table is being updated
            MessagingCenter.Send<object>(Application.Current, sendResult);
            Logger.Debug("Send via MessagingCenter: '" + sendResult + "'");

            bool tableUpdated = false;

            // A missing user GUID skips every download but still reaches the '-Updated' message,
            // so listeners waiting on the pair are released and the method returns false.
            if (Settings.UserGUID == Guid.Empty)
            {
                //For a new installation (or cleared app data) it will be retrieved in the login process anyway
                Logger.Debug("It's first start (UserGUID is empty) so no need to refresh any tables yet.");
            }
            else
            {

                switch (tableToUpdate)
                {
                    case UpdateRequests.Questions:
                        // This branch downloads questions and then question conditions, one after
                        // the other. Options are not part of it, unlike the silent bulk refresh,
                        // which fetches options with the questions.
                        if (alwaysUpdate || Settings.isUpdateNecessary(Settings.LastRetrievalQuestions, Constants.questionsUpdateInterval))
                        {
                            Logger.Debug("Updating login, questions, conditions and options...");
                            await App.dbConnectionManager.RetrieveAllQuestionsAsync();
                            await App.dbConnectionManager.RetrieveAllQuestionConditionsAsync();
                            tableUpdated = true;
                        }
                        else
                        {
                            Logger.Debug("No need to refresh questions because last update was on " + Settings.LastRetrievalQuestions.ToString() + ".");
                        }
                        break;
                    case UpdateRequests.Options:
                        // Options use a 15-minute age here, kept in a local variable.
                        var optionsAge = 15;//minutes
                        if (alwaysUpdate || Settings.isUpdateNecessary(Settings.LastRetrievalQuestionOptions, optionsAge))
                        {
                            Logger.Debug("Updating options...");
                            // ShowLoading and HideLoading bracket the download only when
                            // showInfobox is set. The same condition is checked on both sides, so
                            // the dialog is hidden only if it was shown.
                            if (showInfobox)
                            {
                                UserDialogs.Instance.ShowLoading("Antwortoptionen werden aktualisiert...");
                            }
                            await App.dbConnectionManager.RetrieveAllQuestionOptionsAsync();
                            tableUpdated = true;
                            if (showInfobox)
                            {
                                UserDialogs.Instance.HideLoading();
                            }
                        }
                        else
                        {
                            Logger.Debug("No need to refresh options because last update was on " + Settings.LastRetrievalQuestionOptions.ToString() + ".");
                        }
                        break;
                    case UpdateRequests.Answers:
                        if (alwaysUpdate || Settings.isUpdateNecessary(Settings.LastRetrievalQuestionAnswers, 15))
                        {
                            Logger.Debug("Updating answers...");
                            if (showInfobox)
                            {
                                UserDialogs.Instance.ShowLoading("Antworten werden aktualisiert...");
                            }
                            // In this branch the flag is set before the download starts, while the
                            // other branches set it after their await. The result is the same
                            // either way, because an exception leaves the method before the flag
                            // is returned.
                            tableUpdated = true;
                            await App.dbConnectionManager.RetrieveAllQuestionAnswersAsync();
                            if (showInfobox)
                            {
                                UserDialogs.Instance.HideLoading();
                            }
                        }
                        else
                        {
                            Logger.Debug("No need to refresh answers because last update was on " + Settings.LastRetrievalQuestionAnswers.ToString() + ".");
                        }
                        break;
                    case UpdateRequests.Friends:
                        if (alwaysUpdate || Settings.isUpdateNecessary(Settings.LastRetrievalFriends, 1440/*24h*/))
                        {
                            Logger.Debug("Updating friends...");
                            // For Friends and MediaNews the loading dialog is also suppressed when
                            // tapPush is true. Otherwise showing it follows showInfobox, as in the
                            // other branches.
                            if (showInfobox && tapPush==false)
                            {
                                UserDialogs.Instance.ShowLoading("Freundesliste wird aktualisiert...");
                            }
                            // Friends and user data are downloaded by one call.
                            await App.dbConnectionManager.RetrieveAllFriendsAndUserAsync();
                            tableUpdated = true;
                            if (showInfobox && tapPush==false)
                            {
                                UserDialogs.Instance.HideLoading();
                            }
                        }
                        else
                        {
                            Logger.Debug("No need to refresh friends because last update was on " + Settings.LastRetrievalFriends.ToString() + ".");
                        }
                        break;
                    case UpdateRequests.News:
                        if (alwaysUpdate || Settings.isUpdateNecessary(Settings.LastRetrievalNews, 15))
                        {
                            Logger.Debug("Updating news...");
                            await App.dbConnectionManager.RetrieveAllNewsAsync();
                            tableUpdated = true;
                        }
                        else
                        {
                            Logger.Debug("No need to refresh news because last update was on " + Settings.LastRetrievalNews.ToString() + ".");
                        }
                        break;
                    case UpdateRequests.Quotes:
                        if (alwaysUpdate || Settings.isUpdateNecessary(Settings.LastRetrievalQuotes, 1440/*24h*/))
                        {
                            Logger.Debug("Updating quotes...");
                            if (showInfobox)
                            {
                                UserDialogs.Instance.ShowLoading("Zitate werden aktualisiert...");
                            }
                            await App.dbConnectionManager.RetrieveAllQuotesAsync();
                            tableUpdated = true;
                            if (showInfobox)
                            {
                                UserDialogs.Instance.HideLoading();
                            }
                        }
                        else
                        {
                            Logger.Debug($"No need to refresh quotes because last update was on {Settings.LastRetrievalQuotes}.");
                        }
                        break;
                    case UpdateRequests.QuizRounds:
                        // Quiz rounds count as stale here after a day, while both
                        // isUpdateNecessary overloads and the silent refresh use 60 minutes. The
                        // branch also reloads quiz questions right after the rounds.
                        if (alwaysUpdate || Settings.isUpdateNecessary(Settings.LastRetrievalQuizRounds, 1440/*24h*/))
                        {
                            Logger.Debug("Updating quizrounds...");
                            if (showInfobox)
                            {
                                UserDialogs.Instance.ShowLoading(@"Quizrunden werden aktualisiert...");
                            }
                            // Rounds are fetched before quiz questions, and the two awaits run one
                            // after the other.
                            await App.dbConnectionManager.RetrieveAllQuizroundsAsync();
                            await App.dbConnectionManager.RetrieveAllQuizQuestionsAsync();
                            tableUpdated = true;
                            if (showInfobox)
                            {
                                UserDialogs.Instance.HideLoading();
                            }
                        }
                        else
                        {
                            Logger.Debug($"No need to refresh quizrounds because last update was on {Settings.LastRetrievalQuizRounds}.");
                        }
                        break;
                    case UpdateRequests.QuizPubs:
                        // QuizPubs and QuizRanking also use a one-day age in this method, against
                        // 60 minutes in the isUpdateNecessary overloads.
                        if (alwaysUpdate || Settings.isUpdateNecessary(Settings.LastRetrievalQuizPubs, 1440/*24h*/))
                        {
                            Logger.Debug("Updating quizpubs...");
                            if (showInfobox)
                            {
                                UserDialogs.Instance.ShowLoading(@"Quizkneipen werden aktualisiert...");
                            }
                            await App.dbConnectionManager.RetrieveAllQuizPubsAsync();
                            tableUpdated = true;
                            if (showInfobox)
                            {
                                UserDialogs.Instance.HideLoading();
                            }
                        }
                        else
                        {
                            Logger.Debug($"No need to refresh quizpubs because last update was on {Settings.LastRetrievalQuizPubs}.");
                        }
                        break;
                    case UpdateRequests.QuizRanking:
                        if (alwaysUpdate || Settings.isUpdateNecessary(Settings.LastRetrievalQuizRankings, 1440/*24h*/))
                        {
                            Logger.Debug("Updating quizranking...");
                            if (showInfobox)
                            {
                                UserDialogs.Instance.ShowLoading(@"Quizranglisten werden aktualisiert...");
                            }
                            await App.dbConnectionManager.RetrieveAllQuizRankingsAsync();
                            tableUpdated = true;
                            if (showInfobox)
                            {
                                UserDialogs.Instance.HideLoading();
                            }
                        }
                        else
                        {
                            Logger.Debug($"No need to refresh quizranking because last update was on {Settings.LastRetrievalQuizPubs}.");
                        }
                        break;
                    case UpdateRequests.Configuration:
                        if (alwaysUpdate || Settings.isUpdateNecessary(Settings.LastRetrievalConfigValues, 60))
                        {
                            Logger.Debug("Updating config values...");
                            if (showInfobox)
                            {
                                UserDialogs.Instance.ShowLoading("Konfiguration wird aktualisiert...");
                            }
                            await App.dbConnectionManager.RetrieveAllConfigValuesAsync();
                            tableUpdated = true;
                            if (showInfobox)
                            {
                                UserDialogs.Instance.HideLoading();
                            }
                        }
                        else
                        {
                            Logger.Debug($"No need to refresh Configuration because last update was on {Settings.LastRetrievalConfigValues}.");
                        }
                        break;
                    case UpdateRequests.Login:
                        // The Login case is keyed on LastLoginOnServer and refreshes through
                        // RetrieveAllQuestionsAsync, the call the Questions branch starts with.
                        // This matches the silent refresh, which treats login as covered and
                        // starts no task of its own for it.
                        if (alwaysUpdate || Settings.isUpdateNecessary(Settings.LastLoginOnServer, 60))
                        {
                            Logger.Debug("Updating login...");
                            if (showInfobox)
                            {
                                UserDialogs.Instance.ShowLoading("Benutzerdaten werden aktualisiert...");
                            }
                            await App.dbConnectionManager.RetrieveAllQuestionsAsync();
                            tableUpdated = true;
                            if (showInfobox)
                            {
                                UserDialogs.Instance.HideLoading();
                            }
                        }
                        else
                        {
                            Logger.Debug("No need to refresh Login because last update was on " + Settings.LastLoginOnServer.ToString() + ".");
                        }
                        break;
                    case UpdateRequests.Ranking:
                        if (alwaysUpdate || Settings.isUpdateNecessary(Settings.LastRetrievalUserRanking, 60))
                        {
                            Logger.Debug("Updating Ranking...");
                            if (showInfobox)
                            {
                                UserDialogs.Instance.ShowLoading("Rangliste wird aktualisiert...");
                            }
                            await App.dbConnectionManager.RetrieveRankingAsync();
                            tableUpdated = true;
                            if (showInfobox)
                            {
                                UserDialogs.Instance.HideLoading();
                            }
                        }
                        else
                        {
                            Logger.Debug("No need to refresh Ranking because last update was on " + Settings.LastRetrievalUserRanking.ToString() + ".");
                        }
                        break;
                    case UpdateRequests.QuizRoundSponsors:
                        // Sponsors count as stale here after 60 minutes, while the silent bulk
                        // refresh waits a full day for them.
                        if (alwaysUpdate || Settings.isUpdateNecessary(Settings.LastRetrievalQuizRoundSponsors, 60))
                        {
                            Logger.Debug("Updating Quiz Round Sponsors...");
                            if (showInfobox)
                            {
                                UserDialogs.Instance.ShowLoading("Quiz Runden Sponsoren werden aktualisiert...");
                            }
                            await App.dbConnectionManager.RetrieveQuizRoundSponsorsAsync();
                            tableUpdated = true;
                            if (showInfobox)
                            {
                                UserDialogs.Instance.HideLoading();
                            }
                        }
                        else
                        {
                            Logger.Debug("No need to refresh Ranking because last update was on " + Settings.LastRetrievalUserRanking.ToString() + ".");
                        }
                        break;
                    case UpdateRequests.UserOptions:
                        // User options and interests use a one-day age. The silent refresh fetches
                        // user options through a different retrieval method.
                        if (alwaysUpdate || Settings.isUpdateNecessary(Settings.LastRetrievalUserOptions, 1440/*24h*/))
                        {
                            Logger.Debug("Updating List of all available useroptions...");
                            if (showInfobox)
                            {
                                UserDialogs.Instance.ShowLoading(@"Optionen werden aktualisiert...");
                            }
                            await App.dbConnectionManager.RetrieveAllUserOptionsAsync();
                            tableUpdated = true;
                            if (showInfobox)
                            {
                                UserDialogs.Instance.HideLoading();
                            }
                        }
                        else
                        {
                            Logger.Debug("No need to refresh List of User Options because last update was on " + Settings.LastRetrievalUserOptions.ToString() + ".");
                        }
                        break;
                    case UpdateRequests.Interests:
                        if (alwaysUpdate || Settings.isUpdateNecessary(Settings.LastRetrievalInterests, 1440/*24h*/))
                        {
                            Logger.Debug("Updating List of all available interests...");
                            if (showInfobox)
                            {
                                UserDialogs.Instance.ShowLoading(@"Interessen werden aktualisiert...");
                            }
                            await App.dbConnectionManager.RetrieveAllInterestsAsync();
                            tableUpdated = true;
                            if (showInfobox)
                            {
                                UserDialogs.Instance.HideLoading();
                            }
                        }
                        else
                        {
                            Logger.Debug("No need to refresh List of Interests because last update was on " + Settings.LastRetrievalUserOptions.ToString() + ".");
                        }
                        break;
                    case UpdateRequests.MediaNews:
                        if (alwaysUpdate || Settings.isUpdateNecessary(Settings.LastRetrievalMediaNews, 60))
                        {
                            Logger.Debug("Updating MediaNews...");
                            if (showInfobox && tapPush==false)
                            {
                                UserDialogs.Instance.ShowLoading("Medien werden aktualisiert...");
                            }
                            await App.dbConnectionManager.RetrieveAllMediaNewsAsync();
                            tableUpdated = true;
                            if (showInfobox && tapPush==false)
                            {
                                UserDialogs.Instance.HideLoading();
                            }
                        }
                        else
                        {
                            Logger.Debug("No need to refresh MediaNews because last update was on " + Settings.LastRetrievalQuestions.ToString() + ".");
                        }
                        break;
                    // Adverts is the only member without a branch. It falls through here without
                    // downloading and still gets both messages.
                    default:
                        break;
                }
            }


            sendResult = tableToUpdate.ToString() + "-Updated";
            //send a message that table is refreshed
            MessagingCenter.Send<object>(Application.Current, sendResult);
            Logger.Debug("Send via MessagingCenter: '" + sendResult + "'");

            Logger.Debug("UpdateTableAsync -> End [Table updated: " + tableUpdated.ToString() +"]");
            return tableUpdated;
        }

        /// <summary>
        /// Updates all tables necessary if needed (or because alwaysUpdate == true).
        /// </summary>
        /// <returns></returns>
        public static async Task<List<string>> updateTablesSilentAsync(bool alwaysUpdate = false)
        {
            // Decides every table's staleness up front, counts how many download tasks that needs,
            // starts all of them into a fixed-size array and awaits them together. The per-flag
            // increments below and the task assignments further down must stay in step: each true
            // flag has to add exactly as many slots as the tasks it later stores. Too few slots
            // raises an index error, caught below; too many leaves null entries that Task.WhenAll
            // rejects.
            var Logger = LogManager.GetCurrentClassLogger();
            Logger.Debug("UpdateTablesSilentAsync -> Start (Always update: " + alwaysUpdate.ToString() + ").");
            List<string> refreshedTables = new List<string>();

            // Nothing is downloaded before a user GUID exists; that path only logs and returns the
            // empty list.
            if (Settings.UserGUID != Guid.Empty)
            {
                //For a new installation (or cleared app data) it will be retrieved in the login process anyway
                var DebugSummary = new List<string>();
                // This start line is the only summary entry. It is written to the log after the
                // downloads finish.
                DebugSummary.Add("UpdateTablesSilentAsync start at " + DateTime.Now.ToString("T") + ".");
                // The stopwatch is only restarted and stopped around the parallel downloads, so
                // the logged duration leaves out the staleness checks and the count queries.
                var timer = new Stopwatch();

                // Without connectivity no download starts and only the start and end lines are
                // logged.
                if (await ConnectivityCheck.IsConnectedAsync(true, true))
                {
                    int updates = 0;
                    // alwaysUpdate forces these eleven flags. The next five, quotes through
                    // interests, follow only their timestamps, so a forced refresh still skips
                    // them while they are fresh.
                    bool updateQuestions = (alwaysUpdate || Settings.isUpdateNecessary(Settings.LastRetrievalQuestions, Constants.questionsUpdateInterval));
                    bool updateAnswers = (alwaysUpdate || Settings.isUpdateNecessary(Settings.LastRetrievalQuestionAnswers, 15));
                    bool updateFriends = (alwaysUpdate || Settings.isUpdateNecessary(Settings.LastRetrievalFriends, 1440/*24h*/));
                    bool updateNews = (alwaysUpdate || Settings.isUpdateNecessary(Settings.LastRetrievalNews, 15));
                    bool updateLogin = (alwaysUpdate || Settings.isUpdateNecessary(Settings.LastLoginOnServer, 60));
                    bool updateRanking = (alwaysUpdate || Settings.isUpdateNecessary(Settings.LastRetrievalUserRanking, 60));
                    bool updateConfigValues = (alwaysUpdate || Settings.isUpdateNecessary(Settings.LastRetrievalConfigValues, 60));
                    bool updateQuizRounds = (alwaysUpdate || Settings.isUpdateNecessary(Settings.LastRetrievalQuizRounds, 60));
                    bool updateQuizRanking = (alwaysUpdate || Settings.isUpdateNecessary(Settings.LastRetrievalQuizRankings, 60));
                    bool updateQuizRoundSponsors = (alwaysUpdate || Settings.isUpdateNecessary(Settings.LastRetrievalQuizRoundSponsors, 1440/*24h*/));
                    bool updateMediaNews = (alwaysUpdate || Settings.isUpdateNecessary(Settings.LastRetrievalMediaNews, 60));
                    var updateQuotes = Settings.isUpdateNecessary(Settings.LastRetrievalQuotes, 1440/*24h*/);
                    var updateUserOptions = Settings.isUpdateNecessary(Settings.LastRetrievalUserOptions, 1440/*24h*/);
                    var updateComments = Settings.isUpdateNecessary(Settings.LastRetrievalComments, 60);
                    var updateQuizPubs = Settings.isUpdateNecessary(Settings.LastRetrievalQuizPubs, 1440/*24h*/);
                    var updateInterests = Settings.isUpdateNecessary(Settings.LastRetrievalInterests, 1440/*24h*/);

                    //check for at least one entry in questions
                    if (updateQuestions == false)
                    {
                        // Even when questions are fresh by time, an empty local questions, options
                        // or conditions table forces the three-task question reload. The checks
                        // stop at the first empty table found.
                        if (await App.dbConnectionManager.CountAllQuestionsAsync(true, true) == 0)
                        {
                            Logger.Debug("No questions found in local DB. Need to reload!");
                            updateQuestions = true;
                        }
                        else if (await App.dbConnectionManager.CountallQuestionOptionsAsync() == 0)
                        {
                            Logger.Debug("No question options found in local DB. Need to reload.");
                            updateQuestions = true;
                        }
                        else if (await App.dbConnectionManager.CountallQuestionConditionsAsync() == 0)
                        {
                            Logger.Debug("No question conditions found in local DB. Need to reload.");
                            updateQuestions = true;
                        }
                    }

                    //update the questions table also updates question conditions and options
                    updates += updateQuestions ? 3 : 0;
                    // Each flag adds the number of tasks it will place in the array: three for
                    // questions (questions, conditions, options), two for quiz ranking (rankings
                    // and quiz questions), one for every other flag. Example with alwaysUpdate
                    // true and the five timestamp-only tables fresh: 3 + 1 answers + 1 friends + 1
                    // news + 1 config + 1 login + 1 ranking + 1 quiz rounds + 2 quiz ranking + 1
                    // sponsors + 1 media news = 14. After the login slot is removed, 13 tasks are
                    // created.
                    updates += updateAnswers ? 1 : 0;
                    updates += updateFriends ? 1 : 0;
                    updates += updateNews ? 1 : 0;
                    updates += updateQuotes ? 1 : 0;
                    updates += updateConfigValues ? 1 : 0;
                    updates += updateLogin ? 1 : 0;
                    updates += updateRanking ? 1 : 0;
                    updates += updateComments ? 1 : 0;
                    updates += updateQuizRounds ? 1 : 0;
                    updates += updateQuizPubs ? 1 : 0;
                    updates += updateQuizRanking ? 2 : 0;//this update calls two async procedures!
                    updates += updateQuizRoundSponsors ? 1 : 0;
                    updates += updateUserOptions ? 1 : 0;
                    updates += updateInterests ? 1 : 0;
                    updates += updateMediaNews ? 1 : 0;

                    Logger.Debug(updates.ToString() + " updates necessary.");

                    //debug some stuff:
                    if (updates > 0)
                    {
                        // These lines only log each flag with its timestamp; they do not change
                        // the count.
                        Logger.Debug("Updating Questions: {0}. Last Update: {1}.", updateQuestions.ToString(), Settings.LastRetrievalQuestions.ToString());
                        Logger.Debug("Updating Answers: {0}. Last Update: {1}.", updateAnswers.ToString(), Settings.LastRetrievalQuestionAnswers.ToString());
                        Logger.Debug("Updating Friends: {0}. Last Update: {1}.", updateFriends.ToString(), Settings.LastRetrievalFriends.ToString());
                        Logger.Debug("Updating News: {0}. Last Update: {1}.", updateNews.ToString(), Settings.LastRetrievalNews.ToString());
                        Logger.Debug("Updating Quotes: {0}. Last Update: {1}.", updateQuotes.ToString(), Settings.LastRetrievalQuotes.ToString());
                        Logger.Debug("Updating Config: {0}. Last Update: {1}.", updateConfigValues.ToString(), Settings.LastRetrievalConfigValues.ToString());
                        Logger.Debug("Updating Login: {0}. Last Update: {1}.", updateLogin.ToString(), Settings.LastLoginOnServer.ToString());
                        Logger.Debug("Updating Ranking: {0}. Last Update: {1}.", updateRanking.ToString(), Settings.LastRetrievalUserRanking.ToString());
                        Logger.Debug("Updating Comments: {0}. Last Update: {1}.", updateComments.ToString(), Settings.LastRetrievalComments.ToString());
                        Logger.Debug("Updating QuizPubs: {0}. Last Update: {1}.", updateQuizPubs.ToString(), Settings.LastRetrievalQuizPubs.ToString());
                        Logger.Debug("Updating QuizRounds: {0}. Last Update: {1}.", updateQuizRounds.ToString(), Settings.LastRetrievalQuizRounds.ToString());
                        Logger.Debug("Updating QuizRanking: {0}. Last Update: {1}.", updateQuizRanking.ToString(), Settings.LastRetrievalQuizRankings.ToString());
                        Logger.Debug("Updating QuizRoundSponsors: {0}. Last Update: {1}.", updateQuizRoundSponsors.ToString(), Settings.LastRetrievalQuizRoundSponsors.ToString());
                        Logger.Debug("Updating MediaNews: {0}. Last Update: {1}.", updateMediaNews.ToString(), Settings.LastRetrievalMediaNews.ToString());
                        Logger.Debug($"Updating UserOptions: {updateUserOptions}. Last Update: {Settings.LastRetrievalUserOptions}.");
                        Logger.Debug($"Updating Interests: {updateInterests}. Last Update: {Settings.LastRetrievalInterests}");
                    }

                    //the login needs no task of its own
                    if (updateLogin)
                    {
                        // Login was counted above only for the log output. Removing its slot here
                        // keeps the array length equal to the number of tasks assigned below, none
                        // of which is a login task.
                        updates -= 1;
                    }

                    // If login was the only stale item, the count drops to zero here and the else
                    // branch logs that everything is current.
                    if (updates > 0)
                    {
                        timer.Restart();

                        //start all necessary update tasks and wait for them
                        try
                        {
                            // Each Retrieve call starts its work when it is invoked. The downloads
                            // therefore run concurrently from the moment they are stored, not from
                            // when WhenAll is reached.
                            var tasks = new System.Threading.Tasks.Task<bool>[updates];
                            int taskNumber = 0;
                            if (updateQuestions)
                            {
                                // taskNumber is the next free slot and is advanced after every
                                // store. The debug line prints it one-based, for example 'Task 1
                                // of 13'.
                                tasks[taskNumber] = App.dbConnectionManager.RetrieveAllQuestionsAsync();
                                Logger.Debug($"----------> Task {taskNumber + 1} of {updates}: RetrieveAllQuestions");
                                taskNumber += 1;
                                tasks[taskNumber] = App.dbConnectionManager.RetrieveAllQuestionConditionsAsync();
                                Logger.Debug($"----------> Task {taskNumber + 1} of {updates}: RetrieveAllQuestionConditions");
                                taskNumber += 1;
                                tasks[taskNumber] = App.dbConnectionManager.RetrieveAllQuestionOptionsAsync();
                                Logger.Debug($"----------> Task {taskNumber + 1} of {updates}: RetrieveAllQuestionOptions");
                                taskNumber += 1;
                            }
                            if (updateAnswers)
                            {
                                tasks[taskNumber] = App.dbConnectionManager.RetrieveAllQuestionAnswersAsync();
                                Logger.Debug($"----------> Task {taskNumber + 1} of {updates}: RetrieveAllQuestionAnswers");
                                taskNumber += 1;
                            }
                            if (updateComments)
                            {
                                tasks[taskNumber] = App.dbConnectionManager.RetrieveAllQuestionCommentsAsync();
                                Logger.Debug($"----------> Task {taskNumber + 1} of {updates}: RetrieveAllQuestionComments");
                                taskNumber += 1;
                            }
                            if (updateFriends)
                            {
                                tasks[taskNumber] = App.dbConnectionManager.RetrieveAllFriendsAndUserAsync();
                                Logger.Debug($"----------> Task {taskNumber + 1} of {updates}: RetrieveAllFriendsAndUser");
                                taskNumber += 1;
                            }
                            if (updateNews)
                            {
                                tasks[taskNumber] = App.dbConnectionManager.RetrieveAllNewsAsync();
                                Logger.Debug($"----------> Task {taskNumber + 1} of {updates}: RetrieveAllNews");
                                taskNumber += 1;
                            }
                            if (updateQuotes)
                            {
                                tasks[taskNumber] = App.dbConnectionManager.RetrieveAllQuotesAsync();
                                Logger.Debug($"----------> Task {taskNumber + 1} of {updates}: RetrieveAllQuotes");
                                taskNumber += 1;
                            }
                            if (updateQuizRounds)
                            {
                                tasks[taskNumber] = App.dbConnectionManager.RetrieveAllQuizroundsAsync();
                                Logger.Debug($"----------> Task {taskNumber + 1} of {updates}: RetrieveAllQuizrounds");
                                taskNumber += 1;
                            }
                            if (updateQuizRoundSponsors)
                            {
                                tasks[taskNumber] = App.dbConnectionManager.RetrieveQuizRoundSponsorsAsync();
                                Logger.Debug($"----------> Task {taskNumber + 1} of {updates}: RetrieveQuizRoundSponsorsAsync");
                                taskNumber += 1;
                            }
                            if (updateQuizPubs)
                            {
                                tasks[taskNumber] = App.dbConnectionManager.RetrieveAllQuizPubsAsync();
                                Logger.Debug($"----------> Task {taskNumber + 1} of {updates}: RetrieveAllQuizPubs");
                                taskNumber += 1;
                            }
                            // The quiz ranking flag also reloads quiz questions, which is why it
                            // was counted as two slots.
                            if (updateQuizRanking)
                            {
                                tasks[taskNumber] = App.dbConnectionManager.RetrieveAllQuizRankingsAsync();
                                Logger.Debug($"----------> Task {taskNumber + 1} of {updates}: RetrieveAllQuizRankings");
                                taskNumber += 1;
                                tasks[taskNumber] = App.dbConnectionManager.RetrieveAllQuizQuestionsAsync();
                                Logger.Debug($"----------> Task {taskNumber + 1} of {updates}: RetrieveAllQuizQuestions");
                                taskNumber += 1;
                            }
                            if (updateConfigValues)
                            {
                                tasks[taskNumber] = App.dbConnectionManager.RetrieveAllConfigValuesAsync();
                                Logger.Debug($"----------> Task {taskNumber + 1} of {updates}: RetrieveAllConfigValues");
                                taskNumber += 1;
                            }
                            if (updateRanking)
                            {
                                tasks[taskNumber] = App.dbConnectionManager.RetrieveRankingAsync();
                                Logger.Debug($"----------> Task {taskNumber + 1} of {updates}: RetrieveRanking");
                                taskNumber += 1;
                            }
                            if (updateUserOptions)
                            {
                                // Like every entry, this call has to return Task<bool> to be
                                // stored in the array.
                                tasks[taskNumber] = App.dbConnectionManager.RetrieveAllUserOptionsIsSuccessfullAsync();
                                Logger.Debug($"----------> Task {taskNumber + 1} of {updates}: RetrieveAllUserOptions");
                                taskNumber += 1;
                            }
                            if (updateInterests)
                            {
                                tasks[taskNumber] = App.dbConnectionManager.RetrieveAllInterestsAsync();
                                Logger.Debug($"----------> Task {taskNumber + 1} of {updates}: RetrieveAllInterests");
                                taskNumber += 1;
                            }
                            if(updateMediaNews)
                            {
                                tasks[taskNumber] = App.dbConnectionManager.RetrieveAllMediaNewsAsync();
                                Logger.Debug($"----------> Task {taskNumber + 1} of {updates}: RetrieveAllMediaNews");
                                taskNumber += 1;
                            }
                            // WhenAll waits for every task. If one or more fail, await rethrows
                            // the first exception, the catch handles it, and the timing line is
                            // skipped while the summary lines below are still logged.
                            await Task.WhenAll(tasks);
                            timer.Stop();
                            Logger.Debug($"Finished loading {updates} tables in {timer.ElapsedMilliseconds} Milliseconds.");
                        }
                        catch (Exception ex)
                        {
                            // A failed download is reported through TrackException, and the method
                            // still completes normally instead of passing the error on.
                            Helpers.General.TrackException("Error on downloading newest data.", ex);
                        }

                        Logger.Debug("Finished updating " + updates.ToString() + " datatables.");
                        foreach (var line in DebugSummary)
                        {
                            Logger.Debug(line);
                        }
                    }
                    else
                    {
                        Logger.Debug("All tables are up to date, no updates necessary.");
                    }
                }
            }
            else
            {
                Logger.Debug("User ID is empty so nothing needs to be done. User first has to login or decide to stay anonymous.");
            }

            Logger.Debug("Number of refreshed tables: " + refreshedTables.Count.ToString() + ".");
            foreach (var tableName in refreshedTables)
            {
                Logger.Debug(tableName);
            }
            Logger.Debug("UpdateTablesAsync -> End (Always update: " + alwaysUpdate.ToString() + ").");
            return refreshedTables;
        }

        /// <summary>
        /// Returns the german date in a user friendly style.
        /// Does NOT convert the given date to German time.
        /// Gives back time when its from today.
        /// </summary>
        /// <param name="localDate">Local time!</param>
        /// <param name="showTimeIfLately"></param>
        /// <param name="shortMonth"></param>
        /// <returns></returns>
        public static string CreateUserFriendlyDate(DateTime localDate, bool showTimeIfLately, bool shortMonth)
        {
            // The German culture applies to the month names in the 'dd. MMM(M)' formats; the HH:mm
            // time is formatted with the current culture.
            var culture = new CultureInfo("de-DE");
            string dateInUserFriendlyFormat;

            var currentDate = DateTime.Today;
            // The int cast truncates toward zero, so 59 minutes 50 seconds gives 59. A date in the
            // future gives a negative count.
            var minutes = (int)(DateTime.Now - localDate).TotalMinutes;
            
            // Differences under a minute, including under a minute into the future, read as
            // 'Gerade eben'. A difference of 1 takes the singular and 2 to 59 minutes the plural,
            // so 25 minutes ago gives 'Vor 25 Minuten'.
            if(minutes == 0)
            {
                dateInUserFriendlyFormat = "Gerade eben";
            }
            else if (minutes == 1)
            {
                dateInUserFriendlyFormat = "Vor 1 Minute";
            }
            else if (minutes >= 0 && minutes < 60)
            {
                dateInUserFriendlyFormat = "Vor " + minutes.ToString() + " Minuten";
            }
            else
            {
                // From an hour on, the comparison switches to calendar days: today's midnight
                // minus the date's midnight. So 23:30 yesterday seen at 00:30 is 60 minutes and
                // day 1, giving 'Gestern'.
                var days = (int)(currentDate - localDate.Date).TotalDays;

                if (days == 0)
                {
                    dateInUserFriendlyFormat = "Heute";
                }
                else if (days == 1)
                {
                    dateInUserFriendlyFormat = "Gestern";
                }
                else if (days == 2)
                {
                    dateInUserFriendlyFormat = "Vorgestern";
                }
                else
                {
                    // For dates more than two days back the text is day plus month name, with the
                    // year only when it differs from the current year; shortMonth picks the
                    // abbreviated month name.
                    string monthformat;
                    if (shortMonth)
                    {
                        monthformat = "MMM";
                    }
                    else
                    {
                        monthformat = "MMMM";
                    }
                    //zB: 21. Mai
                    if (localDate.Year == currentDate.Year)
                    {
                        dateInUserFriendlyFormat = localDate.ToString("dd. " + monthformat, culture);
                    }
                    else
                    {
                        dateInUserFriendlyFormat = localDate.ToString("dd. " + monthformat + " yyyy", culture);
                    }
                }

                // A time is appended only when the day count is 2 or less (future dates qualify,
                // since their count is negative), only when showTimeIfLately is set, and only when
                // the value's UTC hour or minute is non-zero; a stamp exactly on UTC midnight
                // stays without time. Example: yesterday at 09:53 local with showTimeIfLately true
                // gives 'Gestern, 09:53'.
                if ((days <= 2 && (localDate.ToUniversalTime().Hour > 0 || localDate.ToUniversalTime().Minute > 0)) && showTimeIfLately)
                {
                    //Format zB: Gestern, 09:53
                    dateInUserFriendlyFormat = dateInUserFriendlyFormat + ", " + localDate.ToString("HH:mm");
                }
            }

            return dateInUserFriendlyFormat;
        }

        /// <summary>
        /// Returns the german date in a user friendly style.
        /// Does NOT convert the given date to German time.
        /// Always appends the time.
        /// </summary>
        /// <param name="localDate">Local time!</param>
        /// <param name="showTimeIfLately"></param>
        /// <param name="shortMonth"></param>
        /// <returns></returns>
        public static string CreateDateTime(DateTime localDate, bool showTimeIfLately, bool shortMonth)
        {
            // Uses the same day logic as CreateUserFriendlyDate, without the minute texts and
            // without 'Vorgestern', and always appends the time. Today at 14:05 gives 'Heute,
            // 14:05'; two days ago gives day and month name plus the time.
            var culture = new CultureInfo("de-DE");

            var currentDate = DateTime.Today;
            // The day count comes from calendar dates, so anything from yesterday counts as 1
            // whatever the hour.
            var days = (int)(currentDate - localDate.Date).TotalDays;

            string dateInUserFriendlyFormat;
            if (days == 0)
            {
                dateInUserFriendlyFormat = "Heute";
            }
            else if (days == 1)
            {
                dateInUserFriendlyFormat = "Gestern";
            }
            else
            {
                string monthformat;
                if (shortMonth)
                {
                    monthformat = "MMM";
                }
                else
                {
                    monthformat = "MMMM";
                }
                //zB: 21. Mai
                if (localDate.Year == currentDate.Year)
                {
                    dateInUserFriendlyFormat = localDate.ToString("dd. " + monthformat, culture);
                }
                else
                {
                    dateInUserFriendlyFormat = localDate.ToString("dd. " + monthformat + " yyyy", culture);
                }
            }

            dateInUserFriendlyFormat = dateInUserFriendlyFormat + ", " + localDate.ToString("HH:mm");

            return dateInUserFriendlyFormat;
        }

        /// <summary>
        /// Convert the date into a user friendly format.
        /// Does NOT convert the given date to German time.
        /// Use only for messages which are OLDER the last weeks.
        /// </summary>
        /// <param name="localDate">Local time!</param>
        /// <returns></returns>
        public static string CreateUserFriendlyLongDate(DateTime localDate)
        {
            // Today shows only the clock time with 'Uhr', yesterday adds the prefix 'Gestern - ',
            // and anything older is day.month.year without leading zeros. A message from today at
            // 08:15 shows '08:15 Uhr'.
            string dateInUserFriendlyFormat;

            var currentDate = DateTime.Today;
            var days = (int)(currentDate - localDate.Date).TotalDays;

            if (days == 0)
            {
                dateInUserFriendlyFormat = localDate.ToString("HH:mm") + " Uhr";
            }
            else if (days == 1)
            {
                dateInUserFriendlyFormat = "Gestern - " + localDate.ToString("HH:mm") + " Uhr";
            }
            else
            {
                dateInUserFriendlyFormat = localDate.ToString("d.M.yyyy");
            }

            return dateInUserFriendlyFormat;
        }

        /// <summary>
        /// Returns the german date in a user friendly style.
        /// showTimeIfLately = false (never)
        /// shortMonth = true
        /// </summary>
        /// <param name="localDate"></param>
        /// <returns></returns>
        public static string CreateUserFriendlyShortDate(DateTime localDate)
        {
            // Produces compact relative ages: under an hour 'N min', under a day whole hours 'N
            // h', then calendar days 'N T' up to six, then week buckets 1 W, 2 W and 3 W, and from
            // four weeks on the date as dd.MM.yy.
            var culture = new CultureInfo("de-DE");
            string dateInUserFriendlyFormat;

            var currentDate = DateTime.Today;
            var minutes = (int)(DateTime.Now - localDate).TotalMinutes;

            // Covers 0 to 59 minutes, so 42 gives '42 min'. Zero gives '0 min' rather than a 'just
            // now' text.
            if (minutes >= 0 && minutes < 60)
            {
                dateInUserFriendlyFormat = $"{minutes} min";
            }
            else if (minutes >= 60 && minutes < 1440)
            {
                // Hours are computed again from the time difference and truncated, so 119 minutes
                // reads '1 h'.
                var hours = (int) (DateTime.Now - localDate).TotalHours;
                dateInUserFriendlyFormat = $"{hours} h";
            }
            else
            {
                // From 1440 minutes on, the count switches to calendar days. At 10:00, a post from
                // 09:00 yesterday reads '1 T' and one from 23:00 two days back reads '2 T'.
                var days = (int)(currentDate - localDate.Date).TotalDays;
                // Week buckets by day count: 7 to 13 gives '1 W', 14 to 20 gives '2 W', 21 to 27
                // gives '3 W'.
                if (days < 7)
                {
                    dateInUserFriendlyFormat = $"{days} T";
                }
                else if (days < 14)
                {
                    dateInUserFriendlyFormat = "1 W";
                }
                else if (days < 21)
                {
                    dateInUserFriendlyFormat = "2 W";
                }
                else if (days < 28)
                {
                    dateInUserFriendlyFormat = "3 W";
                }
                else if (localDate.Equals(new DateTime().ToLocalTime()))
                {
                    // A localDate equal to DateTime.MinValue passed through ToLocalTime gives an
                    // empty string instead of a printed date.
                    dateInUserFriendlyFormat = "";
                }
                else
                {
                    dateInUserFriendlyFormat = localDate.ToString("dd.MM.yy", culture);
                }
            }

            return dateInUserFriendlyFormat;
        }

        /// <summary>
        /// Returns the german date in a user friendly style.
        ///  Converts the given UTC date to local time.
        ///  Uses wordBeforeTime parameter for time (e.g. 'manana' for a Mañana Session).
        /// </summary>
        /// <param name="utcDate"></param>
        /// <returns></returns>
        public static string CreateUserFriendlyFutureDate(DateTime utcDate, string wordBeforeTime)
        {
            try
            {
                // The UTC value is converted to device local time first. A whole hour shows
                // two-digit hours ('20 Uhr', '09 Uhr'); any other time drops the leading zero
                // ('9:30 Uhr').
                var localDate = utcDate.ToLocalTime();
                var time = localDate.Minute == 0 ? localDate.ToString("HH") + " Uhr" : localDate.ToString("H:mm") + " Uhr";
                // When the converted date equals today's UTC date, only the word and the time are
                // returned; the word 'ab' at 20:00 gives 'ab 20 Uhr'. Otherwise 'am' plus day,
                // full month name and year come first, formatted with the current culture.
                return localDate.Date == DateTime.UtcNow.Date
                    ? $"{wordBeforeTime} {time}"
                    : string.Format("am {0:d. MMMM yyyy} {1} {2}", localDate, wordBeforeTime, time);
            }
            catch (Exception e)
            {
                // Any failure in the conversion or the formatting falls back to a fixed German
                // text instead of throwing.
                TrackException("Error computing Future Date to Text.", e);
                return "nach Quizende";
            }
        }

        /// <summary>
        /// Sends a feedback message to the support team.
        /// </summary>
        public static async Task SendFeedbackAsync()
        {
            // Uses 'Feedback' as the subject for both the log upload and the mail.
            await SendFeedbackAsync("Feedback");
        }

        /// <summary>
        /// Sends the given message as feedback to the support team.
        /// </summary>
        /// <param name="subject"></param>
        public static async Task SendFeedbackAsync(string subject)
        {
            // The log files are zipped and posted first, with the subject as report text and
            // 'Feedback' as frequency. The mail is opened afterwards, whatever that upload
            // returned.
            await ZipAndSendLogFilesAsync(subject, "Feedback");

            // The body starts with four blank lines for the user's own text. After them come a
            // marker line and then, separated by spaces, the app version, platform, OS version,
            // user GUID, the app's own device ID and the plugin's device ID.
            var Content = string.Format(@"{0}{0}{0}{0}---Support-Information---{0} {1} {2} {3} {4} {5} {6}",
                Environment.NewLine,
                Settings.CurrentAppVersion,
                CrossDeviceInfo.Current.Platform.ToString(),
                CrossDeviceInfo.Current.Version,
                Settings.UserGUID.ToString(),
                Settings.LanneViaDeviceID.ToString(),
                CrossDeviceInfo.Current.Id
                );

			// Subject and body are escaped before they go into the mailto URI, so spaces and line
			// breaks become percent escapes. The launch call is not awaited.
			Launcher.OpenAsync(new Uri("mailto:support@helpdesk.example?subject=" + Uri.EscapeUriString(subject) + "&body=" + Uri.EscapeUriString(Content)));
        }

        /// <summary>
        /// Convert the Image to an ByteArray.
        /// </summary>
        /// <param name="currentImage">Image</param>
        /// <returns></returns>
        public static Byte[] ImageToByteArray(MediaFile currentImage)
		{
			byte[] pictureAsByteArray;
            using (MemoryStream memory = new MemoryStream())
            {
                // Copies the media file's whole stream into memory. ToArray takes a copy of the
                // bytes before the using block disposes the memory stream.
                currentImage.GetStream().CopyTo(memory);
                pictureAsByteArray = memory.ToArray();
            }

			return pictureAsByteArray;
		}

        /// <summary>
        /// Opens the the Settings of the App to give the user the possibility to Allow or Deny App Autorisations(permissions).
        /// </summary>
		public static void OpenAppSettings()
		{
			// The event is tracked first, before the platform IAppSettingsHelper opens the
			// settings screen.
			TrackEvent("Open App Settings.");
            DependencyService.Get<IAppSettingsHelper>().OpenAppSettings();
		}

        /// <summary>
        /// Convert Number to Text.
        /// Currently only numbers between 2 and 12 are Converted.
        /// Other numbers are given back as number itself.
        /// </summary>
        /// <param name="number">Number to Convert.</param>
        /// <returns>Converted Number.</returns>
		public static string NumberToText(int number)
		{
			// Numbers 2 to 12 become lower-case German words. Anything else, including 0, 1 and
			// negatives, comes back as digits, so 13 gives '13'.
			switch (number)
			{
              
				case 2: return "zwei";
                case 3: return "drei";
                case 4: return "vier";
                case 5: return "fünf";
                case 6: return "sechs";
				case 7: return "sieben";
                case 8: return "acht";
                case 9: return "neun";
                case 10: return "zehn";
                case 11: return "elf";
                case 12: return "zwölf";
                default: return number.ToString();
            }
		}

        /// <summary>
        /// Creates the swipe information to inform the user about the possibility to swipe so that he doesn't miss this crucial business.
        /// </summary>
        /// <returns></returns>
		public static View CreateSwipeInfo()
		{
			// Builds a grid with two star-sized rows and puts a looping, auto-playing Lottie
			// swipe-left animation into row 0, column 0; the second row holds nothing.
			var grd = new Grid();
			var rdPlaceHolder = new RowDefinition();
			rdPlaceHolder.Height = GridLength.Star;
			grd.RowDefinitions.Add(rdPlaceHolder);
			grd.RowDefinitions.Add(rdPlaceHolder);

			var lottieSwipeLeft = new AnimationView
			{
                Animation = "swipe_left.json",
				Loop = true,
				IsPlaying = true,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			grd.Children.Add(lottieSwipeLeft, 0, 0); // Left

            return grd;
		}

        /// <summary>
        /// Formats the Date in a Germanic manner.
        /// </summary>
        /// <param name="date"></param>
        /// <param name="format"></param>
        /// <returns></returns>
		public static string FormatGermanDate(DateTime date, string format)
		{
            // Formats with the German culture, so names in the pattern come out in German; 'dddd',
            // for example, gives the German weekday name.
            var culture = new CultureInfo("de-DE");
            var returnThis = date.ToString(format, culture);
            return returnThis;
        }

        /// <summary>
		/// Does the Housekeeping Jobs.
		/// Should be called inbetween the login task and the menu task always after table update routine.
		/// </summary>
		public static async Task<bool> DoHousekeepingJobs()
        {
            // Runs three steps in order: clears the local question search table, caches a config
            // value in Settings, then marks housekeeping as done. An exception from either awaited
            // call propagates before the done flag is set; otherwise the result is true.
            var Logger = LogManager.GetCurrentClassLogger();
            Logger.Debug("DoHousekeepingJobs -> Start.");

            //delete table questions_search because it might contain old entries
            await App.dbConnectionManager.DeleteSearchQuestionsAsync();
            Logger.Debug("Deleted old Questions Search Table.");

            //preload config value to avoid flickering
            //when loading answer page first time the tab shouldn't be visible an often switch to visible
            Settings.ShowMyTeamTabOnAnswerPage = await ConfigValues.ShowMyTeamTabOnAnswerPageAsync();

            // Set last, so the flag becomes true only after both earlier steps have completed.
            Settings.HousekeepingJobsDone = true;

			Logger.Debug("DoHousekeepingJobs -> End.");
			return true;
		}

        /// <summary>
        /// Sends the log based on how it is configured in config values.
        /// </summary>
        public static async void SendLog()
        {
            // As async void it cannot be awaited, and callers never see its exceptions. It runs
            // synchronously only up to the first await that does not finish at once. Logs are only
            // zipped and posted when the config value enables automatic sending.
            if (await ConfigValues.SendLogToServerAutomaticallyAsync())
            {
                var Logger = LogManager.GetCurrentClassLogger();

                Logger.Debug("Send logs automatically to server (as configured in config values).");

                // Goes through ZipAndSendLogFilesAsync, whose result is true whenever the post
                // finished without an exception.
                var isSent = await ZipAndSendLogFilesAsync("Logfile automatisch gesendet", "AutoReport");
                if (isSent)
                {
                    Logger.Debug("Logfiles sent to server automatically successfull.");
                    //no InfoBox for the user here because of never ending user dialog loading sceen effect for next automatic screenshots
                }
                else
                {
                    Logger.Warn("Could not send Logfiles to server automatically.");
                }
            }
        }

        /// <summary>
        /// Set the Theme to LanneViaTheme.
        /// </summary>
        public static void SetTheme()
        {
            var logger = LogManager.GetCurrentClassLogger();

            // All merged resource dictionaries are cleared before the theme is added, so any
            // dictionary merged earlier is dropped and only this theme remains. If the collection
            // is null, nothing changes.
            var theme = new Themes.LanneViaTheme();
            var mergedDictionaries = Application.Current.Resources.MergedDictionaries;
            if (mergedDictionaries != null)
            {
                mergedDictionaries.Clear();
                mergedDictionaries.Add(theme);
                logger.Debug(string.Format("Set Theme to {0}.", theme));
            }
        }

        /// <summary>
		/// Sets the Loglevel and adjusts the config accordingly.
		/// </summary>
		/// <param name="newLogLevel">Loglevel to Set</param>
		public static void SetLogLevel(string newLogLevel)
        {
            //check if current value and new value are different
            if (newLogLevel != Settings.LogLevel)
            {
                //set new value
                Settings.LogLevel = newLogLevel;
                // A new value is stored and applied only when it differs from the saved one.
                // Calling with the current value does nothing, even if NLog's rules were changed
                // elsewhere.
                SetLogLevel();
            }
        }

        /// <summary>
        /// Sets the Loglevel according to the settings.
        /// </summary>
        public static void SetLogLevel()
        {
            // Maps the stored string to an NLog level. Any value not listed, including null or a
            // differently cased name such as 'debug', falls back to Info.
            var newLogLevel = Settings.LogLevel;

            //convert string to loglevel
            LogLevel LevelToSet;
            switch (newLogLevel)
            {
                case "Trace":
                    LevelToSet = LogLevel.Trace;
                    break;
                case "Debug":
                    LevelToSet = LogLevel.Debug;
                    break;
                case "Info":
                    LevelToSet = LogLevel.Info;
                    break;
                case "Warn":
                    LevelToSet = LogLevel.Warn;
                    break;
                case "Error":
                    LevelToSet = LogLevel.Error;
                    break;
                case "Fatal":
                    LevelToSet = LogLevel.Fatal;
                    break;
                case "Off":
                    LevelToSet = LogLevel.Off;
                    break;
                default:
                    LevelToSet = LogLevel.Info;
                    break;
            }

            var loggingConfiguration = LogManager.Configuration;

            // Without a loaded NLog configuration, logging is disabled and the problem is reported
            // through TrackEvent, which still reaches the analytics services.
            if (loggingConfiguration == null)
            {
                LogManager.DisableLogging();
                General.TrackEvent("Error: NLog is disabled because Config is not found!");
            }
            else
            {
                // NLog counts DisableLogging and EnableLogging calls, so each one is made only
                // when the state actually has to change. This keeps repeated calls from piling up
                // in the counter.
                if (LevelToSet == LogLevel.Off)
                {
                    //disable all logging (if necessary)
                    if (LogManager.IsLoggingEnabled())
                    {
                        LogManager.DisableLogging();
                    }
                }
                else
                {
                    //enable logging (if necessary)
                    if (!LogManager.IsLoggingEnabled())
                    {
                        LogManager.EnableLogging();
                    }

                    //Set Loglevel for all Logging Rules
                    foreach (var logRule in loggingConfiguration.LoggingRules)
                    {
                        // Each rule except the one named 'consolelogger' logs from the chosen
                        // level through Fatal; 'Warn', for example, makes those rules accept Warn,
                        // Error and Fatal. The console rule keeps the levels it already had.
                        if (logRule.RuleName != "consolelogger")
                        {
                            //Rule is not same as debugger/console logger
                            logRule.SetLoggingLevels(LevelToSet, LogLevel.Fatal);
                        }
                    }

                }
            }
        }


        /// <summary>
		/// Zips the specified directory.
		/// </summary>
		/// <returns><c>true</c>, if zip was quicked, <c>false</c> otherwise.</returns>
		/// <param name="directoryToZip">Directory.</param>
		/// <param name="destinationZipFullPath">Destination zip full path.</param>
		public static bool QuickZip(string directoryToZip, string destinationZipFullPath)
        {
            try
            {
                // An existing archive at the destination is removed first, because
                // CreateFromDirectory fails when the target file already exists.
                if (File.Exists(destinationZipFullPath))
                {
                    File.Delete(destinationZipFullPath);
                }

                // A missing source directory returns false, after any old archive has already been
                // deleted.
                if (!System.IO.Directory.Exists(directoryToZip))
                {
                    return false;
                }

                // Passing includeBaseDirectory as true puts the entries under the source folder's
                // own name inside the archive, for example 'logs/nlog.csv' when zipping a folder
                // called logs.
                ZipFile.CreateFromDirectory(directoryToZip, destinationZipFullPath, CompressionLevel.Optimal, true);

                // Success means the archive file exists afterwards. Any exception is written to
                // the console and returns false.
                return File.Exists(destinationZipFullPath);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Passes an empty email address to the full overload.
        /// </summary>
        public static async Task<bool> ZipAndSendLogFilesAsync(string errorText, string errorFrequency)
        {
            return await ZipAndSendLogFilesAsync(errorText, errorFrequency, string.Empty);
        }

        public static async Task<bool> ZipAndSendLogFilesAsync(string errorText, string errorFrequency, string emailAddress)
        {
            var isSent = false;
            try
            {
                // The archive is built by ErrorReportPage.CreateZipFile, not by this class's
                // CreateZipFile, and is posted with the text, the frequency and the address.
                var zipFilename = ErrorReportPage.CreateZipFile();

                var ok = await App.dbConnectionManager.PostErrorReportAsync(errorText, errorFrequency, zipFilename, emailAddress);
                // The archive is deleted only after a successful post, so a failed post leaves it
                // on disk.
                if (ok == true)
                {
                    //delete zip file only if it could be sent to server
                    if (!string.IsNullOrEmpty(zipFilename))
                    {
                        try
                        {
                            File.Delete(zipFilename);
                        }
                        catch (Exception ep)
                        {
                            Helpers.General.TrackException("Error deleting log zip '" + zipFilename + "'", ep);
                        }
                    }
                }

                // Reached whenever the post call returned without throwing, so the result is true
                // even when the post reported false; false means an exception occurred.
                isSent = true;
            }
            catch (Exception ex)
            {
                Helpers.General.TrackException("Error storing zipped logfiles.", ex);
            }

            return isSent;
        }

        /// <summary>
        /// As async void, this runs unawaited from the tracking methods' background tasks. It
        /// prefers a fresh zip of all log csv files. When none can be made, it falls back to the
        /// raw nlog.csv file, or to an empty path if that file is missing.
        /// </summary>
        private static async void SendLog(string details, string frequency)
        {
            var zipFilename = CreateZipFile();
            string fileToTransfer;
            if (string.IsNullOrEmpty(zipFilename))
            {
                //take txt-Dateien
                string logFolder;
                // Log folder locations: on iOS a Library/logs folder one level above the local
                // application data folder, on Android a logs subfolder inside it. Other platforms
                // throw.
                if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                {
                    logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "..", "Library", "logs");
                }
                else if (Device.RuntimePlatform == "Android")
                {
                    logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "logs");
                }
                else
                {
                    throw new Exception("Could not show log: Platform undefined.");
                }
                if (Directory.Exists(logFolder))
                {
                    // Only the file named nlog.csv is used as fallback. If that file or the folder
                    // is missing, the path stays empty and an empty path is passed on.
                    fileToTransfer = Path.Combine(logFolder, "nlog.csv");
                    if (!File.Exists(fileToTransfer))
                    {
                        fileToTransfer = string.Empty;
                    }
                }
                else
                {
                    fileToTransfer = string.Empty;
                }
            }
            else
            {
                fileToTransfer = zipFilename;
            }

            // The email address argument is empty for these automatic reports.
            var ok = await App.dbConnectionManager.PostErrorReportAsync(details, frequency, fileToTransfer, "");
            if (ok)
            {
                //delete zip file only if it could be sent to server
                if (!string.IsNullOrEmpty(zipFilename))
                {
                    try
                    {
                        File.Delete(zipFilename);
                    }
                    catch (Exception ep)
                    {
                        Helpers.General.TrackException("Error deleting log zip '" + zipFilename + "'", ep);
                    }
                }
            }

            // HideLoading runs whatever the outcome and closes any loading dialog currently shown.
            UserDialogs.Instance.HideLoading();

            // The outcome is tracked with TrackEvent, which checks the auto-send list again for
            // these two texts.
            if (ok)
            {
                TrackEvent("New Error report created and sent");
            }
            else
            {
                TrackEvent("New Error report could not be sent");
            }
        }

        /// <summary>
        /// Creates a zip file with all the log files in a directory
        /// </summary>
        /// <returns>Path and name of file. String.Empty if error</returns>
        public static string CreateZipFile()
        {
            string zipFilename;
            // With logging disabled there is no archive: an empty string is returned without
            // touching the file system.
            if (LogManager.IsLoggingEnabled() == true)
            {
                //First zip all csv files
                string folder;
                if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                {
                    // The archive is written to the parent of the logs folder, so it is never
                    // included in the folder being zipped.
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "..", "Library");
                }
                else if (Device.RuntimePlatform == "Android")
                {
                    folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                }
                else
                {
                    throw new Exception("Could not show log: Platform undefined.");
                }


                try
                {
                    //delete all zip file in local application folder if there are any
                    foreach (var fileName in Directory.GetFiles(folder, "*.zip"))
                    {
                        // Every .zip in that folder is removed, including one an earlier report
                        // left behind after a failed post. A deletion error is tracked and the
                        // method carries on.
                        File.Delete(fileName);
                    }
                }
                catch (Exception ex)
                {
                    Helpers.General.TrackException("Error deleting old zip files", ex);
                }

                var logFolder = Path.Combine(folder, "logs");
                if (Directory.Exists(logFolder))
                {
                    // The name is the local time stamp, so a call at 14:05:09 produces a name
                    // ending in '-140509.zip'. A slash joins the folder and the name instead of
                    // Path.Combine.
                    zipFilename = folder + "/" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".zip";

                    // An archive is only built when at least one .csv file exists. Other files in
                    // the logs folder do not count for this check, but they are zipped along with
                    // the folder.
                    if (Directory.GetFiles(logFolder, "*.csv").Length > 0)
                    {
                        //There are logfiles generated
                        if (QuickZip(logFolder, zipFilename) == false)
                        {
                            //error occured. Send only last file
                            zipFilename = string.Empty;
                        }
                    }
                    else
                    {
                        //There is no logfile generated
                        zipFilename = string.Empty;
                    }
                }
                else
                {
                    zipFilename = string.Empty;
                }
            }
            else
            {
                zipFilename = string.Empty;
            }

            return zipFilename;
        }
    }
}
