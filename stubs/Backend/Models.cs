// The stand-in for the LanneVia REST backend: the seed's shape, the request bodies and the stored rows.
// Member names are spelled as the app's classes spell them (the app reads and writes Newtonsoft.Json defaults).
namespace LanneVia.Backend;

/// <summary>What an editor enters on the real server; read once from seed.json.</summary>
public class Seed
{
	public List<ConfigEntry> ConfigValues { get; set; } = new();
	public List<OptionDef> UserOptions { get; set; } = new();
	public List<Interests> Interests { get; set; } = new();
	public List<QuestionDef> Questions { get; set; } = new();
	public List<QuestionConditions> QuestionConditions { get; set; } = new();
	public List<QuizRounds> QuizRounds { get; set; } = new();
	public List<QuizRoundSponsors> QuizRoundSponsors { get; set; } = new();
	public List<QuizPubs> QuizPubs { get; set; } = new();
	public List<News> News { get; set; } = new();
	public List<MediaNews> MediaNews { get; set; } = new();
	public List<Quotes> Quotes { get; set; } = new();
	public List<PseudonymNames> PseudonymNames { get; set; } = new();
	public List<QuestionDraftImages> QuestionDraftImages { get; set; } = new();
	public List<GeoEntry> GeoData { get; set; } = new();
}

public class ConfigEntry { public string ConfigKey { get; set; } public string ConfigValue { get; set; } }

public class GeoEntry { public int id { get; set; } public string Postcode { get; set; } public string City { get; set; } public string State { get; set; } }

public class UserOptions
{
	public Guid OptionID { get; set; }
	public string OptionType { get; set; }
	public string OptionCategory { get; set; }
	public int OptionCategorySort { get; set; }
	public string OptionName { get; set; }
	public int OptionSort { get; set; }
	public string ImageURL { get; set; }
	public bool IsMember { get; set; }
	public UserOptions Copy() => (UserOptions)MemberwiseClone();
}

/// <summary>An option as the editor enters it: Hidden options (codes, groups, blocks) are joined by name and only shown to members; a promo code names its quiz round.</summary>
public class OptionDef : UserOptions
{
	public bool Hidden { get; set; }
	public Guid? QuizRoundID { get; set; }
}

public class Interests { public Guid InterestID { get; set; } public string Interest { get; set; } public bool Selected { get; set; } }

public class QuestionOption { public int OptionID { get; set; } public string OptionText { get; set; } }

public class Questions
{
	public Guid ID { get; set; }
	public string Question { get; set; }
	public string QuestionInbox { get; set; }
	public string QuestionType { get; set; }
	public DateTime StartDate { get; set; }
	public DateTime EndDate { get; set; }
	public int Priority { get; set; }
	public bool ShowAnswer { get; set; }
	public string ImageURL { get; set; }
	public string ImageUrlInboxBreaking { get; set; }
	public string ImageUrlInboxHighlight { get; set; }
	public string ImageUrlInbox { get; set; }
	public string ImageURLResult { get; set; }
	public string ImageCopyright { get; set; }
	public string ImageCopyrightSmall { get; set; }
	public string ImageCopyrightResult { get; set; }
	public string ImageURLsmallAnswers { get; set; }
	public int? AnsweredByCurrentUser { get; set; }
	public string AnsweredByCurrentUserMulti { get; set; }
	public int TotalAnswers { get; set; }
	public int TotalComments { get; set; }
	public int FriendsAnswers { get; set; }
	public int Reactions { get; set; }
	public string LastComment { get; set; }
	public string LastCommentBy { get; set; }
	public DateTime? LastCommentAt { get; set; }
	public double Popularity { get; set; }
	public Guid? DraftCreatedBy { get; set; }
	public string DraftCreatedByName { get; set; }
	public string DraftCreatedByImage { get; set; }
	public Guid? QuizRoundID { get; set; }
	public string InfoText { get; set; }
	public bool SortResultsByVotes { get; set; }
	public bool ShowRankingOnResult { get; set; }
	public bool FromMyTeam { get; set; }
	public string Category { get; set; }
	public int CategoryID { get; set; }
	public int MaxAllowedAnswers { get; set; }
	public bool StoreAnswerOrder { get; set; }
	public int? CountdownSeconds { get; set; }
	public bool ShowQuestionTextInApp { get; set; }
	public string LabelText { get; set; }
	public Questions Copy() => (Questions)MemberwiseClone();
}

/// <summary>A question as the editor enters it: its options, the team it is about, and for quiz questions the correct option ids and the points.</summary>
public class QuestionDef : Questions
{
	public List<QuestionOption> Options { get; set; } = new();
	public Guid? TeamOptionID { get; set; }
	public List<int> CorrectAnswers { get; set; } = new();
	public int Points { get; set; }
}

public class QuestionConditions
{
	public Guid ConditionID { get; set; }
	public Guid QuestionID { get; set; }
	public Guid QuestionConditionID { get; set; }
	public int QuestionConditionAnswer { get; set; }
	public DateTime EndDate { get; set; }
	public string Question { get; set; }
}

public class QuizRounds
{
	public Guid QuizRoundID { get; set; }
	public Guid QuizCategoryID { get; set; }
	public string QuizRoundTitle { get; set; }
	public int Priority { get; set; }
	public string ConfirmationText { get; set; }
	public bool NeedPromoCode { get; set; }
	public bool IsParticipating { get; set; }
	public string ScoreEvaluation { get; set; }
	public int MyScore { get; set; }
	public int MyPossibleScore { get; set; }
	public int Participants { get; set; }
	public int Comments { get; set; }
	public DateTime StartDate { get; set; }
	public DateTime EndDate { get; set; }
	public DateTime EarliestQuestionEnd { get; set; }
	public int Popularity { get; set; }
	public string ImageUrlInboxBreaking { get; set; }
	public string ImageUrlInboxHighlight { get; set; }
	public string ImageUrlInbox { get; set; }
	public string ImageURLRanking { get; set; }
	public string ImageURLFirework { get; set; }
	public string ImageURLsmallAnswers { get; set; }
	public bool AllQuestionsAnsweredByCurrentUser { get; set; }
	public bool IsCountdownQuiz { get; set; }
	public string LabelText { get; set; }
	public QuizRounds Copy() => (QuizRounds)MemberwiseClone();
}

public class QuizRoundSponsors
{
	public Guid QuizRoundSponsorID { get; set; }
	public Guid QuizRoundID { get; set; }
	public string SponsorName { get; set; }
	public int StartRank { get; set; }
	public int EndRank { get; set; }
	public string HeaderEndText { get; set; }
	public string HeaderLogo { get; set; }
	public string HeaderLink { get; set; }
	public string RankingBackgroundImage { get; set; }
}

public class QuizPubs { public Guid PubID { get; set; } public string PubName { get; set; } public string Street { get; set; } public string PostCode { get; set; } public string City { get; set; } }

public class News
{
	public string NewsType { get; set; }
	public string Text { get; set; }
	public Guid UserID { get; set; }
	public string Username { get; set; }
	public Guid? QuestionID { get; set; }
	public string Question { get; set; }
	public Guid? CommentID { get; set; }
	public string Comment { get; set; }
	public string UserImageFilename { get; set; }
	public DateTime ActionDate { get; set; }
}

public class MediaNews
{
	public string ID { get; set; }
	public DateTime StartDate { get; set; }
	public string Title { get; set; }
	public string ImageURL { get; set; }
	public string ImageUrlInboxHighlight { get; set; }
	public string Teaser { get; set; }
	public string Text { get; set; }
	public string LastModifiedAt { get; set; }
}

public class Quotes { public Guid QuoteID { get; set; } public string Quote { get; set; } public string PersonName { get; set; } public DateTime CreatedAt { get; set; } }

public class PseudonymNames { public string Name { get; set; } public string Gender { get; set; } }

public class QuestionDraftImages
{
	public Guid ID { get; set; }
	public string Title { get; set; }
	public Guid? AvailableForOptionID { get; set; }
	public string AvailableForOptionText { get; set; }
	public string ImageURL { get; set; }
	public string ImageUrlInboxBreaking { get; set; }
	public string ImageUrlInboxHighlight { get; set; }
	public string ImageUrlInbox { get; set; }
}

// Request bodies, as the app's RestClasses send them.
public class RegisterNewUser { public string ComputedPassword { get; set; } }
public class QuestionAnswer { public Guid QuestionID { get; set; } public int Answer { get; set; } public string AnswerText { get; set; } public string AnswerMultiple { get; set; } public DateTime LastRetrieval { get; set; } public bool HasReadInfoText { get; set; } }
public class QuestionComment { public Guid? CommentID { get; set; } public Guid? QuestionID { get; set; } public Guid? ParentCommentID { get; set; } public string Comment { get; set; } public string TaggedUsersList { get; set; } }
public class ReportContent { public string ContentType { get; set; } public Guid ContentID { get; set; } public string Reason { get; set; } }
public class BlockUser { public Guid BlockedUser { get; set; } public bool SetBlock { get; set; } }
public class FollowUserClass { public Guid FollowUser { get; set; } public bool SetFollowing { get; set; } }
public class PushNotificationSetting { public Guid LanneViaDeviceID { get; set; } public bool PushQuestionInfo { get; set; } public bool PushDailySummary { get; set; } public bool PushRepliesFromFriends { get; set; } public bool PushRepliesFromAll { get; set; } public bool PushNewFollower { get; set; } }
public class UserOptionClass { public bool AddOption { get; set; } public bool RemoveOption { get; set; } public string OptionName { get; set; } public Guid OptionID { get; set; } }
public class UserPhotoClass { public byte[] NewPhoto { get; set; } public bool FromLibrary { get; set; } }
public class UserDetailsClass { public DateTime? BirthDay { get; set; } public string AboutMe { get; set; } public string BestMoment { get; set; } public string MyIdol { get; set; } public int? GeoDataID { get; set; } public string City { get; set; } }
public class UserDetailsSettingsClass { public bool ShowQuestions { get; set; } public bool ShowComments { get; set; } public bool ShowRank { get; set; } }
public class UserInterestsClass { public Guid InterestID { get; set; } public bool IsSelected { get; set; } }
public class AzurePushHandle { public string PushHandle { get; set; } }
public class Group { public Guid QuestionId { get; set; } public bool Subscribe { get; set; } }

/// <summary>A registered user with everything stored about them.</summary>
public class Account
{
	public Guid Id;
	public string Hash, ComputedPassword, DeviceID, Platform, LanneViaDeviceID, OsVersion, AppVersion, Model, PushHandle;
	public DateTime Created, LastLogin, FollowsChangedAt;
	public DateTime? NameChanged, BirthDay;
	public bool? PushEnabled;
	public string Name, Picture, Email, Verified, PendingEmail, PendingCode, AboutMe, BestMoment, MyIdol, Postcode, City, State;
	public bool Newsletter, IsLanneViaMember;
	public byte[] Photo;
	public int PhotoVersion;
	public bool ShowQuestions = true, ShowComments = true, ShowRank = true;
	public bool PushQuestionInfo = true, PushDailySummary = true, PushRepliesFromFriends = true, PushRepliesFromAll, PushNewFollower = true;
	public Dictionary<Guid, DateTime> Options = new();
	public HashSet<Guid> Interests = new(), Following = new(), Blocked = new(), Chats = new();
}

/// <summary>One user's answer to one question: Answer is the option id, 0 for no opinion or a quiz timeout, -1 for several (then Multi holds "4;7").</summary>
public class Vote
{
	public Guid User, Question;
	public int Answer;
	public string Multi, Text;
	public DateTime At;
	public bool HasReadInfoText;
	public IEnumerable<int> Chosen => Answer != -1 ? new[] { Answer }
		: (Multi ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries).Select(x => int.TryParse(x, out int n) ? n : int.MinValue);
}

public class Comment
{
	public Guid CommentID, QuestionID, UserID;
	public Guid? ParentCommentID;
	public string Text, EditedText;
	public DateTime CreationDate;
	public List<Guid> Tagged = new();
	public Dictionary<Guid, string> Reactions = new();
}
