// The stand-in for the LanneVia REST backend: the web host and the routes. The app's "parameters" arrive as
// request headers; the variants of one path are told apart by which header is present.
using System.Text.Json;
using Microsoft.AspNetCore.Http.Json;

namespace LanneVia.Backend;

public static class BackendServer
{
	public const string DefaultUrl = "http://127.0.0.1:5080";

	/// <summary>For tests: builds and starts the backend on the given address (e.g. http://127.0.0.1:0 for a free port, then read app.Urls).
	/// The store is app.Services.GetRequiredService&lt;BackendStore&gt;(); stop with app.StopAsync().</summary>
	public static WebApplication Start(string url)
	{
		var app = Build(Array.Empty<string>(), url);
		app.StartAsync().GetAwaiter().GetResult();
		return app;
	}

	public static WebApplication Build(string[] args, string url = null)
	{
		var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
		builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
		builder.WebHost.ConfigureKestrel(k => k.RequestHeaderEncodingSelector = _ => System.Text.Encoding.Latin1);
		builder.WebHost.UseUrls(url ?? builder.Configuration["urls"] ?? DefaultUrl);
		builder.Services.Configure<JsonOptions>(o =>
		{
			o.SerializerOptions.PropertyNamingPolicy = null;
			o.SerializerOptions.Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
		});
		builder.Services.AddSingleton(BackendStore.Load(Path.Combine(AppContext.BaseDirectory, "seed.json")));
		var app = builder.Build();
		Map(app, app.Services.GetRequiredService<BackendStore>());
		return app;
	}

	static Guid? G(HttpContext c, string name) => Guid.TryParse(BackendStore.H(c, name), out var g) ? g : null;

	static void Map(WebApplication app, BackendStore s)
	{
		app.Use(async (c, next) =>
		{
			Interlocked.Increment(ref s.InFlight);
			try { await next(); }
			finally { Interlocked.Decrement(ref s.InFlight); }
		});

		// Accounts (these work without a valid identity)
		app.MapPost("/api/register", (HttpContext c, RegisterNewUser b) => s.Do(c, false, _ => s.Register(c, b)));
		app.MapGet("/api/login", (HttpContext c) => s.Do(c, false, _ => s.Login(c)));
		app.MapPost("/api/useremailregister", (HttpContext c, Dictionary<string, string> b) => s.Do(c, true, me => s.RegisterEmail(me, b)));
		app.MapPost("/api/useremailconfirm", (HttpContext c, Dictionary<string, string> b) => s.Do(c, true, me => s.ConfirmEmail(me, b)));
		app.MapPost("/api/useremaillogin", (HttpContext c, Dictionary<string, string> b) => s.Do(c, false, _ => s.EmailLogin(c, b)));
		app.MapPost("/api/useremailloginconfirm", (HttpContext c, Dictionary<string, string> b) => s.Do(c, false, _ => s.EmailLoginConfirm(c, b)));

		// Users, followers, blocks
		app.MapGet("/api/friends", (HttpContext c) => s.Do(c, true, me => G(c, "TargetUserID") is Guid t ? s.User(me, t) : s.Friends(me)));
		app.MapPost("/api/followers", (HttpContext c, List<FollowUserClass> b) => s.Do(c, true, me => s.Follow(me, b)));
		app.MapGet("/api/followers", (HttpContext c) => s.Do(c, true, me => G(c, "TargetUserID") is Guid t ? s.FollowersOf(me, t) : s.FollowerProposals(me)));
		app.MapPost("/api/blockuser", (HttpContext c, BlockUser b) => s.Do(c, true, me => s.Block(me, b)));
		app.MapGet("/api/usersearch", (HttpContext c) => s.Do(c, true, me => s.SearchUsers(me, BackendStore.H(c, "SearchUser"))));
		app.MapGet("/api/pseudonymnames", (HttpContext c) => s.Do(c, true, _ => s.PseudonymNames()));
		app.MapPost("/api/pseudonymnames", (HttpContext c, Dictionary<string, string> b) => s.Do(c, true, me => s.SavePseudonym(me, b)));
		app.MapGet("/api/pseudonymnamecheck", (HttpContext c) => s.Do(c, true, me => s.CheckPseudonym(me, BackendStore.H(c, "Pseudonym"))));
		app.MapPost("/api/userdetails", (HttpContext c, UserDetailsClass b) => s.Do(c, true, me => s.UserDetails(me, b)));
		app.MapPost("/api/userdetailssettings", (HttpContext c, UserDetailsSettingsClass b) => s.Do(c, true, me => s.UserDetailsSettings(me, b)));
		app.MapPost("/api/userphoto", (HttpContext c, UserPhotoClass b) => s.Do(c, true, me => s.UserPhoto(c, me, b)));
		app.MapGet("/images/users/{id:guid}.jpg", (Guid id) => s.Photo(id));
		app.MapGet("/api/geodata", (HttpContext c) => s.Do(c, true, _ => s.GeoData(c.Request.Query["postcode"])));

		// Questions, options, answers, conditions, search, drafts
		app.MapGet("/api/questions", (HttpContext c) => s.Do(c, true, me =>
			G(c, "QuestionID") is Guid q ? s.Question(me, q)
			: G(c, "TargetUserID") != null || G(c, "QuizRoundID") != null ? s.QuestionsOf(me, G(c, "TargetUserID"), G(c, "QuizRoundID"))
			: s.AllQuestions(me)));
		app.MapGet("/api/questionoptions", (HttpContext c) => s.Do(c, true, me => s.Options(me, G(c, "QuestionID"))));
		app.MapGet("/api/questionanswer", (HttpContext c) => s.Do(c, true, me =>
			Guid.TryParse(c.Request.Query["questionID"], out var q) ? s.Answers(me, q) : s.AllAnswers(me, BackendStore.H(c, "LastRetrieval"))));
		app.MapPost("/api/questionanswer", (HttpContext c, QuestionAnswer b) => s.Do(c, true, me => s.PostAnswer(me, b)));
		app.MapGet("/api/questionconditions", (HttpContext c) => s.Do(c, true, me => s.Conditions(me)));
		app.MapGet("/api/questionsearch", (HttpContext c) => s.Do(c, true, me => s.SearchQuestions(me, c.Request.Headers["SearchText"])));
		app.MapPost("/api/questiondrafts", (HttpContext c, JsonElement b) => s.Do(c, true, me => s.Draft(me, b)));
		app.MapGet("/api/questiondraftimages", (HttpContext c) => s.Do(c, true, _ => s.DraftImages()));

		// Comments, reactions, reports, chats
		app.MapGet("/api/questioncomments", (HttpContext c) => s.Do(c, true, me =>
			G(c, "QuestionID") is Guid q ? s.Comments(me, q)
			: G(c, "CommentID") is Guid k ? s.CommentsAround(me, k)
			: G(c, "TargetUserID") is Guid t ? s.CommentsFrom(me, t)
			: s.AllComments(me)));
		app.MapPost("/api/questioncomments", (HttpContext c, QuestionComment b) => s.Do(c, true, me => s.PostComment(me, b)));
		app.MapPost("/api/reportcontent", (HttpContext c, ReportContent b) => s.Do(c, true, me => s.Report(me, b)));
		app.MapPost("/api/chats", (HttpContext c, Group b) => s.Do(c, true, me => s.Chat(me, b)));

		// Quiz
		app.MapGet("/api/quizrounds", (HttpContext c) => s.Do(c, true, me => s.Rounds(me, G(c, "QuizRoundID"))));
		app.MapGet("/api/quizquestions", (HttpContext c) => s.Do(c, true, me => s.QuizQuestions(me, G(c, "QuizRoundID"))));
		app.MapGet("/api/quizranking", (HttpContext c) => s.Do(c, true, me => s.QuizRanking(me, G(c, "QuizRoundID"))));
		app.MapGet("/api/quizroundsponsors", (HttpContext c) => s.Do(c, true, _ => s.Sponsors(G(c, "QuizRoundID"))));
		app.MapGet("/api/quizpubs", (HttpContext c) => s.Do(c, true, _ => s.Pubs()));

		// Options, interests, push, config
		app.MapGet("/api/useroption", (HttpContext c) => s.Do(c, true, me => s.UserOptionList(me)));
		app.MapPost("/api/useroption", (HttpContext c, UserOptionClass b) => s.Do(c, true, me => s.PostUserOption(me, b)));
		app.MapGet("/api/interests", (HttpContext c) => s.Do(c, true, me => s.InterestList(me)));
		app.MapPost("/api/interests", (HttpContext c, JsonElement b) => s.Do(c, true, me => s.PostInterests(me, b)));
		app.MapPost("/api/pushnotificationconfig", (HttpContext c, PushNotificationSetting b) => s.Do(c, true, me => s.PushConfig(me, b)));
		app.MapPost("/api/azurepushhandle", (HttpContext c, AzurePushHandle b) => s.Do(c, true, me => s.PushHandle(me, b)));
		app.MapGet("/api/configvalues", (HttpContext c) => s.Do(c, false, me => s.Config(me)));

		// News, quotes, ranking, statistics, status, reports
		app.MapGet("/api/news", (HttpContext c) => s.Do(c, true, me => s.NewsList(me)));
		app.MapGet("/api/medianews", (HttpContext c) => s.Do(c, true, _ => s.MediaNewsList()));
		app.MapGet("/api/quotes", (HttpContext c) => s.Do(c, true, _ => s.QuotesSince(BackendStore.H(c, "LastRetrieval"))));
		app.MapGet("/api/userranking", (HttpContext c) => s.Do(c, true, me => s.UserRanking(me)));
		app.MapGet("/api/statistics", (HttpContext c) => s.Do(c, true, me => s.Statistics(me)));
		app.MapGet("/api/statisticsaccordance", (HttpContext c) => s.Do(c, true, me => s.Accordance(me)));
		app.MapGet("/api/serverstatus", (HttpContext c) => s.Do(c, true, _ => s.ServerStatus()));
		app.MapPost("/api/crashreports", (HttpContext c, JsonElement b) => s.Do(c, false, _ => s.CrashReport(b)));
		app.MapPost("/api/errorreport", (HttpContext c, JsonElement b) => s.Do(c, false, me => s.ErrorReport(me, b)));
	}
}
