// The stand-in for the LanneVia REST backend: the stored state (in memory, started from seed.json) and what
// each endpoint does with it. One lock guards everything; each call runs through Do().
using System.Globalization;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace LanneVia.Backend;

public class BackendStore
{
	static readonly string[] ReactionNames = { "Like", "Excited", "Dislike", "Laughing", "Angry", "Bored" };
	static readonly string[] ReportTypes = { "Comment", "User", "Question" };
	public static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web) { PropertyNamingPolicy = null };

	readonly Seed seed;
	readonly Dictionary<Guid, Account> accounts = new();
	readonly Dictionary<(Guid User, Guid Question), Vote> votes = new();
	readonly List<Comment> comments = new();
	readonly List<(Guid To, News Item)> news = new();
	readonly List<object> drafts = new(), reports = new(), crashReports = new(), errorReports = new();
	readonly Dictionary<string, (Guid User, string Code)> loginCodes = new();
	readonly Dictionary<string, string> outbox = new(StringComparer.OrdinalIgnoreCase);
	DateTime resultsChangedAt = DateTime.UtcNow;
	public int InFlight;

	public BackendStore(Seed seed)
	{
		this.seed = seed;
		foreach (var n in seed.News) news.Add((Guid.Empty, n));
	}

	public static BackendStore Load(string path) => new(JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), JsonOptions));

	/// <summary>The member flag is 0 for everyone; only a test's own call sets it.</summary>
	public void SetLanneViaMember(Guid userId, bool member) { lock (this) accounts[userId].IsLanneViaMember = member; }

	/// <summary>The last code "mailed" to this address (it is also printed on the console).</summary>
	public string LastMailCode(string email) { lock (this) return outbox.GetValueOrDefault(email); }

	/// <summary>An editor's change of a global config value; only a test's own call makes it.</summary>
	public void SetConfig(string key, string value) { lock (this) seed.ConfigValues.First(e => e.ConfigKey == key).ConfigValue = value; }

	/// <summary>What was posted to crashreports, or to errorreport (with sender and time), oldest first.</summary>
	public List<JsonElement> Reports(bool crashes) { lock (this) return (crashes ? crashReports : errorReports).Select(r => JsonSerializer.SerializeToElement(r, JsonOptions)).ToList(); }

	/// <summary>The question drafts posted (with sender and time), oldest first.</summary>
	public List<JsonElement> Drafts() { lock (this) return drafts.Select(d => JsonSerializer.SerializeToElement(d, JsonOptions)).ToList(); }

	static DateTime Now => DateTime.UtcNow;

	public IResult Do(HttpContext c, bool needsUser, Func<Account, IResult> f)
	{
		lock (this)
		{
			var me = Guid.TryParse(H(c, "CurrentUserGuid"), out var id) && accounts.TryGetValue(id, out var a) && a.Hash == H(c, "CurrentUserHash") ? a : null;
			return needsUser && me == null ? Fail(401, "Bitte melde dich erneut an.") : f(me);
		}
	}

	/// <summary>A header value; raw UTF-8 bytes (read as Latin-1 by Kestrel) are decoded as UTF-8 where they form valid UTF-8.</summary>
	public static string H(HttpContext c, string name)
	{
		string v = c.Request.Headers[name].ToString();
		if (v.Any(ch => ch > 127))
		{
			try { v = new UTF8Encoding(false, true).GetString(Encoding.Latin1.GetBytes(v)); }
			catch (ArgumentException) { }
		}
		return v;
	}

	static IResult Json(object o) => Results.Json(o);
	static IResult Fail(int status, string text) => Results.Json(text, statusCode: status);
	static IResult Ok() => Results.Ok();
	static string B(bool b) => b ? "1" : "0";
	static string NameOf(Account a) => string.IsNullOrWhiteSpace(a?.Name) ? "Fan" : a.Name;
	static bool IsChat(Questions q) => q?.QuestionType?.EndsWith("Chat") == true;
	static string NewCode() => RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
	static string ComputedPassword(string deviceId, string platform) => Convert.ToBase64String(Encoding.Unicode.GetBytes("vendor-salt.example" + deviceId + "LanneVia" + platform));

	Account Acc(Guid id) => accounts.GetValueOrDefault(id);
	QuestionDef Q(Guid? id) => seed.Questions.FirstOrDefault(q => q.ID == id && q.StartDate <= Now);
	OptionDef Opt(Guid id) => seed.UserOptions.FirstOrDefault(o => o.OptionID == id);
	Vote VoteOf(Guid user, Guid question) => votes.GetValueOrDefault((user, question));
	IEnumerable<Vote> VotesOn(Guid question) => votes.Values.Where(v => v.Question == question);
	IEnumerable<Comment> CommentsOn(Guid question) => comments.Where(k => k.QuestionID == question).OrderByDescending(k => k.CreationDate);

	void Mail(string email, string code)
	{
		outbox[email] = code;
		Console.WriteLine($"[mail] code for {email}: {code}");
	}

	void AddNews(Guid to, Account actor, string type, string text, Questions q = null, Comment k = null)
	{
		if (to == actor.Id || Acc(to) is not Account r || r.Blocked.Contains(actor.Id)) return;
		news.Add((to, new News { NewsType = type, Text = text, UserID = actor.Id, Username = NameOf(actor), UserImageFilename = actor.Picture,
			QuestionID = q?.ID, Question = q?.Question, CommentID = k?.CommentID, Comment = k?.Text, ActionDate = Now }));
	}

	#region Accounts
	public IResult Register(HttpContext c, RegisterNewUser b)
	{
		string device = H(c, "DeviceID"), platform = H(c, "Platform");
		if (string.IsNullOrEmpty(b?.ComputedPassword) || b.ComputedPassword != ComputedPassword(device, platform))
			return Fail(400, "Registrierung nicht möglich.");
		var a = new Account { Id = Guid.NewGuid(), Hash = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant(), ComputedPassword = b.ComputedPassword,
			DeviceID = device, Platform = platform, LanneViaDeviceID = H(c, "LanneViaDeviceID"), Created = Now };
		accounts[a.Id] = a;
		return Json($"{a.Id}#{a.Hash}");
	}

	/// <summary>With a UserID the pair CurrentUserGuid/CurrentUserHash must name that user; without one the device's computed password finds the user it registered last.</summary>
	public IResult Login(HttpContext c)
	{
		string uid = H(c, "UserID");
		Account a;
		if (!string.IsNullOrEmpty(uid))
			a = Guid.TryParse(uid, out var id) && Guid.TryParse(H(c, "CurrentUserGuid"), out var cg) && cg == id && Acc(id) is Account x && x.Hash == H(c, "CurrentUserHash") ? x : null;
		else
		{
			string pw = ComputedPassword(H(c, "DeviceID"), H(c, "Platform"));
			a = accounts.Values.Where(x => x.ComputedPassword == pw).OrderByDescending(x => x.Created).FirstOrDefault();
		}
		if (a == null) return Json(new Dictionary<string, string> { ["ErrorCode"] = "1" });
		a.LastLogin = Now;
		a.DeviceID = H(c, "DeviceID");
		a.Platform = H(c, "Platform");
		a.LanneViaDeviceID = H(c, "LanneViaDeviceID");
		a.OsVersion = H(c, "Version");
		a.AppVersion = H(c, "AppVersion");
		a.Model = H(c, "Model");
		a.PushEnabled = bool.TryParse(H(c, "PushEnabled"), out bool p) ? p : null;
		return Json(new Dictionary<string, string> { ["UserID"] = a.Id.ToString(), ["CurrentUserHash"] = a.Hash, ["ErrorCode"] = "0" });
	}

	Account VerifiedOwner(string email) => accounts.Values.FirstOrDefault(x => x.Verified != null && string.Equals(x.Email, email, StringComparison.OrdinalIgnoreCase));

	public IResult RegisterEmail(Account me, Dictionary<string, string> b)
	{
		string email = b.GetValueOrDefault("Email")?.Trim();
		if (string.IsNullOrEmpty(email) || !MailAddress.TryCreate(email, out var m) || !m.Host.Contains('.'))
			return Fail(400, "Bitte gib eine gültige E-Mail-Adresse ein.");
		if (VerifiedOwner(email) is Account o && o != me) return Fail(400, "Diese E-Mail-Adresse ist bereits registriert.");
		me.PendingEmail = email;
		me.PendingCode = NewCode();
		me.Newsletter = b.GetValueOrDefault("SubscribeNewsletter") == "True";
		Mail(email, me.PendingCode);
		return Ok();
	}

	public IResult ConfirmEmail(Account me, Dictionary<string, string> b)
	{
		if (me.PendingCode == null) return Fail(400, "Bitte fordere zuerst einen Code an.");
		if (b.GetValueOrDefault("Code")?.Trim() != me.PendingCode) return Fail(400, "Der Code ist leider falsch.");
		if (VerifiedOwner(me.PendingEmail) is Account o && o != me) return Fail(400, "Diese E-Mail-Adresse ist bereits registriert.");
		me.Email = me.PendingEmail;
		me.Verified = "verifiziert";
		me.PendingEmail = me.PendingCode = null;
		return Ok();
	}

	static string DeviceKey(HttpContext c) => H(c, "DeviceID") + "|" + H(c, "LanneViaDeviceID");

	public IResult EmailLogin(HttpContext c, Dictionary<string, string> b)
	{
		string email = b.GetValueOrDefault("Email")?.Trim();
		if (string.IsNullOrEmpty(email) || VerifiedOwner(email) is not Account a) return Fail(404, "Zu dieser E-Mail-Adresse gibt es kein Profil.");
		string code = NewCode();
		loginCodes[DeviceKey(c)] = (a.Id, code);
		Mail(a.Email, code);
		return Ok();
	}

	public IResult EmailLoginConfirm(HttpContext c, Dictionary<string, string> b)
	{
		if (!loginCodes.TryGetValue(DeviceKey(c), out var p)) return Fail(400, "Bitte fordere zuerst einen Code an.");
		if (b.GetValueOrDefault("Code")?.Trim() != p.Code) return Fail(400, "Der Code ist leider falsch.");
		loginCodes.Remove(DeviceKey(c));
		var a = Acc(p.User);
		return Json($"{a.Id}#{a.Hash}");
	}
	#endregion

	#region Users
	OptionDef Team(Account a) => a == null ? null : seed.UserOptions.FirstOrDefault(o => o.OptionType == "Lieblingsteam" && a.Options.ContainsKey(o.OptionID));

	/// <summary>Ranking points: 10 per answered question, 5 per comment; competition ranks.</summary>
	List<(Account A, int Score, int Rank)> Ranking()
	{
		var s = accounts.Values.Select(a => (A: a, Score: 10 * votes.Values.Count(v => v.User == a.Id) + 5 * comments.Count(k => k.UserID == a.Id))).ToList();
		return s.Select(x => (x.A, x.Score, 1 + s.Count(y => y.Score > x.Score))).ToList();
	}

	int? QuizLastRank(Account a)
	{
		var r = seed.QuizRounds.Where(x => Participating(a, x.QuizRoundID)).OrderByDescending(x => x.EndDate).FirstOrDefault();
		return r == null ? null : QuizRankingRows(r, a).First(x => x.UserID == a.Id).Rank;
	}

	object UserRow(Account a, Account me, string reason = null)
	{
		bool self = a == me;
		var team = Team(a);
		var rank = Ranking().First(x => x.A == a);
		bool showRank = self || a.ShowRank;
		return new
		{
			UserID = a.Id, Email = self ? a.Email : null, a.Name, a.Picture, CreationDate = (DateTime?)a.Created, PushEnabled = self ? a.PushEnabled : null,
			Friends = a.Following.Count(f => Acc(f)?.Following.Contains(a.Id) == true),
			isFriend = !self && me.Following.Contains(a.Id) && a.Following.Contains(me.Id),
			isBlocked = me.Blocked.Contains(a.Id), isFollowed = me.Following.Contains(a.Id), FollowingMe = a.Following.Contains(me.Id),
			MyTeam = team?.OptionName, MyTeamImageURL = team?.ImageURL,
			MyInterests = string.Join(";", seed.Interests.Where(i => a.Interests.Contains(i.InterestID)).Select(i => i.Interest)),
			FollowerProposalReason = reason, LocationDisplay = string.IsNullOrEmpty(a.City) ? null : (a.Postcode + " " + a.City).Trim(),
			BirthDay = self ? a.BirthDay : null, Age = Age(a.BirthDay), PictureOriginal = a.Picture,
			RankingRank = showRank ? rank.Rank : (int?)null, RankingScore = showRank ? rank.Score : (int?)null,
			Followers = (int?)accounts.Values.Count(x => x.Following.Contains(a.Id)), Following = (int?)a.Following.Count,
			QuizLastRank = QuizLastRank(a), a.AboutMe, a.BestMoment, a.MyIdol,
			QuestionsCreated = self || a.ShowQuestions ? seed.Questions.Count(q => q.DraftCreatedBy == a.Id && q.StartDate <= Now) : 0,
			CommentsPosted = self || a.ShowComments ? comments.Count(k => k.UserID == a.Id) : 0, a.Postcode, a.City, a.State, a.Verified,
		};
	}

	static int? Age(DateTime? birthDay)
	{
		if (birthDay == null) return null;
		var d = birthDay.Value.Date;
		int age = Now.Year - d.Year;
		return Now.Date < d.AddYears(age) ? age - 1 : age;
	}

	/// <summary>The caller's own row and everyone the caller follows, is followed by or blocked.</summary>
	public IResult Friends(Account me) => Json(accounts.Values
		.Where(a => a == me || me.Following.Contains(a.Id) || a.Following.Contains(me.Id) || me.Blocked.Contains(a.Id))
		.Select(a => UserRow(a, me)).ToList());

	public IResult User(Account me, Guid target) => Json(Acc(target) is Account a ? new[] { UserRow(a, me) } : Array.Empty<object>());

	public IResult Follow(Account me, List<FollowUserClass> list)
	{
		foreach (var f in list ?? new())
		{
			if (Acc(f.FollowUser) is not Account t || t == me) continue;
			if (!f.SetFollowing) me.Following.Remove(t.Id);
			else if (me.Following.Add(t.Id)) AddNews(t.Id, me, "NewFollower", $"{NameOf(me)} folgt dir jetzt.");
		}
		me.FollowsChangedAt = Now;
		return Friends(me);
	}

	public IResult FollowerProposals(Account me)
	{
		var mine = Team(me);
		return Json(accounts.Values.Where(a => a != me && !me.Following.Contains(a.Id) && !me.Blocked.Contains(a.Id) && !a.Blocked.Contains(me.Id))
			.Select(a => (A: a, Same: mine != null && Team(a) == mine, Activity: votes.Values.Count(v => v.User == a.Id) + comments.Count(k => k.UserID == a.Id)))
			.OrderByDescending(x => x.Same).ThenByDescending(x => x.Activity).Take(20)
			.Select(x => UserRow(x.A, me, x.Same ? $"Auch Fan von {mine.OptionName}" : x.Activity > 0 ? "Aktiver Fan" : "Neu bei LanneVia")).ToList());
	}

	public IResult FollowersOf(Account me, Guid target)
	{
		if (Acc(target) is not Account t) return Json(Array.Empty<object>());
		return Json(accounts.Values.Where(a => a.Following.Contains(t.Id) || t.Following.Contains(a.Id)).Select(a => new
		{
			UserID = a.Id, DisplayName = NameOf(a), ImageURL = a.Picture ?? "usericon.png", isFollowed = me.Following.Contains(a.Id),
			FollowingMe = a.Following.Contains(me.Id), IsFollowedByTargetUser = t.Following.Contains(a.Id), FollowingTargetUser = a.Following.Contains(t.Id),
		}).ToList());
	}

	public IResult Block(Account me, BlockUser b)
	{
		if (Acc(b.BlockedUser) is not Account t || t == me) return Fail(404, "Diesen Fan gibt es nicht.");
		if (b.SetBlock) me.Blocked.Add(t.Id); else me.Blocked.Remove(t.Id);
		return Friends(me);
	}

	public IResult SearchUsers(Account me, string text)
	{
		if (string.IsNullOrWhiteSpace(text)) return Json(Array.Empty<object>());
		return Json(accounts.Values.Where(a => a != me && a.Name != null && a.Name.Contains(text.Trim(), StringComparison.OrdinalIgnoreCase))
			.OrderBy(a => a.Name).Take(50).Select(a => UserRow(a, me)).ToList());
	}

	string NameError(Account me, string name)
	{
		name = name?.Trim() ?? "";
		if (name.Length < 5) return "Dein Benutzername muss mindestens 5 Zeichen lang sein.";
		if (name.Length > 20) return "Dein Name darf höchstens 20 Zeichen lang sein.";
		if (accounts.Values.Any(a => a != me && string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase))) return "Dieser Name ist leider schon vergeben.";
		return null;
	}

	public IResult PseudonymNames() => Json(seed.PseudonymNames
		.Where(p => !accounts.Values.Any(a => string.Equals(a.Name, p.Name, StringComparison.OrdinalIgnoreCase))).ToList());

	public IResult SavePseudonym(Account me, Dictionary<string, string> b)
	{
		string name = b.GetValueOrDefault("Pseudonym");
		if (NameError(me, name) is string error) return Fail(400, error);
		me.Name = name.Trim();
		me.NameChanged = Now;
		return Ok();
	}

	public IResult CheckPseudonym(Account me, string name) => Json(NameError(me, name) ?? "");

	public IResult UserDetails(Account me, UserDetailsClass b)
	{
		GeoEntry g = null;
		if (b.GeoDataID != null && (g = seed.GeoData.FirstOrDefault(x => x.id == b.GeoDataID)) == null) return Fail(400, "Unbekannter Ort.");
		me.BirthDay = b.BirthDay == null ? null : DateTime.SpecifyKind(b.BirthDay.Value.Date, DateTimeKind.Utc);
		me.AboutMe = b.AboutMe;
		me.BestMoment = b.BestMoment;
		me.MyIdol = b.MyIdol;
		me.Postcode = g?.Postcode;
		me.City = g?.City ?? (string.IsNullOrWhiteSpace(b.City) ? null : b.City);
		me.State = g?.State;
		return Friends(me);
	}

	public IResult UserDetailsSettings(Account me, UserDetailsSettingsClass b)
	{
		me.ShowQuestions = b.ShowQuestions;
		me.ShowComments = b.ShowComments;
		me.ShowRank = b.ShowRank;
		return Ok();
	}

	public IResult UserPhoto(HttpContext c, Account me, UserPhotoClass b)
	{
		me.Photo = b.NewPhoto;
		me.Picture = b.NewPhoto == null ? null : $"{c.Request.Scheme}://{c.Request.Host}/images/users/{me.Id}.jpg?v={++me.PhotoVersion}";
		return Ok();
	}

	public IResult Photo(Guid id) { lock (this) return Acc(id)?.Photo is byte[] p ? Results.File(p, "image/jpeg") : Results.NotFound(); }

	public IResult GeoData(string postcode) => Json(seed.GeoData.Where(g => g.Postcode == postcode?.Trim()).Select(g => new { g.id, g.City }).ToList());
	#endregion

	#region Questions and answers
	bool QuizBlocked(Account me) => ActiveBlock(me) != null;

	OptionDef ActiveBlock(Account me) => seed.UserOptions.FirstOrDefault(o => o.OptionCategory == "BlockQuiz" && Member(me, o));

	/// <summary>Membership of an option; the quiz blocks for a month or for the season run out.</summary>
	bool Member(Account me, OptionDef o)
	{
		if (me == null || !me.Options.TryGetValue(o.OptionID, out var since)) return false;
		var seasonEnd = new DateTime(since.Month < 7 ? since.Year : since.Year + 1, 7, 1, 0, 0, 0, DateTimeKind.Utc);
		return o.OptionName switch { "BlockQuizFor1Month" => Now < since.AddDays(30), "BlockQuizForThisSeason" => Now < seasonEnd, _ => true };
	}

	/// <summary>The published questions: started, and no quiz questions for a caller who blocked quizzes.</summary>
	IEnumerable<QuestionDef> Visible(Account me) => seed.Questions.Where(q => q.StartDate <= Now && (q.QuizRoundID == null || !QuizBlocked(me)));

	Questions QuestionRow(QuestionDef q, Account me)
	{
		var r = q.Copy();
		var v = VoteOf(me.Id, q.ID);
		var qv = VotesOn(q.ID).ToList();
		var qc = CommentsOn(q.ID).ToList();
		r.AnsweredByCurrentUser = v?.Answer;
		r.AnsweredByCurrentUserMulti = v?.Answer == -1 ? v.Multi : null;
		r.TotalAnswers = qv.Count;
		r.FriendsAnswers = qv.Count(x => me.Following.Contains(x.User));
		r.Popularity = qv.Count(x => x.At > Now.AddDays(-1));
		r.TotalComments = qc.Count;
		r.LastComment = qc.FirstOrDefault()?.Text;
		r.LastCommentBy = qc.Count == 0 ? null : NameOf(Acc(qc[0].UserID));
		r.LastCommentAt = qc.FirstOrDefault()?.CreationDate;
		r.Reactions = qc.Sum(k => k.Reactions.Count);
		r.FromMyTeam = q.TeamOptionID != null && Team(me)?.OptionID == q.TeamOptionID;
		// The inbox is sorted by the caller's interests: a question in the category of a chosen interest ranks ahead of those of equal priority.
		if (seed.Interests.Any(i => i.Interest == q.Category && me.Interests.Contains(i.InterestID))) r.Priority++;
		if (IsChat(q)) r.SortResultsByVotes = me.Chats.Contains(q.ID);
		if (q.DraftCreatedBy is Guid g && Acc(g) is Account creator) { r.DraftCreatedByName = NameOf(creator); r.DraftCreatedByImage = creator.Picture; }
		return r;
	}

	/// <summary>The complete visible set (the app replaces its table with it); LastRetrieval and AddRetrievalDays do not narrow it.</summary>
	public IResult AllQuestions(Account me) => Json(Visible(me).Select(q => QuestionRow(q, me)).ToList());

	public IResult QuestionsOf(Account me, Guid? target, Guid? round)
	{
		if (target is Guid t && Acc(t) is Account ta && ta != me && !ta.ShowQuestions) return Json(Array.Empty<object>());
		return Json(Visible(me).Where(q => (target == null || q.DraftCreatedBy == target) && (round == null || q.QuizRoundID == round)).Select(q => QuestionRow(q, me)).ToList());
	}

	public IResult Question(Account me, Guid id) => Json(Visible(me).Where(q => q.ID == id).Select(q => QuestionRow(q, me)).ToList());

	public IResult Options(Account me, Guid? question) => Json(Visible(me).Where(q => question == null || q.ID == question)
		.SelectMany(q => q.Options.Select(o => new { QuestionID = q.ID, o.OptionID, o.OptionText })).ToList());

	List<object> AnswerRows(QuestionDef q, Account me)
	{
		var qv = VotesOn(q.ID).ToList();
		return q.Options.Select(o =>
		{
			var chose = qv.Where(v => v.Chosen.Contains(o.OptionID)).ToList();
			var buddies = chose.Where(v => me.Following.Contains(v.User)).Select(v => v.User.ToString()).ToList();
			return (object)new { QuestionID = q.ID, o.OptionID, VotesPercent = qv.Count == 0 ? 0m : Math.Round(100m * chose.Count / qv.Count, 1),
				Buddies = buddies.Count == 0 ? null : string.Join(",", buddies) };
		}).ToList();
	}

	/// <summary>All results when anything changed since LastRetrieval (a vote, a started question, the caller's follows), else [].</summary>
	public IResult AllAnswers(Account me, string lastRetrieval)
	{
		bool changed = !DateTime.TryParse(lastRetrieval, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var since)
			|| resultsChangedAt >= since || me.FollowsChangedAt >= since || seed.Questions.Any(q => q.StartDate >= since && q.StartDate <= Now);
		return Json(changed ? Visible(me).SelectMany(q => AnswerRows(q, me)).ToList() : new List<object>());
	}

	public IResult Answers(Account me, Guid question) => Json(Q(question) is QuestionDef q ? AnswerRows(q, me) : new List<object>());

	public IResult PostAnswer(Account me, QuestionAnswer b)
	{
		if (Visible(me).FirstOrDefault(x => x.ID == b.QuestionID) is not QuestionDef q) return Fail(404, "Diese Frage gibt es nicht.");
		if (Now > q.EndDate) return Fail(400, "Diese Frage ist bereits beendet.");
		var v = new Vote { User = me.Id, Question = q.ID, Answer = b.Answer, Multi = b.Answer == -1 ? b.AnswerMultiple : null, Text = b.AnswerText, At = Now, HasReadInfoText = b.HasReadInfoText };
		var chosen = v.Chosen.ToList();
		if (chosen.Count == 0 || chosen.Any(x => x != 0 && !q.Options.Any(o => o.OptionID == x)) || (chosen.Count > 1 && (chosen.Contains(0) || chosen.Count > q.MaxAllowedAnswers)))
			return Fail(400, "Diese Antwort ist nicht möglich.");
		var old = VoteOf(me.Id, q.ID);
		if (q.QuizRoundID is Guid rid)
		{
			var round = seed.QuizRounds.FirstOrDefault(r => r.QuizRoundID == rid);
			if (round != null && round.NeedPromoCode && !HasCode(me, rid)) return Fail(400, "Für dieses Quiz brauchst du einen Spieltags-Code.");
			if (old != null) return Json(AnswerRows(q, me)); // the first quiz answer stands
		}
		votes[(me.Id, q.ID)] = v;
		resultsChangedAt = Now;
		if (old == null && q.DraftCreatedBy is Guid creator) AddNews(creator, me, "QuestionAnswered", $"{NameOf(me)} hat deine Frage beantwortet.", q);
		return Json(AnswerRows(q, me));
	}

	/// <summary>The conditions not yet met by the caller's answers; one met condition frees its question.</summary>
	public IResult Conditions(Account me)
	{
		var met = seed.QuestionConditions.Where(k => VoteOf(me.Id, k.QuestionConditionID) is Vote v && (k.QuestionConditionAnswer == -1 || v.Chosen.Contains(k.QuestionConditionAnswer)))
			.Select(k => k.QuestionID).ToHashSet();
		return Json(seed.QuestionConditions.Where(k => !met.Contains(k.QuestionID)).ToList());
	}

	public IResult SearchQuestions(Account me, string encoded)
	{
		string text = WebUtility.UrlDecode(encoded ?? "").Trim();
		if (text.Length == 0) return Json(Array.Empty<object>());
		bool Has(string s) => s != null && s.Contains(text, StringComparison.OrdinalIgnoreCase);
		return Json(Visible(me).Where(q => Has(q.Question) || Has(q.QuestionInbox) || Has(q.LabelText) || Has(q.Category) || (q.TeamOptionID is Guid t && Has(Opt(t)?.OptionName)))
			.Select(q => QuestionRow(q, me)).ToList());
	}

	public IResult Draft(Account me, JsonElement b)
	{
		string S(string name) => b.TryGetProperty(name, out var p) && p.ValueKind == JsonValueKind.String ? p.GetString() : null;
		if (string.IsNullOrWhiteSpace(S("Question"))) return Fail(400, "Bitte gib eine Frage ein.");
		if (S("QuestionType") is not ("Options" or "Rating5")) return Fail(400, "Unbekannter Fragetyp.");
		if (S("QuestionType") == "Options" && Enumerable.Range(1, 10).Count(i => !string.IsNullOrWhiteSpace(S("Option" + i))) < 2) return Fail(400, "Bitte gib mindestens zwei Antworten ein.");
		drafts.Add(new { By = me.Id, At = Now, Draft = b.Clone() });
		return Ok();
	}

	public IResult DraftImages() => Json(seed.QuestionDraftImages);
	#endregion

	#region Comments
	object CommentRow(Comment k, Account me)
	{
		var a = Acc(k.UserID);
		int N(string r) => k.Reactions.Values.Count(x => x == r);
		return new
		{
			k.QuestionID, k.UserID, UserImageUrl = a?.Picture, UserName = a == null ? null : NameOf(a), k.CommentID, k.ParentCommentID, Comment = k.Text,
			Likes = N("Like"), Excited = N("Excited"), Dislikes = N("Dislike"), Laughing = N("Laughing"), Angry = N("Angry"), Bored = N("Bored"),
			MyReaction = k.Reactions.GetValueOrDefault(me.Id), k.CreationDate, CommentHTML = (string)null, k.EditedText, Verified = a?.Verified,
		};
	}

	IResult CommentList(Guid question, Account me) => Json(CommentsOn(question).Where(k => !me.Blocked.Contains(k.UserID)).Select(k => CommentRow(k, me)).ToList());

	public IResult AllComments(Account me)
	{
		var visible = Visible(me).Select(q => q.ID).ToHashSet();
		return Json(comments.Where(k => visible.Contains(k.QuestionID) && !me.Blocked.Contains(k.UserID) && k.CreationDate > Now.AddDays(-30))
			.OrderByDescending(k => k.CreationDate).Take(300).Select(k => CommentRow(k, me)).ToList());
	}

	public IResult Comments(Account me, Guid question) => CommentList(question, me);

	public IResult CommentsAround(Account me, Guid comment) => comments.FirstOrDefault(k => k.CommentID == comment) is Comment k ? CommentList(k.QuestionID, me) : Json(Array.Empty<object>());

	public IResult CommentsFrom(Account me, Guid target)
	{
		if (Acc(target) is not Account t || (t != me && !t.ShowComments)) return Json(Array.Empty<object>());
		return Json(comments.Where(k => k.UserID == t.Id).OrderByDescending(k => k.CreationDate).Select(k => new
		{
			k.QuestionID, Question = Q(k.QuestionID)?.Question, CommentType = k.ParentCommentID == null ? "Comment" : "Answer", k.CommentID, k.ParentCommentID,
			Comment = k.Text, k.CreationDate, ImageURL = t.Picture, Name = NameOf(t),
		}).ToList());
	}

	/// <summary>New comment, reply, edit or reaction (told apart by which ids are set); answers the question's comments, newest first.</summary>
	public IResult PostComment(Account me, QuestionComment b)
	{
		if (b.CommentID == null && b.QuestionID == null && b.ParentCommentID != null && ReactionNames.Contains(b.Comment) && string.IsNullOrEmpty(b.TaggedUsersList))
		{
			if (comments.FirstOrDefault(x => x.CommentID == b.ParentCommentID) is not Comment t) return Fail(404, "Diesen Kommentar gibt es nicht.");
			if (t.Reactions.GetValueOrDefault(me.Id) == b.Comment) t.Reactions.Remove(me.Id);
			else
			{
				t.Reactions[me.Id] = b.Comment;
				AddNews(t.UserID, me, "Reactions", $"{NameOf(me)} hat mit {b.Comment} reagiert", Q(t.QuestionID), t);
			}
			return CommentList(t.QuestionID, me);
		}
		if (string.IsNullOrWhiteSpace(b.Comment)) return Fail(400, "Bitte schreibe einen Kommentar.");
		var tagged = (b.TaggedUsersList ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries)
			.Select(x => Guid.TryParse(x, out var g) ? g : Guid.Empty).Where(g => Acc(g) != null).Distinct().ToList();
		Comment k, parent = null;
		if (b.CommentID != null)
		{
			if ((k = comments.FirstOrDefault(x => x.CommentID == b.CommentID)) == null) return Fail(404, "Diesen Kommentar gibt es nicht.");
			if (k.UserID != me.Id) return Fail(403, "Du kannst nur deine eigenen Kommentare bearbeiten.");
			k.Text = b.Comment;
			k.EditedText = "(bearbeitet)";
			var newTags = tagged.Except(k.Tagged).ToList();
			k.Tagged = tagged;
			tagged = newTags;
		}
		else
		{
			Guid question;
			if (b.ParentCommentID != null)
			{
				if ((parent = comments.FirstOrDefault(x => x.CommentID == b.ParentCommentID)) == null) return Fail(404, "Diesen Kommentar gibt es nicht.");
				question = parent.QuestionID;
			}
			else if (Q(b.QuestionID) is QuestionDef qd) question = qd.ID;
			else return Fail(404, "Diese Frage gibt es nicht.");
			// The app shows one reply level: a reply to a reply hangs on the root comment.
			k = new Comment { CommentID = Guid.NewGuid(), QuestionID = question, UserID = me.Id, ParentCommentID = parent == null ? null : parent.ParentCommentID ?? parent.CommentID,
				Text = b.Comment, CreationDate = Now, Tagged = tagged };
			comments.Add(k);
		}
		var q = Q(k.QuestionID);
		bool chat = IsChat(q);
		var told = new HashSet<Guid> { me.Id };
		if (parent != null && told.Add(parent.UserID))
			AddNews(parent.UserID, me, chat ? "ReplyToMyChatComment" : "ReplyToMyComment", $"{NameOf(me)} hat auf deinen Kommentar geantwortet.", q, k);
		foreach (var t in tagged.Where(told.Add))
			AddNews(t, me, chat ? "TaggedInChatComment" : "TaggedInComment", $"{NameOf(me)} hat dich in einem Kommentar erwähnt.", q, k);
		if (b.CommentID == null)
		{
			var concerned = chat ? accounts.Values.Where(a => a.Chats.Contains(k.QuestionID)).Select(a => a.Id) : q?.DraftCreatedBy is Guid c ? new[] { c } : Array.Empty<Guid>();
			foreach (var t in concerned.Where(told.Add))
				AddNews(t, me, "NewComment", $"{NameOf(me)} hat kommentiert.", q, k);
		}
		return CommentList(k.QuestionID, me);
	}

	public IResult Report(Account me, ReportContent b)
	{
		if (!ReportTypes.Contains(b.ContentType)) return Fail(400, "Unbekannter Inhalt.");
		bool exists = b.ContentType switch { "Comment" => comments.Any(k => k.CommentID == b.ContentID), "User" => Acc(b.ContentID) != null, _ => Q(b.ContentID) != null };
		if (!exists) return Fail(404, "Diesen Inhalt gibt es nicht.");
		var id = Guid.NewGuid();
		reports.Add(new { ReportID = id, By = me.Id, b.ContentType, b.ContentID, b.Reason, At = Now });
		news.Add((me.Id, new News { NewsType = "ThanksForReporting", Text = "Danke für deine Meldung. Wir sehen sie uns an.", UserID = me.Id, Username = NameOf(me), ActionDate = Now }));
		return Json(id.ToString());
	}

	public IResult Chat(Account me, Group b)
	{
		if (Q(b.QuestionId) is not QuestionDef q || !IsChat(q)) return Fail(404, "Diesen Chat gibt es nicht.");
		if (b.Subscribe) me.Chats.Add(q.ID); else me.Chats.Remove(q.ID);
		return Ok();
	}
	#endregion

	#region Quiz
	IEnumerable<QuestionDef> RoundQuestions(Guid round) => seed.Questions.Where(q => q.QuizRoundID == round);
	bool HasCode(Account a, Guid round) => seed.UserOptions.Any(o => o.QuizRoundID == round && Member(a, o));
	bool Participating(Account a, Guid round) => HasCode(a, round) || RoundQuestions(round).Any(q => votes.ContainsKey((a.Id, q.ID)));

	/// <summary>Scored against the correct option ids the editor entered: one of them for a single answer, exactly them for several.</summary>
	static bool Correct(QuestionDef q, Vote v) => v != null && q.CorrectAnswers.Count > 0
		&& (v.Answer == -1 ? v.Chosen.OrderBy(x => x).SequenceEqual(q.CorrectAnswers.OrderBy(x => x)) : q.CorrectAnswers.Contains(v.Answer));

	int Score(Guid user, Guid round) => RoundQuestions(round).Where(q => Correct(q, VoteOf(user, q.ID))).Sum(q => q.Points);

	IEnumerable<QuizRounds> VisibleRounds(Account me) => QuizBlocked(me) ? Enumerable.Empty<QuizRounds>() : seed.QuizRounds;

	QuizRounds RoundRow(QuizRounds r, Account me)
	{
		var x = r.Copy();
		var qs = RoundQuestions(r.QuizRoundID).ToList();
		var open = qs.Where(q => q.EndDate > Now).ToList();
		x.IsParticipating = Participating(me, r.QuizRoundID);
		x.Participants = accounts.Values.Count(a => Participating(a, r.QuizRoundID));
		x.Comments = comments.Count(k => qs.Any(q => q.ID == k.QuestionID));
		x.MyScore = Score(me.Id, r.QuizRoundID);
		x.MyPossibleScore = open.Where(q => VoteOf(me.Id, q.ID) == null).Sum(q => q.Points);
		x.EarliestQuestionEnd = open.Count > 0 ? open.Min(q => q.EndDate) : r.EndDate;
		x.AllQuestionsAnsweredByCurrentUser = qs.Count > 0 && qs.All(q => VoteOf(me.Id, q.ID) != null);
		x.ScoreEvaluation = Now < r.StartDate ? "Not started" : Now <= r.EndDate ? "Ongoing" : Now <= r.EndDate.AddDays(30) ? "Finished" : "Archived";
		return x;
	}

	public IResult Rounds(Account me, Guid? round) => Json(VisibleRounds(me).Where(r => round == null || r.QuizRoundID == round).Select(r => RoundRow(r, me)).ToList());

	/// <summary>The correct answer is shown once the caller answered or the question ended.</summary>
	public IResult QuizQuestions(Account me, Guid? round) => Json(VisibleRounds(me).Where(r => round == null || r.QuizRoundID == round)
		.SelectMany(r => RoundQuestions(r.QuizRoundID)).Where(q => q.StartDate <= Now).Select(q =>
		{
			var v = VoteOf(me.Id, q.ID);
			bool shown = (v != null || Now > q.EndDate) && q.CorrectAnswers.Count > 0;
			return new
			{
				QuestionID = q.ID, QuizRoundID = q.QuizRoundID.Value, q.Question, q.Priority, q.EndDate, q.Points,
				MyAnswerText = v == null ? null : string.Join(", ", q.Options.Where(o => v.Chosen.Contains(o.OptionID)).Select(o => o.OptionText)),
				IsMyAnswerCorrect = Correct(q, v), CorrectAnswer = shown ? q.CorrectAnswers[0] : (int?)null,
				CorrectAnswers = shown ? "#" + string.Join("#", q.CorrectAnswers) + "#" : null,
				CorrectAnswerText = shown ? string.Join(", ", q.Options.Where(o => q.CorrectAnswers.Contains(o.OptionID)).Select(o => o.OptionText)) : null,
				IsFinalAnswer = shown, LastModifiedAt = v != null && v.At < q.EndDate ? v.At : q.EndDate,
			};
		}).ToList());

	/// <summary>Every participant with score and competition rank; the category columns add up all rounds of the round's category. Rank 0 hides users who hide their rank.</summary>
	List<(Guid UserID, int Rank, object Row)> QuizRankingRows(QuizRounds r, Account me)
	{
		var cat = seed.QuizRounds.Where(x => x.QuizCategoryID == r.QuizCategoryID).Select(x => x.QuizRoundID).ToList();
		var ps = accounts.Values.Where(a => Participating(a, r.QuizRoundID))
			.Select(a => (A: a, S: Score(a.Id, r.QuizRoundID), C: cat.Sum(id => Score(a.Id, id)))).ToList();
		return ps.Select(p =>
		{
			int rank = p.A == me || p.A.ShowRank ? 1 + ps.Count(o => o.S > p.S) : 0;
			return (p.A.Id, rank, (object)new
			{
				r.QuizRoundID, UserID = p.A.Id, DisplayName = NameOf(p.A), Score = p.S, UserImageURL = p.A.Picture, Rank = rank,
				CategoryScore = p.C, CategoryRank = rank == 0 ? 0 : 1 + ps.Count(o => o.C > p.C), ShowAlways = p.A == me || me.Following.Contains(p.A.Id),
			});
		}).ToList();
	}

	public IResult QuizRanking(Account me, Guid? round) => Json(VisibleRounds(me).Where(r => round == null || r.QuizRoundID == round)
		.SelectMany(r => QuizRankingRows(r, me)).Select(x => x.Row).ToList());

	public IResult Sponsors(Guid? round) => Json(seed.QuizRoundSponsors.Where(s => round == null || s.QuizRoundID == round).ToList());

	public IResult Pubs() => Json(seed.QuizPubs);
	#endregion

	#region Options, interests, push, config
	public IResult UserOptionList(Account me) => Json(seed.UserOptions.Where(o => !o.Hidden || Member(me, o)).Select(o =>
	{
		var x = o.Copy();
		x.IsMember = Member(me, o);
		return x;
	}).ToList());

	/// <summary>By id (AddOption/RemoveOption) or, with both flags false, joins by name: ClearFavoriteTeam, the quiz blocks, a promo code or group.</summary>
	public IResult PostUserOption(Account me, UserOptionClass b)
	{
		OptionDef o;
		if (b.AddOption || b.RemoveOption)
		{
			if ((o = Opt(b.OptionID)) == null) return Fail(404, "Diese Auswahl gibt es nicht.");
			if (b.RemoveOption) { me.Options.Remove(o.OptionID); return Ok(); }
			if (o.Hidden && !Member(me, o)) return Fail(400, "Dafür brauchst du einen Code.");
		}
		else if (string.Equals(b.OptionName, "ClearFavoriteTeam", StringComparison.OrdinalIgnoreCase))
		{
			foreach (var t in seed.UserOptions.Where(x => x.OptionType == "Lieblingsteam")) me.Options.Remove(t.OptionID);
			return Ok();
		}
		else if ((o = seed.UserOptions.FirstOrDefault(x => string.Equals(x.OptionName, b.OptionName?.Trim(), StringComparison.OrdinalIgnoreCase))) == null)
			return Fail(404, "Dieser Code ist leider ungültig.");
		// One favourite team and one quiz block at a time.
		foreach (var other in seed.UserOptions.Where(x => x != o && ((o.OptionType == "Lieblingsteam" && x.OptionType == "Lieblingsteam") || (o.OptionCategory == "BlockQuiz" && x.OptionCategory == "BlockQuiz"))))
			me.Options.Remove(other.OptionID);
		me.Options[o.OptionID] = Now;
		return Ok();
	}

	public IResult InterestList(Account me) => Json(seed.Interests.Select(i => new Interests { InterestID = i.InterestID, Interest = i.Interest, Selected = me.Interests.Contains(i.InterestID) }).ToList());

	/// <summary>Takes one selection or an array of them.</summary>
	public IResult PostInterests(Account me, JsonElement b)
	{
		var list = b.ValueKind == JsonValueKind.Array ? b.Deserialize<List<UserInterestsClass>>(JsonOptions) : new() { b.Deserialize<UserInterestsClass>(JsonOptions) };
		if (list.Any(i => !seed.Interests.Any(x => x.InterestID == i.InterestID))) return Fail(404, "Dieses Interesse gibt es nicht.");
		foreach (var i in list)
			if (i.IsSelected) me.Interests.Add(i.InterestID); else me.Interests.Remove(i.InterestID);
		return Ok();
	}

	public IResult PushConfig(Account me, PushNotificationSetting b)
	{
		me.PushQuestionInfo = b.PushQuestionInfo;
		me.PushDailySummary = b.PushDailySummary;
		me.PushRepliesFromFriends = b.PushRepliesFromFriends;
		me.PushRepliesFromAll = b.PushRepliesFromAll;
		me.PushNewFollower = b.PushNewFollower;
		return Ok();
	}

	public IResult PushHandle(Account me, AzurePushHandle b)
	{
		if (string.IsNullOrWhiteSpace(b.PushHandle)) return Fail(400, "Kein Push-Handle.");
		me.PushHandle = b.PushHandle;
		return Ok();
	}

	/// <summary>The global values with the caller's own ones laid over them; every key once.</summary>
	public IResult Config(Account me)
	{
		var d = new Dictionary<string, string>();
		foreach (var e in seed.ConfigValues) d[e.ConfigKey] = e.ConfigValue;
		var a = me ?? new Account();
		d["PushQuestionInfo"] = B(a.PushQuestionInfo);
		d["PushDailySummary"] = B(a.PushDailySummary);
		d["PushRepliesFromFriends"] = B(a.PushRepliesFromFriends);
		d["PushRepliesFromAll"] = B(a.PushRepliesFromAll);
		d["PushNewFollower"] = B(a.PushNewFollower);
		d["ProfileShowQuestions"] = B(a.ShowQuestions);
		d["ProfileShowComments"] = B(a.ShowComments);
		d["ProfileShowRank"] = B(a.ShowRank);
		d["IsLanneViaMember"] = B(a.IsLanneViaMember);
		d["HasQuizBlocked"] = ActiveBlock(me)?.OptionID.ToString() ?? "";
		d["DateLastNameChange"] = (a.NameChanged ?? a.Created).ToString("s", CultureInfo.InvariantCulture);
		if (me != null)
		{
			var mine = votes.Values.Where(v => v.User == me.Id).Select(v => v.Question).ToHashSet();
			d["StatisticsVotingsSeenByOthers"] = votes.Values.Count(v => v.User != me.Id && mine.Contains(v.Question)).ToString();
			if (seed.UserOptions.Any(o => o.OptionCategory == "BlockAdverts" && Member(me, o))) d["AdFullScreenEachPage"] = "0";
		}
		return Json(d.Select(kv => new ConfigEntry { ConfigKey = kv.Key, ConfigValue = kv.Value }).ToList());
	}
	#endregion

	#region News, quotes, ranking, statistics, status, reports
	public IResult NewsList(Account me) => Json(news.Where(n => n.To == me.Id || n.To == Guid.Empty).Select(n => n.Item)
		.Where(n => n.ActionDate <= Now).OrderByDescending(n => n.ActionDate).Take(100).ToList());

	public IResult MediaNewsList() => Json(seed.MediaNews.Where(m => m.StartDate <= Now).ToList());

	public IResult QuotesSince(string lastRetrieval)
	{
		var since = DateTime.TryParse(lastRetrieval, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var s) ? s : DateTime.MinValue;
		return Json(seed.Quotes.Where(q => q.CreatedAt >= since && q.CreatedAt <= Now).ToList());
	}

	/// <summary>The top 10, the caller's own row and the users the caller follows.</summary>
	public IResult UserRanking(Account me) => Json(Ranking()
		.Where(x => x.A == me || (x.A.ShowRank && (x.Rank <= 10 || me.Following.Contains(x.A.Id))))
		.OrderBy(x => x.Rank)
		.Select(x => new { UserID = x.A.Id, DisplayName = NameOf(x.A), x.Score, ImageURL = x.A.Picture, x.Rank, IsFollowed = x.A == me || me.Following.Contains(x.A.Id) }).ToList());

	public IResult Statistics(Account me)
	{
		var month = Now.AddDays(-30);
		var published = seed.Questions.Where(q => q.StartDate <= Now).ToList();
		var userQs = published.Where(q => q.DraftCreatedBy != null).ToList();
		var myQs = userQs.Where(q => q.DraftCreatedBy == me.Id).Select(q => q.ID).ToHashSet();
		var myVotes = votes.Values.Where(v => v.User == me.Id).ToList();
		var teams = accounts.Values.Select(Team).Where(t => t != null).ToList();
		return Json(new[] { new
		{
			MyUserImage = me.Picture, TotalAnswers = votes.Count, MyAnswers = myVotes.Count, TotalTeams = teams.Distinct().Count(), TotalFans = teams.Count,
			TotalUsers = accounts.Count, MyLinked = accounts.Values.Count(a => a != me && (me.Following.Contains(a.Id) || a.Following.Contains(me.Id))), MyInvites = 0,
			MyUserQuestions = myQs.Count, MyUserQuestionsUsers = votes.Values.Where(v => myQs.Contains(v.Question)).Select(v => v.User).Distinct().Count(),
			MyUserQuestionsAnswers = votes.Values.Count(v => myQs.Contains(v.Question)), TotalUserQuestions = userQs.Count,
			TotalQuestionsThisMonth = published.Count(q => q.StartDate > month), TotalUserQuestionsThisMonth = userQs.Count(q => q.StartDate > month),
			MyQuestionsThisMonth = userQs.Count(q => myQs.Contains(q.ID) && q.StartDate > month), MyAnswersThisMonth = myVotes.Count(v => v.At > month),
			MyAnswersLastWeeks = myVotes.Count(v => v.At > Now.AddDays(-14)),
		} });
	}

	/// <summary>For each other user who answered questions the caller answered: the share of equal answers (0-100) and the number of shared questions.</summary>
	public IResult Accordance(Account me)
	{
		var mine = votes.Values.Where(v => v.User == me.Id).ToDictionary(v => v.Question);
		return Json(accounts.Values.Where(a => a != me && !me.Blocked.Contains(a.Id)).Select(a =>
		{
			var shared = votes.Values.Where(v => v.User == a.Id && mine.ContainsKey(v.Question)).ToList();
			int same = shared.Count(v => v.Answer == mine[v.Question].Answer && v.Chosen.OrderBy(x => x).SequenceEqual(mine[v.Question].Chosen.OrderBy(x => x)));
			return new { UserID = a.Id, UserName = NameOf(a), UserImage = a.Picture, Accordance = shared.Count == 0 ? 0 : 100 * same / shared.Count,
				Average = (float)shared.Count, Follow = me.Following.Contains(a.Id) };
		}).Where(x => x.Average > 0).OrderByDescending(x => x.Accordance).ThenByDescending(x => x.Average).ToList());
	}

	public IResult ServerStatus() => Json(new[] { new { ServerIsBusy = InFlight > 50 } });

	public IResult CrashReport(JsonElement b) { crashReports.Add(b.Clone()); return Ok(); }

	public IResult ErrorReport(Account me, JsonElement b) { errorReports.Add(new { By = me?.Id, At = Now, Report = b.Clone() }); return Ok(); }
	#endregion
}
