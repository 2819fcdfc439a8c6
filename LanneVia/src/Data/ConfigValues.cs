/*
 * Maps the configvalues table of text key/value pairs and offers static typed readers over it.
 * Each reader asks App.dbConnectionManager for one key and parses the text as an integer, a
 * boolean stored as a number, a Guid or a string. It falls back to a built-in default when the
 * value is blank or does not parse. Advertisement and profile settings are cached in static fields
 * that hold a sentinel (-999 or null) until loaded; the first getter that sees its sentinel
 * reloads the whole group synchronously, and the Refresh...Async methods can fill the same fields
 * ahead of time. The profile refresh also sets the connectivity flag and Settings.LogLevel, so
 * CheckConnectivityBeforeGet returns false until one of those refreshes has run.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LanneVia.Helpers;
using Plugin.DeviceInfo;
using Xamarin.Forms;

namespace LanneVia.Data
{
    /// <summary>
    /// Each row stores one setting as text under a unique key; the static readers below decide how
    /// that text is interpreted.
    /// </summary>
    [Table("configvalues")]
    public class ConfigValues
	{
		public ConfigValues() { }

		[PrimaryKey]
		public string ConfigKey { get; set; }

		public string ConfigValue { get; set; }

		/// <summary>
		/// Written only by the profile refresh methods, so it stays false until one of them has
		/// run.
		/// </summary>
		private static bool checkConnectivity = false;
		/// <summary>
		/// Reads a semicolon list whose key carries the platform name, e.g.
		/// "AllowedVersionsAndroid". A missing or empty list allows every version. Otherwise the
		/// version passes if an entry equals it exactly, is "*", or contains "*" and shares the
		/// first four characters. For example, entry "2.1.*" allows "2.1.7" because both begin with
		/// "2.1.".
		/// </summary>
		public static async Task<bool> IsVersionAllowedAsync()
		{
			bool retValue = true;

			string configKey = "AllowedVersions" + CrossDeviceInfo.Current.Platform.ToString();

			string versions = await App.dbConnectionManager.GetConfigValueAsync(configKey);

			if (!string.IsNullOrEmpty(versions))
			{
				string[] allowedVersions = versions.Split(";".ToCharArray());
				// Once a list exists, the result defaults to deny, so only a matching entry lets
				// the version through.
				retValue = false;
				foreach (string version in allowedVersions)
				{
					if (version == Settings.CurrentAppVersion ||
						version == "*" || (version.Contains("*") && version.Length >= 4 && version.Substring(0, 4) == Settings.CurrentAppVersion.Substring(0, 4)))
					{
						retValue = true;
						break;
					}
				}
			}

			return retValue;
		}

		public static bool CheckConnectivityBeforeGet() => checkConnectivity;

		/// <summary>
		/// Returns the stored DownloadLink, or a built-in address when the stored value is blank or
		/// whitespace.
		/// </summary>
		public static async Task<string> DownloadLink()
		{
			string retValue = await App.dbConnectionManager.GetConfigValueAsync("DownloadLink");
			if (string.IsNullOrWhiteSpace(retValue)) return "https://app-download.example/";
			else return retValue;
		}

		#region "Code needed for support of Advertisements"
		/// <summary>
		/// -999 means not loaded yet. When a getter finds its own field still at -999, it reloads
		/// all four values. A stored value of -999 would therefore cause a database read on every
		/// call.
		/// </summary>
		static int advertFullScreenEachPage = -999;
        static int advertInboxRowPosition = -999;
        static int advertInboxRowRepeat = -999;
		static int adFullScreenMinPage = -999;

		/// <summary>
		/// Reads synchronously. Defaults apply per key when the value is missing or not an integer;
		/// e.g. a missing AdRowRepeating gives 9.
		/// </summary>
		public static void RefreshCachedAdvertSettings()
		{
			advertFullScreenEachPage = GetNumberFromConfig("AdFullScreenEachPage", 0);
            advertInboxRowPosition = GetNumberFromConfig("AdRowPosition", 2);
            advertInboxRowRepeat = GetNumberFromConfig("AdRowRepeating", 9);
			adFullScreenMinPage = GetNumberFromConfig("AdFullScreenMinPage", 2);
		}

		/// <summary>
		/// Uses the same keys and defaults as the synchronous version but awaits each read, so it
		/// can warm the cache and later getters do not block.
		/// </summary>
		public static async Task RefreshCachedAdvertSettingsAsync()
		{
			advertFullScreenEachPage = await GetNumberFromConfigAsync("AdFullScreenEachPage", 0);
			advertInboxRowPosition = await GetNumberFromConfigAsync("AdRowPosition", 2);
			advertInboxRowRepeat = await GetNumberFromConfigAsync("AdRowRepeating", 9);
			adFullScreenMinPage = await GetNumberFromConfigAsync("AdFullScreenMinPage", 2);
		}

		public static int AdvertFullScreenEachPage()
		{
			if (advertFullScreenEachPage == -999)
			{
				RefreshCachedAdvertSettings();
			}
			return advertFullScreenEachPage;
		}

		public static int AdFullScreenMinPage()
		{
			if (adFullScreenMinPage == -999)
			{
				RefreshCachedAdvertSettings();
			}
			return adFullScreenMinPage;
		}

		public static int AdvertInboxRowPosition()
        {
            if (advertInboxRowPosition == -999)
            {
                RefreshCachedAdvertSettings();
            }
            return advertInboxRowPosition;
        }

        public static int AdvertInboxRowRepeat()
        {
            if (advertInboxRowRepeat == -999)
            {
                RefreshCachedAdvertSettings();
            }
            return advertInboxRowRepeat;
        }
		#endregion

		/// <summary>
		/// Any nonzero integer counts as true and zero as false, so "2" enables the push and "0"
		/// disables it; missing keys use the default shown.
		/// </summary>
		public static bool PushDailySummary() => Convert.ToBoolean(GetNumberFromConfig("PushDailySummary", 1));

        public static bool PushNewFollower() => Convert.ToBoolean(GetNumberFromConfig("PushNewFollower", 1));

        public static bool PushQuestionInfo() => Convert.ToBoolean(GetNumberFromConfig("PushQuestionInfo", 1));

        public static bool PushRepliesFromAll() => Convert.ToBoolean(GetNumberFromConfig("PushRepliesFromAll", 0));

        public static bool PushRepliesFromFriends() => Convert.ToBoolean(GetNumberFromConfig("PushRepliesFromFriends", 1));

        #region "Code for QUIZ functionality"
        /// <summary>
        /// Returns Guid.Empty when the key is missing or not a valid Guid.
        /// </summary>
        public static Guid HasQuizBlocked()
        {
            return GetGuidFromConfig("HasQuizBlocked", Guid.Empty);
        }

        public static bool ShowQuizQuestionsSummary() => Convert.ToBoolean(GetNumberFromConfig("ShowQuizQuestionsSummary", 0));
		#endregion

		public static async Task<bool> ShowMyTeamTabOnAnswerPageAsync() => Convert.ToBoolean(await GetNumberFromConfigAsync("ShowMyTeamTabOnAnswerPage", 1));

		#region "Code needed for support of DeepLinks"
		/// <summary>
		/// Chooses the key by runtime platform; any other platform gets false without reading the
		/// database.
		/// </summary>
		public static bool PushDeepLinks()
		{
			if (Device.RuntimePlatform == "iOS") return Convert.ToBoolean(GetNumberFromConfig("PushDeepLinksiOS", 0));

			if (Device.RuntimePlatform == "Android") return Convert.ToBoolean(GetNumberFromConfig("PushDeepLinksAndroid", 0));

			return false;
		}
		#endregion

		public static bool ResizeQuestionOptions() => Convert.ToBoolean(GetNumberFromConfig("ResizeQuestionOptions", 0));

		public static int ChatLoadingScreenMinimumSeconds() => GetNumberFromConfig("ChatLoadingScreenMinimumSeconds", 5);

		#region "Code needed for Onboarding support"
		public static Guid OnboardingMessiRonaldoQuestionID() => GetGuidFromConfig("OnboardingMessiRonaldoQuestionID", new Guid("e123a408-d6f2-4e98-ba5c-821fe84b151d"));

		public static bool OnboardingShowPromocodeInput() => Convert.ToBoolean(GetNumberFromConfig("ShowPromoCodeOnOnboarding", 0));

		public static string OnboardingPromocodeInputTitle() => GetStringFromConfig("PromoCodeOnboardingTitle", "Promo-Code");

		public static string OnboardingPromocodeInputText() => GetStringFromConfig("PromoCodeOnboardingText", "Falls du einen Promo-Code hast, kannst du hier direkt eintragen. Ansonsten lass das Feld einfach leer.");
		#endregion

		public static async Task<bool> ChooseImageOnNewQuestions() => Convert.ToBoolean(await ConfigValues.GetNumberFromConfigAsync("ChooseImageOnNewQuestions", 1));

		/// <summary>
		/// Returns an empty string when unset, so callers must treat empty as no image.
		/// </summary>
		public static string GetQuestionSeparatorImage() => GetStringFromConfig("InboxSeparator", string.Empty);

		public static string OnboardingCommunityInfotext() => GetStringFromConfig("OnboardingCommunityInfo", "Schliesse dich der großen Community an!");

		#region "Code needed for Profile support"
		/// <summary>
		/// null means not loaded yet. When any of the three getters finds its own field null, it
		/// reloads all three flags plus the connectivity flag and the log level.
		/// </summary>
		static bool? showMyQuestionsInProfile = null;
		static bool? showMyCommentsInProfile = null;
        static bool? showMyRankInProfile = null;

		/// <summary>
		/// Also updates checkConnectivity and Settings.LogLevel. So the first call to a
		/// Show...InProfile getter that finds its flag null changes those values too.
		/// </summary>
		public static void RefreshCachedProfileSettings()
		{
			showMyQuestionsInProfile = GetBooleanFromConfig("ProfileShowQuestions", true);
            showMyCommentsInProfile = GetBooleanFromConfig("ProfileShowComments", true);
            showMyRankInProfile = GetBooleanFromConfig("ProfileShowRank", true);
			checkConnectivity = GetBooleanFromConfig("CheckConnectivityOnGet", false);
			Settings.LogLevel = GetStringFromConfig("LogLevel", "Warn");
		}

		/// <summary>
		/// Awaits each key in turn and writes the same fields as the synchronous version; LogLevel
		/// falls back to "Warn".
		/// </summary>
		public static async Task RefreshCachedProfileSettingsAsync()
		{
			bool configValue = await GetBooleanFromConfigAsync("ProfileShowQuestions", true);
			showMyQuestionsInProfile = configValue;
			configValue = await GetBooleanFromConfigAsync("ProfileShowComments", true);
			showMyCommentsInProfile = configValue;
			configValue = await GetBooleanFromConfigAsync("ProfileShowRank", true);
			showMyRankInProfile = configValue;
			checkConnectivity = await GetBooleanFromConfigAsync("CheckConnectivityOnGet", false);
			Settings.LogLevel = await GetStringFromConfigAsync("LogLevel", "Warn");
		}

		public static bool ShowQuestionsInProfile()
		{
			if (showMyQuestionsInProfile == null)
			{
				RefreshCachedProfileSettings();
			}
			// After a refresh the field holds a value, so this returns the loaded flag.
			return Convert.ToBoolean(showMyQuestionsInProfile);
		}

		public static bool ShowCommentsInProfile()
		{
			if (showMyCommentsInProfile == null)
			{
				RefreshCachedProfileSettings();
			}
			return Convert.ToBoolean(showMyCommentsInProfile);
		}

		public static bool ShowRankInProfile()
		{
			if (showMyRankInProfile == null)
			{
				RefreshCachedProfileSettings();
			}
			return Convert.ToBoolean(showMyRankInProfile);
		}
		#endregion

		#region "Code for getting config data from database"

		/// <summary>
		/// Reads a comma list of search proposals, using a built-in list when the key is missing.
		/// If the result is empty (all entries blank, or building failed), it retries with the
		/// built-in list. If that is also empty, it uses the built-in list without the team token.
		/// </summary>
		public static async Task<List<string>> GetSearchProposalsAsync()
		{
			string searchProposals = await App.dbConnectionManager.GetConfigValueAsync("SearchProposals");
			if (string.IsNullOrEmpty(searchProposals)) searchProposals = "Lieblingsteam,Nationalelf,Champions League,Europa League";
			List<string> retValue = CreateSearchProposalsList(searchProposals);

			//Just in case creating the list based on current settings does not work, we go back to default values and even to only values for all (those cannot create any error)
			if (retValue.Count == 0)
			{
				searchProposals = "Lieblingsteam,Nationalelf,Champions League,Europa League";
				retValue = CreateSearchProposalsList(searchProposals);
				if (retValue.Count == 0)
				{
					// This last fallback has no "Lieblingsteam" token, so its result does not
					// depend on the current user.
					searchProposals = "Nationalelf,Champions League,Europa League";
					retValue = CreateSearchProposalsList(searchProposals);
				}
			}

			return retValue;
		}

		/// <summary>
		/// The token "Lieblingsteam" is replaced by the current user's MyTeam and skipped when that
		/// is blank; other blank entries are dropped. Any exception is tracked and yields an empty
		/// list, which makes the caller fall back.
		/// </summary>
		private static List<string> CreateSearchProposalsList(string proposals)
		{
			List<string> retValue = new List<string>();

			try
			{
				string[] Proposals = proposals.Split(",".ToCharArray());
				foreach (string ProposalValue in Proposals)
				{
					if (ProposalValue == "Lieblingsteam")
					{
						var myTeam = LanneVia.Helpers.Settings.CurrentUser.MyTeam;
						if (!string.IsNullOrWhiteSpace(myTeam)) retValue.Add(myTeam);
					}
					else
					{
						if (!string.IsNullOrWhiteSpace(ProposalValue)) retValue.Add(ProposalValue);
					}
				}
			}
			catch (Exception ex)
			{
				General.TrackException("Error creating search proposals", ex);
				retValue = new List<string>();
			}

			return retValue;
		}

		public static string StatisticsMapImageURL() => GetStringFromConfig("StatisticsFanMap", string.Empty);

		public static int StatisticsVotingsSeenByOthers() => GetNumberFromConfig("StatisticsVotingsSeenByOthers", 0);

		public static Guid InviteFriendsQuestionID() => GetGuidFromConfig("InviteFriendsQuestionID", Guid.Empty);

		public static async Task<bool> SendLogToServerAutomaticallyAsync() => await GetBooleanFromConfigAsync("SendLogfile", false);

		/// <summary>
		/// Booleans are stored as integers. The default is mapped to 1 or 0, and the parsed number
		/// is converted, so any nonzero stored value means true.
		/// </summary>
		private static bool GetBooleanFromConfig(string configValueKey, bool defaultValue) => Convert.ToBoolean(GetNumberFromConfig(configValueKey, defaultValue ? 1 : 0));

		private static async Task<bool> GetBooleanFromConfigAsync(string configValueKey, bool defaultValue) => Convert.ToBoolean(await GetNumberFromConfigAsync(configValueKey, defaultValue ? 1 : 0));

		/// <summary>Try to get number from config. Return default if a problem occurs</summary>
		private static int GetNumberFromConfig(string configValueKey, int defaultValue)
		{
			// Synchronous database read, which blocks the calling thread.
			var configValue = App.dbConnectionManager.GetConfigValue(configValueKey);
			if (string.IsNullOrWhiteSpace(configValue)) return defaultValue;

			// TryParse sets retValue to 0 on failure, so the else branch restores the default. For
			// example, "abc" with default 5 returns 5, while "0" returns 0.
			if (int.TryParse(configValue, out int retValue)) { } else { retValue = defaultValue; }
			return retValue;
		}

		/// <summary>Try to get number from config. Return default if a problem occurs</summary>
		private static async Task<int> GetNumberFromConfigAsync(string configValueKey, int defaultValue)
		{
			// Same parsing as the synchronous reader, but the database read is awaited.
			var configValue = await App.dbConnectionManager.GetConfigValueAsync(configValueKey);
			if (string.IsNullOrWhiteSpace(configValue)) return defaultValue;

			if (int.TryParse(configValue, out int retValue)) { } else { retValue = defaultValue; }
			return retValue;
		}
		/// <summary>
		/// Follows the same pattern for Guids: blank or unparseable text gives the default.
		/// </summary>
		private static Guid GetGuidFromConfig(string configValueKey, Guid defaultValue)
		{
			var configValue = App.dbConnectionManager.GetConfigValue(configValueKey);
			if (string.IsNullOrWhiteSpace(configValue)) return defaultValue;

			if (Guid.TryParse(configValue, out Guid retValue)) { } else { retValue = defaultValue; }
			return retValue;
		}
		private static string GetStringFromConfig(string configValueKey, string defaultValue)
		{
			// Unlike the number readers, any non-blank text is returned as stored, without
			// trimming or validation.
			var configValue = App.dbConnectionManager.GetConfigValue(configValueKey);

			if (string.IsNullOrWhiteSpace(configValue)) return defaultValue;

			return configValue;
		}
		private static async Task<string> GetStringFromConfigAsync(string configValueKey, string defaultValue)
		{
			var configValue = await App.dbConnectionManager.GetConfigValueAsync(configValueKey);

			if (string.IsNullOrWhiteSpace(configValue)) return defaultValue;

			return configValue;
		}

		/// <summary>
		/// Returns the number of minutes between question downloads, 60 by default. Three semicolon
		/// lists are matched by position: start dates, end dates and minutes. The first pair whose
		/// range contains the current time decides the result; its minutes entry is used, or 15 if
		/// that entry is not an integer. For example, if only the second pair spans now and the
		/// minutes list is "10;20", the result is 20.
		/// </summary>
		public static async Task<int> GetQuestionDownloadIntervalAsync()
		{

			int downloadFrequency = 60;

			try
			{
				string periodStart = await App.dbConnectionManager.GetConfigValueAsync("HigherFrequencyStartDates");
				// Each of the three keys must be non-empty; otherwise the default of 60 is
				// returned.
				if (!string.IsNullOrEmpty(periodStart))
				{
					string periodEnd = await App.dbConnectionManager.GetConfigValueAsync("HigherFrequencyEndDates");
					if (!string.IsNullOrEmpty(periodEnd))
					{
						string intervals = await App.dbConnectionManager.GetConfigValueAsync("HigherFrequencyMinutes");
						if (!string.IsNullOrEmpty(intervals))
						{
							string[] periodStartDates = periodStart.Split(";".ToCharArray());
							string[] periodEndDates = periodEnd.Split(";".ToCharArray());
							string[] intervalList = intervals.Split(";".ToCharArray());
							for (int i = 0; i <= periodStartDates.Length - 1; i++)
							{
								DateTime StartDate;
								DateTime EndDate;
								// Pairs whose start or end text does not parse are skipped, and
								// the next pair is tried.
								if (DateTime.TryParse(periodStartDates[i], out StartDate) && DateTime.TryParse(periodEndDates[i], out EndDate))
								{
									// Both bounds are inclusive and compared with DateTime.UtcNow
									// as parsed.
									if (StartDate <= DateTime.UtcNow && EndDate >= DateTime.UtcNow)
									{
										if (int.TryParse(intervalList[i], out downloadFrequency))
										{
											break;
										}
										else
										{
											// The failed TryParse left downloadFrequency at 0, so
											// it is overwritten with 15 here.
											downloadFrequency = 15;
											break;
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// downloadFrequency only changes right before a break, so any exception raised
				// inside the loop leaves it at 60.
				General.TrackException("Error checking question download interval.", ex);
			}

			return downloadFrequency;
		}

		public static bool IsDebugLoggingEnabled() => Convert.ToBoolean(GetNumberFromConfig("EnableDebugging", 0));

		public static bool IsLanneViaMember() => Convert.ToBoolean(GetNumberFromConfig("IsLanneViaMember", 0));

		public static bool IsBetaTester() => Convert.ToBoolean(GetNumberFromConfig("IsBetaTester", 0));

		#region Error Report
		public static bool IsErrorReportOpenOnError() => Convert.ToBoolean(GetNumberFromConfig("ErrorReportOpenOnError", 0));

		public static bool IsErrorReportAskOnError() => Convert.ToBoolean(GetNumberFromConfig("ErrorReportAskOnError", 0));

		public static bool SendErrorReportAlwaysOnErrors() => Convert.ToBoolean(GetNumberFromConfig("ErrorReportSendAlways", 0));
		#endregion


		/// <summary>
		/// Reads semicolon-separated Guids and skips entries that fail to parse, so a missing key
		/// or an all-invalid list yields an empty list.
		/// </summary>
		public static async Task<List<Guid>> GetInterestQuestionIdsAsync()
		{
			List<Guid> AllIds = new List<Guid>();

			string questionIdList = await App.dbConnectionManager.GetConfigValueAsync("InterestsQuestionIds");
			if (!string.IsNullOrEmpty(questionIdList))
			{
				foreach (string QuestionId in questionIdList.Split(";".ToCharArray()))
				{
					if (Guid.TryParse(QuestionId, out Guid Id))
					{
						AllIds.Add(Id);
					}
				}
			}

			return AllIds;
		}

		public static int GetPrioMinTopQuestions() => GetNumberFromConfig("PriorityMinimumForTopQuestions", 100);

		public static int GetCodeInputMaxAttempts() => GetNumberFromConfig("CodeInputMaxAttempts", 5);

		/// <summary>
		/// Splits on semicolons without trimming or dropping blanks; "a;;b" gives three entries,
		/// one of them empty.
		/// </summary>
		public static async Task<List<string>> GetLogSendOnTheseEventsAsync()
		{
			List<string> events = new List<string>();

			string eventList = await App.dbConnectionManager.GetConfigValueAsync("LogSendOnTheseEvents");
			if (!string.IsNullOrEmpty(eventList))
			{
				events = new List<string>(eventList.Split(";".ToCharArray()));
			}

			return events;
		}

		/// <summary>
		/// A missing or blank key returns the null default, which Convert.ToDateTime turns into
		/// DateTime.MinValue. Text that is not a date throws a FormatException.
		/// </summary>
		public static DateTime GetDateLastNameChange()
		{
			string dateAsString = GetStringFromConfig("DateLastNameChange", null);

			return Convert.ToDateTime(dateAsString);
		}
		#endregion
	}
}
