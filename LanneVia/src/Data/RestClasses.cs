/*
 * Holds the payload types the app exchanges with its server, nested inside RestClasses and grouped
 * by feature in regions. Most are plain public fields or auto-properties with no logic. Two
 * compute values on read: RegisterNewUser derives its password from device data, and
 * StatisticsClass takes two values from ConfigValues instead of storing them.
 */
using System;
using System.Text;
using Plugin.DeviceInfo;

namespace LanneVia.Data
{
    public class RestClasses
    {
        #region Users
        public class RegisterNewUser
        {
            public string ComputedPassword
            {
                get
                {
                    // Rebuilt on every read from a fixed prefix, the device ID from
                    // CrossDeviceInfo, a fixed name and the platform enum as text, so one device
                    // and platform always yield the same value and nothing is kept.
                    // Encoding.Unicode writes two bytes per character, and Base64 then turns each
                    // 3 bytes into 4 characters. For example, a 30-character source becomes 60
                    // bytes and then 80 Base64 characters.
                    string clrString = "vendor-salt.example" + CrossDeviceInfo.Current.Id + "LanneVia" + CrossDeviceInfo.Current.Platform.ToString();
                    byte[] bytes = Encoding.Unicode.GetBytes(clrString);

                    return Convert.ToBase64String(bytes);
                }
            }

        }
        /// <summary>
        /// Login payload made of public fields. Device ID, push ID and both versions travel as
        /// strings, and PushEnabled is a separate flag.
        /// </summary>
        public class LoginUser
        {
            public string Platform;
            public string Version;
            public string DeviceID;
            public string PushNotificationID;
            public bool PushEnabled;
            public string AppVersion;
        }
        #endregion
        #region Questions
        /// <summary>
        /// Holds a numeric Answer, a free AnswerText and an AnswerMultiple string side by side,
        /// plus a retrieval timestamp and whether the info text was read.
        /// </summary>
        public class QuestionAnswer
        {
            public Guid QuestionID;
            public int Answer;
            public string AnswerText;
            public string AnswerMultiple;
            public DateTime LastRetrieval;
            public bool HasReadInfoText;
        }
        #endregion
        #region Comments
        /// <summary>
        /// Every ID here is nullable, so a payload may leave CommentID, QuestionID or
        /// ParentCommentID unset. TaggedUsersList is one string rather than a collection.
        /// </summary>
        public class QuestionComment
        {
            public Guid? CommentID;
            public Guid? QuestionID;
            public Guid? ParentCommentID;
            public string Comment;
            public string TaggedUsersList;
        }

        /// <summary>
        /// ContentType is free text naming the kind of item, and ContentID identifies it.
        /// </summary>
        public class ReportContent
        {
            public string ContentType;
            public Guid ContentID;
            public string Reason;
        }
        #endregion
        #region Followers
        /// <summary>
        /// Block and follow payloads each pair a target user ID with a flag, so one type covers
        /// both setting and clearing the relation.
        /// </summary>
        public class BlockUser
        {
            public Guid BlockedUser;
            public bool SetBlock;
        }
        public class FollowUserClass
        {
            public Guid FollowUser;
            public bool SetFollowing;
        }
        #endregion
        #region PushNotifications
        /// <summary>
        /// One flag per push category, tied to a device by LanneViaDeviceID.
        /// </summary>
        public class PushNotificationSetting
        {
            public Guid LanneViaDeviceID;
            public bool PushQuestionInfo;
            public bool PushDailySummary;
            public bool PushRepliesFromFriends;
            public bool PushRepliesFromAll;
            public bool PushNewFollower;
        }
        #endregion
        #region Questiondrafts
        /// <summary>
        /// Ten fixed option slots instead of a list. Slots that are not assigned stay null.
        /// </summary>
        public class QuestionDraftClass
        {
            public string Question;
            public string QuestionType;
            public Guid QuestionDraftImagesID;
            public Guid AvailableForOptionID;
            public string Option1;
            public string Option2;
            public string Option3;
            public string Option4;
            public string Option5;
            public string Option6;
            public string Option7;
            public string Option8;
            public string Option9;
            public string Option10;
            public string UserDisplayName;
        }
        #endregion
        #region UserSettings
        /// <summary>
        /// The initializers make OptionName an empty string and OptionID Guid.Empty, so a payload
        /// built without them still carries those values rather than null. AddOption and
        /// RemoveOption are independent flags, and nothing here keeps them exclusive.
        /// </summary>
        public class UserOptionClass
        {
            public bool AddOption;
            public bool RemoveOption;
            public string OptionName = string.Empty;
            public Guid OptionID = Guid.Empty;
        }
        /// <summary>
        /// The photo travels as raw bytes, with FromLibrary marking where it came from.
        /// </summary>
        public class UserPhotoClass
        {
            public byte[] NewPhoto;
            public bool FromLibrary;
        }
        #endregion

        #region Crashreports
		/// <summary>
		/// Plain crash-report fields with separate app-start and error timestamps.
		/// </summary>
		public class CrashReportsClass
		{
			public string ErrorId;
			public Guid UserID;
			public DateTime AppStartTime;
			public DateTime AppErrorTime;
			public string ExceptionMessage;
			public string ExceptionStackTrace;
			public string OperatingSystem;
			public string OperatingSystemVersion;
			public string OperatingSystemName;
			public string Locale;
			public string Model;
			public string AppVersion;
			public string OemName;
			public string ScreenSize;
			public string AppProcessIdentifier;
			public string ExceptionName;
			public string ExceptionReason;
			public string ReporterKey;
			public string Signal;
		}
        #endregion

        #region UserDetails
        /// <summary>
        /// BirthDay and GeoDataID are nullable, so a profile can leave them empty.
        /// </summary>
        public class UserDetailsClass
        {
            public DateTime? BirthDay;
            public string AboutMe;
            public string BestMoment;
            public string MyIdol;
            public int? GeoDataID;
            public string City;
        }

        public class UserDetailsSettingsClass
        {
            public bool ShowQuestions;
            public bool ShowComments;
            public bool ShowRank;
        }

        public class UserInterestsClass
        {
            public Guid InterestID;
            public bool IsSelected;
        }
        #endregion
        #region Statistics
        /// <summary>
        /// Most counts are settable. MapImage and VotingsSeenByOthers have getters only, cannot be
        /// assigned, and are read from ConfigValues on each access.
        /// </summary>
        public class StatisticsClass
        {
            public string MyUserImage { get; set; }
            public int TotalAnswers { get; set; }
            public int MyAnswers { get; set; }
            public int TotalTeams { get; set; }
            public int TotalFans { get; set; }
            public string MapImage { get { return ConfigValues.StatisticsMapImageURL(); } }
            public int VotingsSeenByOthers { get { return ConfigValues.StatisticsVotingsSeenByOthers(); } }
            public int TotalUsers { get; set; }
            public int MyLinked { get; set; }
            public int MyInvites { get; set; }
            public int MyUserQuestions { get; set; }
            public int MyUserQuestionsUsers { get; set; }
            public int MyUserQuestionsAnswers { get; set; }
            public int TotalUserQuestions { get; set; }
            public int TotalQuestionsThisMonth { get; set; }
            public int TotalUserQuestionsThisMonth { get; set; }
            public int MyQuestionsThisMonth { get; set; }
            public int MyAnswersThisMonth { get; set; }
            public int MyAnswersLastWeeks { get; set; }
        }

        /// <summary>
        /// Per compared user, Accordance is an int, Average is a float and Follow is a flag.
        /// </summary>
        public class StatisticsAccordanceClass
        {
            public Guid UserID { get; set; }
            public string UserName { get; set; }
            public string UserImage { get; set; }
            public int Accordance { get; set; }
            public float Average { get; set; }
            public bool Follow { get; set; }
        }
        #endregion

        #region ReportIssues
        /// <summary>
        /// LogFile carries raw bytes next to the text fields.
        /// </summary>
        public class ErrorReport
		{
			public string Details { get; set; }
			public string Frequency { get; set; }
			public byte[] LogFile { get; set; }
            public string EmailAddress { get; set; }
		}
        #endregion

        #region AzurePushHandle
        /// <summary>
        /// Wraps a single push handle string.
        /// </summary>
        public class AzurePushHandle
        {
            public string PushHandle { get; set; }
        }

        #endregion
    }
}
