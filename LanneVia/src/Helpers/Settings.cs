/*
 * Keeps the app's settings and session state in one static class. Most properties are persisted:
 * each reads and writes a key-value store obtained from CrossSettings.Current under a string key
 * constant, and returns a fixed default when that key has never been written. The rest are plain
 * static auto-properties held in memory only, so they reset whenever the process restarts. A few
 * setters write more than their own key: assigning the current application start moves the
 * previous start into the last and first start dates, changing the selected tab stamps a change
 * date, and changing the log level pushes the new level to General.SetLogLevel. Date settings
 * default to MinDate, so isUpdateNecessary reports a refresh as due for anything never retrieved,
 * and ResetALLLastDownloadsForDEBUG forces that state again.
 */
using System;
using System.Collections.Generic;
using Plugin.Settings.Abstractions;
using Plugin.Settings;
using LanneVia;
using Xamarin.Forms;
using PanCardView;
using System.Net.Http;
using FFImageLoading;
using static LanneVia.Helpers.General;
using LanneVia.Data;

namespace LanneVia.Helpers
{
    /// <summary>
    /// This is the Settings class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters.
    /// </summary>
    public class Settings
    {
		/// <summary>
		/// In-memory list shared by every caller through this static field. It starts empty at each
		/// process start and is never written to the settings store.
		/// </summary>
		public static List<string> OngoingDownloads = new List<string>();

		/// <summary>
		/// Default for most persisted dates, meaning "never happened". It lies far in the past, so
		/// isUpdateNecessary returns true for it with any non-negative minutes. It is UTC to match
		/// the DateTime.UtcNow values it is compared with.
		/// </summary>
		public static readonly DateTime MinDate = new DateTime(2018, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
		/// <summary>
		/// In-memory only and Guid.Empty at each start, unlike the persisted ScrollToThisQuestionID
		/// below.
		/// </summary>
		public static Guid QuestionIdToScroll = Guid.Empty;
		/// <summary>
		/// Null until some caller assigns it; it is not persisted, so every new process must assign
		/// it again.
		/// </summary>
		public static User CurrentUser { get; set; }

		#region Setting Constants

		/// <summary>
		/// Used only as the default of GeneralSettings, which therefore returns an empty string
		/// until something is stored.
		/// </summary>
		private static readonly string SettingsDefault = string.Empty;
		private const string SettingsKey = "settings_key";
		/// <summary>
		/// These strings are the actual storage keys. Values saved by earlier runs are found only
		/// under the exact same text, so changing one makes its getter fall back to the default and
		/// leaves the old entry orphaned.
		/// </summary>
		const string UserGUIDKey = "userguid_key";
        const string PasswordHashKey = "passwordhash_key";
		const string LastUsedAppVersionKey = "lastusedappversion_key";
		/// <summary>
		/// The key text does not follow the constant or property name; keep it as written so stored
		/// values are still found.
		/// </summary>
		const string LanneViaDeviceIDKey = "fanquniqueid_key";
		const string CurrentUserEmailAddressKey = "currentuseremailaddress_key";
		const string AppStartCounterKey = "appstartcounter_key";
		const string AppMax20QuestionBlockCountKey = "appmax20questionblockcount_key";
		const string AppLastQuestionIDKey = "applastquestionid_key";
		const string AppLastQuestionIDChangeQuizKey = "applastquestionidchangequiz_key";
		const string CurrentApplicationStartKey = "currentapplicationstart_key";
		const string LastApplicationStartKey = "lastapplicationstart_key";
		const string FullScreenPagesShownKey = "fullscreenpagesshown_key";
		const string HasUsedSwipeKey = "hasusedswipe_key";
		const string HasUsedSwipeInQuizKey = "hasusedswipeinquiz_key";
		const string HasOpenedHisOwnUserProfileKey = "hasopenedhisownuserprofile_key";
		const string HasOpenedOtherUserProfileKey = "hasopenedotheruserprofile_key";
		const string lastRetrievalQuestionsKey = "lastretrievalquestions_key";
		const string lastRetrievalQuestionOptionsKey = "lastretrievalquestionoptions_key";
		const string lastRetrievalFriendsKey = "lastretrievalfriends_key";
		const string lastRetrievalMediaNews = "lastretrievalmedianews_key";
		const string lastRetrievalQuestionAnswersKey = "lastretrievalquestionanswers_key";
		const string lastRetrievalNewsKey = "lastretrievalnews_key";
		const string lastRetrievalQuotesKey = "lastretrievalquotes_key";
		const string lastRetrievalConfigValuesKey = "lastretrievalconfigvalues_key";
    	const string lastRetrievalContactsKey = "lastretrievalcontacts_key";
    	const string lastLoginOnServerKey = "lastloginonserver_key";
    	const string lastRetrievalUserRankingKey = "lastretrievaluserranking_key";
    	const string lastRetrievalAdvertsKey = "lastretrievaladverts_key";
    	const string lastRetrievalCommentsKey = "lastretrievalcomments_key";
    	const string lastRetrievalQuestionDraftImagesKey = "lastretrievalquestiondraftimages_key";
    	const string lastRetrievalUserOptionsKey = "lastretrievaluseroptions_key";
    	const string lastRetrievalQuizRoundsKey = "lastretrievalquizrounds_key";
    	const string lastRetrievalQuizPubsKey = "lastretrievalquizpubs_key";
    	const string lastRetrievalQuizRankingsKey = "lastretrievalquizrankings_key";
    	const string lastRetrievalQuizQuestionsKey = "lastretrievalquizquestions_key";
    	const string lastRetrievalInterestsKey = "lastretrievalinterests_key";
		const string lastRetrievalQuizRoundSponsorsKey = "lastretrievalQuizRoundSponsors_key";
    	const string showSwipeIconsKey = "showswipeicons_key";
		const string hasShownAnimatedCheckmarkKey = "hasshownanimatedcheckmark_key";
		const string showLatestCommentsFromFriendsKey = "showlatestcommentsfromfriends_key";
		const string hasConfirmedAgeVerificationKey = "hasconfirmedageverification_key";
		const string isInOnboardingProcessKey = "isinonboardingprocess_key";
    	const string selectedTabKey = "selectedtab_key";
    	const string selectedTabChangeDateKey = "selectedtabchangedate_key";
    	const string selectedTabResultSortKey = "selectedtabresultsort_key";
    	const string checkedForCrashInLastSessionKey = "checkedforcrashinlastsession_key";
    	const string reloadquestionsduetointerestschangeskey = "reloadquestionsduetointerestschanges_key";
    	const string isAppInForegroundKey = "isappinforeground_key";
    	const string openThisQuestionOnResumeKey = "openthisquestiononresume_key";
    	const string openThisCommentOnResumeKey = "openthiscommentonresume_key";
    	const string openThisUserProfileOnResumeKey = "openthisuserprofileonresume_key";
    	const string newsTabIconFilenameKey = "newstabiconfilename_key";
		const string newsLastOpenedNewsPageKey = "newslastopenednewspage_key";
		const string bellIconKey = "bellicon_key";
		const string addRetrievalDaysKey = "addretrievaldays_key";
		const string housekeepingJobsDoneKey = "housekeepingjobsdone_key";
    	const string currentSearchTermKey = "currentsearchterm_key";
    	const string scrollToThisQuestionIDKey = "scrolltothisquestionid_key";
    	const string showMyTeamTabOnAnswerPageKey = "showmyteamonanswerpage_key";
    	const string ongoingQuizQuestionKey = "ongoingquizquestion_key";
		const string debugLogKey = "debuglog_key";
		const string logLevelKey = "loglevel_key";
		const string oldPnsHandleKey = "oldpnshandle_key";
		const string newPnsHandleKey = "newpnshandle_key";
		const string anhRegistrationIdKey = "anhregistrationid_key";
		const string hasNewsFirstInfoKey = "hasnewsfirstinfo_key";
		const string didQuestionAnswered = "didquestionanswered_key";
		const string hasRetention2ndDay = "hasretention2ndday_key";
		/// <summary>
		/// Unlike its neighbours this key has no "_key" suffix; it must still stay exactly as
		/// written.
		/// </summary>
		const string hasRetention2ndWeek = "hasretention2ndweek";
		const string firstApplicationStartKey = "firstapplicationstart_key";
    	const string didQuestionsSeenKey = "didquestionsqeen_key";
    	const string lastOpenedMediaNewsAtKey = "lastopenedmedianewsat_key";
    	const string chatMessages = "chatmessages_key";
		const string prioMinTopQuestions = "priomintopquestions_key";
		const string lastShownAdvert = "lastshownadvert_key";
		const string pushRegistrationCompleted = "pushregistrationcompleted_key";
		const string tutorialCompleted = "tutorialcompleted_key";
		const string emailCodeRequestedAt = "emailcoderequestedat_key";
		const string requestedCodeEmail = "requestedregistrationemail_key";
		const string emailRegistrationCodeAttempt = "emailregistrationcodeattempt_key";
		const string installationId = "installationid_key";
		const string positionAfterAdd = "positionafteradd_key";

		#endregion

		/// <summary>
		/// Returns true when dateCheck is more than `minutes` minutes before the current UTC time.
		/// Example: with dateCheck 30 minutes ago and minutes = 60, the threshold is 60 minutes ago
		/// and 30 minutes ago is not earlier, so the result is false; with minutes = 15 it is true.
		/// MinDate always yields true for non-negative minutes, and minutes = 0 yields true for any
		/// past time. DateTime comparison ignores Kind, so a local-time dateCheck is compared by
		/// raw ticks against UTC.
		/// </summary>
		public static bool isUpdateNecessary(DateTime dateCheck, int minutes) {
            return (dateCheck < DateTime.UtcNow.AddMinutes(-1 * minutes));
		}

		/// <summary>
		/// Every persisted property goes through this getter, which resolves CrossSettings.Current
		/// again on each access instead of caching it.
		/// </summary>
		private static ISettings AppSettings
		{
			get
			{
				return CrossSettings.Current;
			}
		}

		/// <summary>
		/// Stored under the literal key "GeneralSettings" rather than one of the constants above.
		/// </summary>
		public static string GeneralSettings
		{
			get
			{
				ISettings settings = AppSettings;
				string defaultValue = SettingsDefault;
				return settings.GetValueOrDefault("GeneralSettings", defaultValue);
			}
			set
			{
				AppSettings.AddOrUpdateValue("GeneralSettings", value);
			}
		}

		/// <summary>
		/// Guid.Empty until a value has been stored.
		/// </summary>
		public static Guid UserGUID
		{
			get
			{
				return AppSettings.GetValueOrDefault(UserGUIDKey, Guid.Empty);
			}
			set
			{
				AppSettings.AddOrUpdateValue(UserGUIDKey, value);
			}
		}

		/// <summary>
		/// Draft and posted comment state lives in memory only and is lost when the process ends.
		/// </summary>
		public static Guid DraftCommentID { get; set; }
		public static string DraftCommentText { get; set; }
		public static Guid PostedCommentID { get; set; }

        /// <summary>
        /// Stored in the same key-value store as the other settings; an empty string is returned
        /// when nothing has been saved.
        /// </summary>
        public static string PasswordHash
		{
			get
			{
				return AppSettings.GetValueOrDefault(PasswordHashKey, string.Empty);
			}
			set
			{
				AppSettings.AddOrUpdateValue(PasswordHashKey, value);
			}
		}

		/// <summary>
		/// Kept under its own key beside NewPnsHandle, so the two values persist independently;
		/// nothing in this class copies one into the other.
		/// </summary>
		public static string OldPnsHandle
		{
			get
			{
				return AppSettings.GetValueOrDefault(oldPnsHandleKey, string.Empty); ;
			}
			set
			{
				AppSettings.AddOrUpdateValue(oldPnsHandleKey, value);
			}
		}

		public static string NewPnsHandle
		{
			get
			{
				return AppSettings.GetValueOrDefault(newPnsHandleKey, string.Empty); ;
			}
			set
			{
				AppSettings.AddOrUpdateValue(newPnsHandleKey, value);
			}
		}

		public static string AnhRegistrationId
		{
			get
			{
				return AppSettings.GetValueOrDefault(anhRegistrationIdKey, string.Empty);
			}
			set
			{
				AppSettings.AddOrUpdateValue(anhRegistrationIdKey, value);
			}
		}

		/// <summary>
		/// Defaults to true, unlike most flags here, so it reads as set until something explicitly
		/// stores false.
		/// </summary>
		public static bool HasNewsFirstInfo
		{
			get
			{
				return AppSettings.GetValueOrDefault(hasNewsFirstInfoKey, true);
			}
			set
			{
				AppSettings.AddOrUpdateValue(hasNewsFirstInfoKey, value);
			}
		}

		/// <summary>
		/// False until first stored.
		/// </summary>
		public static bool DidQuestionAnswered
		{
			get
			{
				return AppSettings.GetValueOrDefault(didQuestionAnswered, false);
			}
			set
			{
				AppSettings.AddOrUpdateValue(didQuestionAnswered, value);
			}
		}

		public static bool HasRetention2ndDay
		{
			get
			{
				return AppSettings.GetValueOrDefault(hasRetention2ndDay, false);
			}
			set
			{
				AppSettings.AddOrUpdateValue(hasRetention2ndDay, value);
			}
		}

		public static bool HasRetention2ndWeek
		{
			get
			{
				return AppSettings.GetValueOrDefault(hasRetention2ndWeek, false);
			}
			set
			{
				AppSettings.AddOrUpdateValue(hasRetention2ndWeek, value);
			}
		}

		/// <summary>
		/// Returns MinDate until the CurrentApplicationStart setter seeds it; see the trace there.
		/// </summary>
		public static DateTime FirstApplicationStart
		{
			get
			{
				return AppSettings.GetValueOrDefault(firstApplicationStartKey, MinDate);
			}
			set
			{
				AppSettings.AddOrUpdateValue(firstApplicationStartKey, value);
			}
		}

		/// <summary>
		/// In-memory only; starts as Guid.Empty in each process.
		/// </summary>
		public static Guid LastSeenQuestionId { get; set; }

		public static Guid LanneViaDeviceID
		{
			get
			{
				return AppSettings.GetValueOrDefault(LanneViaDeviceIDKey, Guid.Empty);
			}
			set
			{
				AppSettings.AddOrUpdateValue(LanneViaDeviceIDKey, value);
			}
		}

		/// <summary>
		/// The getter and setter do not increment anything. A caller must read, add one and write
		/// back, and these are two separate store calls.
		/// </summary>
		public static int AppStartCounter
		{
			get
			{
				return AppSettings.GetValueOrDefault(AppStartCounterKey, 0);
			}
			set
			{
				AppSettings.AddOrUpdateValue(AppStartCounterKey, value);
			}
		}

		/// <summary>
		/// Defaults to 1 rather than 0.
		/// </summary>
		public static int AppMax20QuestionBlockCount
		{
			get
			{
				return AppSettings.GetValueOrDefault(AppMax20QuestionBlockCountKey, 1);
			}
			set
			{
				AppSettings.AddOrUpdateValue(AppMax20QuestionBlockCountKey, value);
			}
		}

		/// <summary>
		/// Stored as a string, not as a Guid; empty string when absent.
		/// </summary>
		public static string LastQuestionID
		{
			get
			{
				return AppSettings.GetValueOrDefault(AppLastQuestionIDKey, string.Empty);
			}
			set
			{
				AppSettings.AddOrUpdateValue(AppLastQuestionIDKey, value);
			}
		}

		public static string AppLastQuestionIDChangeQuiz
		{
			get
			{
				return AppSettings.GetValueOrDefault(AppLastQuestionIDChangeQuizKey, string.Empty);
			}
			set
			{
				AppSettings.AddOrUpdateValue(AppLastQuestionIDChangeQuizKey, value);
			}
		}

		/// <summary>
		/// Reading returns the stored start, or MinDate if none has been written.
		/// </summary>
		public static DateTime CurrentApplicationStart
		{
			get
			{
				return AppSettings.GetValueOrDefault(CurrentApplicationStartKey, MinDate);
			}

			// The setter reads the old stored value before overwriting it. Trace from a fresh
			// install: the first assignment T1 finds FirstApplicationStart == MinDate and copies
			// the stored current value, which is still MinDate, then stores T1. The second
			// assignment T2 still finds MinDate there, so FirstApplicationStart becomes T1,
			// LastApplicationStart becomes T1 and T2 is stored. After that FirstApplicationStart
			// no longer changes.
			set
			{
				if (FirstApplicationStart == MinDate)
				{
					FirstApplicationStart = CurrentApplicationStart;
				}

				// Must run before the write below; otherwise it would copy the new value instead
				// of the previous start.
				LastApplicationStart = CurrentApplicationStart;

				AppSettings.AddOrUpdateValue(CurrentApplicationStartKey, value);
			}
		}

		public static DateTime LastApplicationStart
		{
			get
			{
				return AppSettings.GetValueOrDefault(LastApplicationStartKey, MinDate);
			}

			set
			{
				AppSettings.AddOrUpdateValue(LastApplicationStartKey, value);
			}
		}

		/// <summary>
		/// Counter stored as an int and defaulting to 0; callers increment it themselves.
		/// </summary>
		public static int FullScreenPagesShown
		{
			get
			{
				return AppSettings.GetValueOrDefault(FullScreenPagesShownKey, 0);
			}
			set
			{
				AppSettings.AddOrUpdateValue(FullScreenPagesShownKey, value);
			}
		}

		/// <summary>
		/// False until first stored; the quiz has its own separate flag below.
		/// </summary>
		public static bool HasUsedSwipe
		{
			get
			{
				return AppSettings.GetValueOrDefault(HasUsedSwipeKey, false);
			}
			set
			{
				AppSettings.AddOrUpdateValue(HasUsedSwipeKey, value);
			}
		}

		public static bool HasUsedSwipeInQuiz
		{
			get
			{
				return AppSettings.GetValueOrDefault(HasUsedSwipeInQuizKey, false);
			}
			set
			{
				AppSettings.AddOrUpdateValue(HasUsedSwipeInQuizKey, value);
			}
		}


		public static bool HasOpenedHisOwnUserProfile
		{
			get
			{
				return AppSettings.GetValueOrDefault(HasOpenedHisOwnUserProfileKey, false);
			}
			set
			{
				AppSettings.AddOrUpdateValue(HasOpenedHisOwnUserProfileKey, value);
			}
		}

		public static bool HasOpenedOtherUserProfile
		{
			get
			{
				return AppSettings.GetValueOrDefault(HasOpenedOtherUserProfileKey, false);
			}
			set
			{
				AppSettings.AddOrUpdateValue(HasOpenedOtherUserProfileKey, value);
			}
		}

		/// <summary>
		/// Uses the last-used-version key. When nothing is stored it returns the fixed fallback
		/// string rather than an empty one, so a fresh install reports that value.
		/// </summary>
		public static string CurrentAppVersion
		{
			get
			{
				return AppSettings.GetValueOrDefault(LastUsedAppVersionKey, "6.2.0");
			}
			set
			{
				AppSettings.AddOrUpdateValue(LastUsedAppVersionKey, value);
			}
		}

        /// <summary>
        /// Defaults to MinDate, so before the first successful store
        /// isUpdateNecessary(LastRetrievalQuestions, n) is true for any non-negative n.
        /// </summary>
        public static DateTime LastRetrievalQuestions
        {
            get
            {
                return AppSettings.GetValueOrDefault(lastRetrievalQuestionsKey, MinDate);
            }
            set
            {
                AppSettings.AddOrUpdateValue(lastRetrievalQuestionsKey, value);
            }

        }

        public static DateTime LastRetrievalQuestionOptions
        {
            get
            {
                return AppSettings.GetValueOrDefault(lastRetrievalQuestionOptionsKey, MinDate);
            }
            set
            {
                AppSettings.AddOrUpdateValue(lastRetrievalQuestionOptionsKey, value);
            }

        }

        public static DateTime LastRetrievalFriends
        {
            get
            {
                return AppSettings.GetValueOrDefault(lastRetrievalFriendsKey, MinDate);
            }
            set
            {
                AppSettings.AddOrUpdateValue(lastRetrievalFriendsKey, value);
            }
        }

        /// <summary>
        /// Not among the timestamps reset by ResetALLLastDownloadsForDEBUG.
        /// </summary>
        public static DateTime LastRetrievalMediaNews
        {
            get
            {
                return AppSettings.GetValueOrDefault(lastRetrievalMediaNews, MinDate);
            }
            set
            {
                AppSettings.AddOrUpdateValue(lastRetrievalMediaNews, value);
            }
        }

        public static DateTime LastRetrievalQuestionAnswers
        {
            get
            {
                return AppSettings.GetValueOrDefault(lastRetrievalQuestionAnswersKey, MinDate);
            }
            set
            {
                AppSettings.AddOrUpdateValue(lastRetrievalQuestionAnswersKey, value);
            }

        }

        public static DateTime LastRetrievalNews
        {
            get
            {
                return AppSettings.GetValueOrDefault(lastRetrievalNewsKey, MinDate);
            }
            set
            {
                AppSettings.AddOrUpdateValue(lastRetrievalNewsKey, value);
            }

        }

        public static DateTime LastRetrievalQuotes
        {
            get
            {
                return AppSettings.GetValueOrDefault(lastRetrievalQuotesKey, MinDate);
            }
            set
            {
                AppSettings.AddOrUpdateValue(lastRetrievalQuotesKey, value);
            }

        }

        public static DateTime LastRetrievalConfigValues
        {
            get
            {
                return AppSettings.GetValueOrDefault(lastRetrievalConfigValuesKey, MinDate);
            }
            set
            {
                AppSettings.AddOrUpdateValue(lastRetrievalConfigValuesKey, value);
            }

        }

		/// <summary>
		/// Reset to MinDate by ResetALLLastDownloadsForDEBUG together with the other retrieval
		/// timestamps.
		/// </summary>
		public static DateTime LastRetrievalContacts
		{
			get
			{
				return AppSettings.GetValueOrDefault(lastRetrievalContactsKey, MinDate);
			}
			set
			{
				AppSettings.AddOrUpdateValue(lastRetrievalContactsKey, value);
			}

		}

		/// <summary>
		/// Also reset by ResetALLLastDownloadsForDEBUG, although its name does not start with
		/// LastRetrieval.
		/// </summary>
		public static DateTime LastLoginOnServer
		{
			get
			{
				return AppSettings.GetValueOrDefault(lastLoginOnServerKey, MinDate);
			}
			set
			{
				AppSettings.AddOrUpdateValue(lastLoginOnServerKey, value);
			}

		}


        public static DateTime LastRetrievalUserRanking
        {
            get
            {
				return AppSettings.GetValueOrDefault(lastRetrievalUserRankingKey, MinDate);
            }
            set
            {
                AppSettings.AddOrUpdateValue(lastRetrievalUserRankingKey, value);
            }

        }

        public static DateTime LastRetrievalAdverts
        {
            get
            {
                return AppSettings.GetValueOrDefault(lastRetrievalAdvertsKey, MinDate);
            }
            set
            {
                AppSettings.AddOrUpdateValue(lastRetrievalAdvertsKey, value);
            }
        }

        public static DateTime LastRetrievalComments
        {
            get
            {
                return AppSettings.GetValueOrDefault(lastRetrievalCommentsKey, MinDate);
            }
            set
            {
                AppSettings.AddOrUpdateValue(lastRetrievalCommentsKey, value);
            }
        }

        public static DateTime LastRetrievalQuestionDraftImages
        {
            get
            {
                return AppSettings.GetValueOrDefault(lastRetrievalQuestionDraftImagesKey, MinDate);
            }
            set
            {
                AppSettings.AddOrUpdateValue(lastRetrievalQuestionDraftImagesKey, value);
            }

        }

        public static DateTime LastRetrievalUserOptions
        {
            get
            {
                return AppSettings.GetValueOrDefault(lastRetrievalUserOptionsKey, MinDate);
            }
            set
            {
                AppSettings.AddOrUpdateValue(lastRetrievalUserOptionsKey, value);
            }

        }

        public static DateTime LastRetrievalQuizRounds
        {
            get
            {
                return AppSettings.GetValueOrDefault(lastRetrievalQuizRoundsKey, MinDate);
            }
            set
            {
                AppSettings.AddOrUpdateValue(lastRetrievalQuizRoundsKey, value);
            }

        }

        public static DateTime LastRetrievalQuizPubs
        {
            get
            {
                return AppSettings.GetValueOrDefault(lastRetrievalQuizPubsKey, MinDate);
            }
            set
            {
                AppSettings.AddOrUpdateValue(lastRetrievalQuizPubsKey, value);
            }

        }

        public static DateTime LastRetrievalQuizRankings
        {
            get
            {
                return AppSettings.GetValueOrDefault(lastRetrievalQuizRankingsKey, MinDate);
            }
            set
            {
                AppSettings.AddOrUpdateValue(lastRetrievalQuizRankingsKey, value);
            }

        }

        public static DateTime LastRetrievalQuizQuestions
        {
            get
            {
                return AppSettings.GetValueOrDefault(lastRetrievalQuizQuestionsKey, MinDate);
            }
            set
            {
                AppSettings.AddOrUpdateValue(lastRetrievalQuizQuestionsKey, value);
            }

        }

		/// <summary>
		/// Not reset by ResetALLLastDownloadsForDEBUG, so it keeps its value when the other
		/// retrieval dates are cleared.
		/// </summary>
		public static DateTime LastRetrievalInterests
		{
			get
			{
				return AppSettings.GetValueOrDefault(lastRetrievalInterestsKey, MinDate);
			}
			set
			{
				AppSettings.AddOrUpdateValue(lastRetrievalInterestsKey, value);
			}

		}

		/// <summary>
		/// Not reset by ResetALLLastDownloadsForDEBUG either.
		/// </summary>
		public static DateTime LastRetrievalQuizRoundSponsors
		{
			get
			{
                return AppSettings.GetValueOrDefault(lastRetrievalQuizRoundSponsorsKey, MinDate);
			}
			set
			{
				AppSettings.AddOrUpdateValue(lastRetrievalQuizRoundSponsorsKey, value);
			}
		}

		public static bool HasShownAnimatedCheckmark
		{
			get
			{
				return AppSettings.GetValueOrDefault(hasShownAnimatedCheckmarkKey, false);
			}
			set
			{
				AppSettings.AddOrUpdateValue(hasShownAnimatedCheckmarkKey, value);
			}
		}

		public static bool HasConfirmedAgeVerification
		{
			get
			{
				return AppSettings.GetValueOrDefault(hasConfirmedAgeVerificationKey, false);
			}
			set
			{
				AppSettings.AddOrUpdateValue(hasConfirmedAgeVerificationKey, value);
			}
		}

		public static bool ShowLatestCommentsFromFriends
		{
			get
			{
				return AppSettings.GetValueOrDefault(showLatestCommentsFromFriendsKey, true);
			}
			set
			{
				AppSettings.AddOrUpdateValue(showLatestCommentsFromFriendsKey, value);
			}
		}

		/// <summary>
		/// Defaults to true, so debug logging reads as enabled until false is stored.
		/// </summary>
		public static bool DebugLogEnabled
		{
			get
			{
				return AppSettings.GetValueOrDefault(debugLogKey, true);
			}
			set
			{
				AppSettings.AddOrUpdateValue(debugLogKey, value);
			}
		}

		/// <summary>
		/// Defaults to true, so a fresh install reads as being in onboarding until false is stored.
		/// </summary>
		public static bool IsInOnboardingProcess
		{
			get
			{
				return AppSettings.GetValueOrDefault(isInOnboardingProcessKey, true);
			}
			set
			{
				AppSettings.AddOrUpdateValue(isInOnboardingProcessKey, value);
			}
		}

        /// <summary>
        /// The default is the enum member name Questions, produced by ToString on
        /// RootPage.activeTab.Questions.
        /// </summary>
        public static string SelectedTab
        {
            get
            {
                return AppSettings.GetValueOrDefault(selectedTabKey, RootPage.activeTab.Questions.ToString());
            }
            set
            {
                AppSettings.AddOrUpdateValue(selectedTabKey, value);
                // Runs on every assignment, even when the same tab is assigned again, so the
                // change date moves forward anyway.
                SelectedTabChangeDate = DateTime.UtcNow;
            }
        }

        public static DateTime SelectedTabChangeDate
        {
            get
            {
                return AppSettings.GetValueOrDefault(selectedTabChangeDateKey, MinDate);
            }
            set
            {
                AppSettings.AddOrUpdateValue(selectedTabChangeDateKey, value);
            }
        }

        /// <summary>
        /// Defaults to the literal "current" when no sort has been stored.
        /// </summary>
        public static string SelectedTabResultSort
        {
            get
            {
                return AppSettings.GetValueOrDefault(selectedTabResultSortKey, "current");
            }
            set
            {
                AppSettings.AddOrUpdateValue(selectedTabResultSortKey, value);
            }
        }

        public static bool CheckedForCrashInLastSession
        {
            get
            {
                return AppSettings.GetValueOrDefault(checkedForCrashInLastSessionKey, false);
            }
            set
            {
                AppSettings.AddOrUpdateValue(checkedForCrashInLastSessionKey, value);
            }
        }

        /// <summary>
        /// Persisted rather than held in memory, so after the process is killed it still holds
        /// whatever was written last until something writes it again.
        /// </summary>
        public static bool IsAppInForeground
        {
            get
            {
                return AppSettings.GetValueOrDefault(isAppInForegroundKey, false);
            }
            set
            {
                AppSettings.AddOrUpdateValue(isAppInForegroundKey, value);
            }
        }

		/// <summary>
		/// Guid.Empty when nothing is stored.
		/// </summary>
		public static Guid OpenThisQuestionOnResume
		{
			get
			{
				return AppSettings.GetValueOrDefault(openThisQuestionOnResumeKey, Guid.Empty);
			}
			set
			{
				AppSettings.AddOrUpdateValue(openThisQuestionOnResumeKey, value);
			}
		}

		public static Guid OpenThisCommentOnResume
		{
			get
			{
				return AppSettings.GetValueOrDefault(openThisCommentOnResumeKey, Guid.Empty);
			}
			set
			{
				AppSettings.AddOrUpdateValue(openThisCommentOnResumeKey, value);
			}
		}

		public static Guid OpenThisUserProfileOnResume
		{
			get
			{
				return AppSettings.GetValueOrDefault(openThisUserProfileOnResumeKey, Guid.Empty);
			}
			set
			{
				AppSettings.AddOrUpdateValue(openThisUserProfileOnResumeKey, value);
			}
		}

		/// <summary>
		/// Persisted across restarts, unlike the in-memory QuestionIdToScroll field.
		/// </summary>
		public static Guid ScrollToThisQuestionID
		{
			get
			{
				return AppSettings.GetValueOrDefault(scrollToThisQuestionIDKey, Guid.Empty);
			}
			set
			{
				AppSettings.AddOrUpdateValue(scrollToThisQuestionIDKey, value);
			}
		}

		public static string NewsTabIconFilename
		{
			get
			{
				// The default argument is evaluated before GetValueOrDefault runs, so
				// Application.Current and the "TabIconNews" resource are read on every get, even
				// when a value is already stored. A null Application.Current throws here.
				return AppSettings.GetValueOrDefault(newsTabIconFilenameKey, (string)Xamarin.Forms.Application.Current.Resources["TabIconNews"]);
			}
			set
			{
				AppSettings.AddOrUpdateValue(newsTabIconFilenameKey, value);
			}
		}

		public static string BellIconFilename
		{
			get
			{
				// Same pattern with the "BellIcon" resource: it is looked up on every get whether
				// or not a value is stored.
				return AppSettings.GetValueOrDefault(bellIconKey, (string)Xamarin.Forms.Application.Current.Resources["BellIcon"]);
			}
			set
			{
				AppSettings.AddOrUpdateValue(bellIconKey, value);
			}
		}

		/// <summary>
		/// Defaults to DateTime.MinValue, not MinDate, so checks against MinDate will not match an
		/// unset value here.
		/// </summary>
		public static DateTime NewsLastOpenedNewsPage
		{
			get
			{
				return AppSettings.GetValueOrDefault(newsLastOpenedNewsPageKey, DateTime.MinValue);
			}
			set
			{
				AppSettings.AddOrUpdateValue(newsLastOpenedNewsPageKey, value);
			}
		}

		public static bool HousekeepingJobsDone
		{
			get
			{
				return AppSettings.GetValueOrDefault(housekeepingJobsDoneKey, false);
			}
			set
			{
				AppSettings.AddOrUpdateValue(housekeepingJobsDoneKey, value);
			}
		}

		/// <summary>
		/// Empty string when no search term has been stored.
		/// </summary>
		public static string CurrentSearchTerm
		{
			get
			{
				return AppSettings.GetValueOrDefault(currentSearchTermKey, string.Empty);
			}
			set
			{
				AppSettings.AddOrUpdateValue(currentSearchTermKey, value);
			}
		}

		/// <summary>
		/// Defaults to 0 days.
		/// </summary>
		public static int AddRetrievalDays
		{
			get
			{
				return AppSettings.GetValueOrDefault(addRetrievalDaysKey, 0);
			}
			set
			{
				AppSettings.AddOrUpdateValue(addRetrievalDaysKey, value);
			}
		}

		public static bool ShowMyTeamTabOnAnswerPage
		{
			get
			{
				return AppSettings.GetValueOrDefault(showMyTeamTabOnAnswerPageKey, true);
			}
			set
			{
				AppSettings.AddOrUpdateValue(showMyTeamTabOnAnswerPageKey, value);
			}
		}

		/// <summary>
		/// Guid.Empty when no value is stored.
		/// </summary>
		public static Guid OngoingQuizQuestion
		{
			get
			{
				return AppSettings.GetValueOrDefault(ongoingQuizQuestionKey, Guid.Empty);
			}
			set
			{
				AppSettings.AddOrUpdateValue(ongoingQuizQuestionKey, value);
			}
		}

		public static bool ReloadQuestionsDueToInterestsChanges
		{
			get
			{
				return AppSettings.GetValueOrDefault(reloadquestionsduetointerestschangeskey, false);
			}
			set
			{
				AppSettings.AddOrUpdateValue(reloadquestionsduetointerestschangeskey, value);
			}
		}

		public static string CurrentUserEmailAddress
		{
			get
			{
				return AppSettings.GetValueOrDefault(CurrentUserEmailAddressKey, string.Empty);
			}
			set
			{
				AppSettings.AddOrUpdateValue(CurrentUserEmailAddressKey, value);
			}
		}

		/// <summary>
		/// Defaults to "Warn" when no level has been stored.
		/// </summary>
		public static string LogLevel
		{
			get
			{
				return AppSettings.GetValueOrDefault(logLevelKey, "Warn");
			}
			set
			{
				// The old level is read before the write and compared with the re-read value
				// afterwards. Example: stored "Warn" and assigned "Warn" means no call; assigned
				// "Debug" calls General.SetLogLevel("Debug"). With nothing stored, assigning
				// "Warn" also skips the call, because the old value read back is the default
				// "Warn".
				string oldLogLevel = LogLevel;
				AppSettings.AddOrUpdateValue(logLevelKey, value);

				if (oldLogLevel != LogLevel)
				{
					General.SetLogLevel(value);
				}
			}
		}

		/// <summary>
		/// Sets 18 retrieval timestamps, including LastLoginOnServer, back to MinDate, so the next
		/// isUpdateNecessary check on each returns true. The MediaNews, Interests and
		/// QuizRoundSponsors timestamps are left as they are.
		/// </summary>
		public static void ResetALLLastDownloadsForDEBUG()
		{
			LastLoginOnServer = MinDate;
			LastRetrievalNews = MinDate;
            LastRetrievalQuotes = MinDate;
			LastRetrievalAdverts = MinDate;
            LastRetrievalFriends = MinDate;
            LastRetrievalComments = MinDate;
            LastRetrievalContacts = MinDate;
            LastRetrievalQuizPubs = MinDate;
            LastRetrievalQuestions = MinDate;
            LastRetrievalQuizRounds = MinDate;
            LastRetrievalUserOptions = MinDate;
            LastRetrievalUserRanking = MinDate;
            LastRetrievalConfigValues = MinDate;
            LastRetrievalQuizRankings = MinDate;
            LastRetrievalQuizQuestions = MinDate;
            LastRetrievalQuestionAnswers = MinDate;
            LastRetrievalQuestionOptions = MinDate;
            LastRetrievalQuestionDraftImages = MinDate;
		}

		#region Questions Page

		#endregion

		#region News Page

		/// <summary>
		/// In-memory flag; false at each process start.
		/// </summary>
		public static bool IsLanneViaMember { get; set; }

		/// <summary>
		/// In-memory counter that starts at 0 in each process and is not persisted.
		/// </summary>
		public static int TransferErrors { get; set; }

		public static string ChatMessages
		{
			get
			{
				// Stored as a string, not an int, with "0" as its default.
				return AppSettings.GetValueOrDefault(chatMessages, "0");
			}
			set
			{
				AppSettings.AddOrUpdateValue(chatMessages, value);
			}
		}

		public static string LastShownAdvert
		{
			get
			{
				// The default is the string form of Guid.Empty, so parsing it yields Guid.Empty
				// instead of failing on an empty string.
				return AppSettings.GetValueOrDefault(lastShownAdvert, Guid.Empty.ToString());
			}
			set
			{
				AppSettings.AddOrUpdateValue(lastShownAdvert, value);
			}
		}


		public static DateTime LastOpenedMediaNewsAt
		{
			get
			{
				return AppSettings.GetValueOrDefault(lastOpenedMediaNewsAtKey, MinDate);
			}
			set
			{
				AppSettings.AddOrUpdateValue(lastOpenedMediaNewsAtKey, value);
			}
		}

		public static int PrioMinTopQuestions
		{
			get
			{
				// Defaults to 100 when no value is stored.
				return AppSettings.GetValueOrDefault(prioMinTopQuestions, 100);
			}
			set
			{
				AppSettings.AddOrUpdateValue(prioMinTopQuestions, value);
			}
		}

		/// <summary>
		/// In-memory only; false at each process start.
		/// </summary>
		public static bool HasNewMediaNews { get; set; }

		#endregion

		#region Community Page

		public static bool DidQuestionsSeen
		{
			get
			{
				// The stored key text differs slightly from the property name; keep it as written
				// so saved values are still found.
				return AppSettings.GetValueOrDefault(didQuestionsSeenKey, false);
			}
			set
			{
				AppSettings.AddOrUpdateValue(didQuestionsSeenKey, value);
			}
		}

		/// <summary>
		/// In-memory and defaulting to DateTime.MinValue, not MinDate, unlike the persisted
		/// retrieval dates above. isUpdateNecessary still returns true for it.
		/// </summary>
		public static DateTime LastRetrievalBusyServerStatus { get; set; }

		/// <summary>
		/// In-memory; 0 at each process start.
		/// </summary>
		public static int CommunityActiveTab { get; set; }

		public static bool ShowQuizRankingCategory { get; set; }

		/// <summary>
		/// In-memory; a default Thickness with all sides zero until assigned.
		/// </summary>
		public static Thickness IOSInset { get; set; }

		#endregion

		#region Registration

		public static bool PushRegistrationCompleted
		{
			get
			{
				// False until first stored; persists across restarts.
				return AppSettings.GetValueOrDefault(pushRegistrationCompleted, false);
			}
			set
			{
				AppSettings.AddOrUpdateValue(pushRegistrationCompleted, value);
			}
		}

		/// <summary>
		/// Null until assigned; not persisted.
		/// </summary>
		public static UserOptions SelectedTeam { get; set; }

		public static bool LogShouldBeSent { get; set; }

		/// <summary>
		/// In-memory; 0 at each process start.
		/// </summary>
		public static double TopQuestionsY { get; set; }

		public static bool TutorialCompleted
		{
			get
			{
				// Defaults to true, so the tutorial reads as completed unless false has been
				// stored.
				return AppSettings.GetValueOrDefault(tutorialCompleted, true);
			}
			set
			{
				AppSettings.AddOrUpdateValue(tutorialCompleted, value);
			}
		}

		public static DateTime EmailCodeReguestedAt
		{
			get
			{
				// MinDate until a request time is stored. Passed to isUpdateNecessary with a wait
				// of n minutes, it reports true until a request is recorded and then again once n
				// minutes have passed.
				return AppSettings.GetValueOrDefault(emailCodeRequestedAt, MinDate);
			}
			set
			{
				AppSettings.AddOrUpdateValue(emailCodeRequestedAt, value);
			}
		}

		public static string RequestedCodeEmail
		{
			get
			{
				return AppSettings.GetValueOrDefault(requestedCodeEmail, string.Empty);
			}
			set
			{
				AppSettings.AddOrUpdateValue(requestedCodeEmail, value);
			}
		}

		public static int EmailRegistrationCodeAttempt
		{
			get
			{
				// Persisted attempt count, so it survives restarts, while EmailResendAttempts
				// below starts again at 0 in each process.
				return AppSettings.GetValueOrDefault(emailRegistrationCodeAttempt, 0);
			}
			set
			{
				AppSettings.AddOrUpdateValue(emailRegistrationCodeAttempt, value);
			}
		}

		public static Guid InstallationId
		{
			get
			{
				// Guid.Empty until stored; nothing in this class generates a value.
				return AppSettings.GetValueOrDefault(installationId, Guid.Empty);
			}
			set
			{
				AppSettings.AddOrUpdateValue(installationId, value);
			}
		}


		/// <summary>
		/// In-memory counter, reset to 0 in each process.
		/// </summary>
		public static int EmailResendAttempts { get; set; }

		public static bool EmailPageShown { get; set; }

		#endregion

		public static int PositionAfterAdd
        {
            get
            {
                // Defaults to 0 when no position is stored.
                return AppSettings.GetValueOrDefault(positionAfterAdd, 0);
            }
            set
            {
                AppSettings.AddOrUpdateValue(positionAfterAdd, value);
            }
        }
	}
}
