using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using LanneVia.Helpers;
using LanneVia.Backend;
using LanneVia.Host;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanneVia.Tests
{
    /// <summary>The backend stand-in, started once in the test process on a free loopback port.</summary>
    public class BackendFixture : IDisposable
    {
        public WebApplication Server { get; }
        public BackendStore Store => Server.Services.GetRequiredService<BackendStore>();
        public string Url { get; }

        public BackendFixture()
        {
            Server = BackendServer.Start("http://127.0.0.1:0");
            Url = Server.Urls.First().TrimEnd('/') + "/";
            Environment.SetEnvironmentVariable("LANNEVIA_BACKEND", Url);
        }

        public void Dispose() => Server.StopAsync().Wait();
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<BackendFixture> { }

    /// <summary>
    /// Drives the app through the host's screen as a user does: starts it on a fresh data folder and acts on
    /// the numbered elements found by their visible text.
    /// </summary>
    [Collection("app")]
    public abstract class AppDriver
    {
        protected static readonly Guid MessiOrRonaldo = new Guid("e123a408-d6f2-4e98-ba5c-821fe84b151d");
        protected readonly BackendFixture Backend;
        protected string Screen { get; private set; }

        protected AppDriver(BackendFixture backend)
        {
            Backend = backend;
        }

        /// <summary>Starts the app on a new, empty data folder (a fresh install).</summary>
        protected void StartFresh()
        {
            var folder = Path.Combine(Path.GetTempPath(), "lannevia-test-" + Guid.NewGuid().ToString("N"));
            Phone.Start(folder);
            Screen = Host.Screen.Show();
        }

        /// <summary>Runs a host command and keeps the screen it shows after.</summary>
        protected string Do(string command)
        {
            Screen = Host.Screen.Do(command);
            return Screen;
        }

        /// <summary>The number of the first element whose screen line holds the text.</summary>
        protected int Find(string text)
        {
            foreach (var line in Screen.Split('\n'))
            {
                var m = Regex.Match(line, @"^\s*\[(\d+)\]");
                if (m.Success && line.Contains(text))
                    return int.Parse(m.Groups[1].Value);
            }
            throw new Xunit.Sdk.XunitException($"No element with \"{text}\" on the screen:\n{Screen}");
        }

        protected string Tap(string text) => Do("tap " + Find(text));

        /// <summary>The app started again on its data folder, as after the phone ended it.</summary>
        protected void Restart()
        {
            Phone.Start(Phone.DataFolder);
            Do("show");
        }

        /// <summary>Runs one of the app's data calls on the UI thread and waits for its result.</summary>
        protected static T Run<T>(Func<System.Threading.Tasks.Task<T>> call)
        {
            var task = Phone.Invoke(call);
            Phone.WaitIdle();
            return task.Result;
        }

        /// <summary>What the app hands to the e-mail, share and browser stand-ins while the command runs.</summary>
        protected string HandOff(string command)
        {
            var console = new StringWriter();
            TextWriter old = Console.Out;
            Console.SetOut(console);
            try
            {
                Do(command);
            }
            finally
            {
                Console.SetOut(old);
            }
            return console.ToString();
        }

        /// <summary>The rows of a table of the app's database.</summary>
        protected static int Count(string table)
        {
            using (var db = new SQLite.SQLiteConnection(App.dbConnectionManager.PathToDb()))
                return db.ExecuteScalar<int>("SELECT COUNT(*) FROM " + table);
        }

        protected string Type(string text, string input) => Do($"type {Find(text)} {input}");

        /// <summary>Fresh install, registered and onboarded with a club, on RootPage.</summary>
        protected void StartOnboarded(string club = "Werder Bremen")
        {
            StartFresh();
            Tap(club);
            Do("toggle " + Find("check box"));
            Tap("Los geht");
            Assert.Contains("== RootPage", Screen);
        }
    }
    /// <summary>
    /// A fan on another phone, or the app's own user, speaking to the backend over HTTP as the app does.
    /// </summary>
    public sealed class Fan
    {
        private readonly HttpClient http;
        public readonly Guid Id;
        public readonly string Name;

        /// <summary>
        /// A new fan, registered with the password the app computes from its device
        /// (RestClasses.RegisterNewUser); a name is given a tag of its own, since all tests share one backend.
        /// </summary>
        public Fan(BackendFixture backend, string name = null)
        {
            http = new HttpClient { BaseAddress = new Uri(backend.Url) };
            string device = Guid.NewGuid().ToString("N").Substring(0, 16);
            http.DefaultRequestHeaders.Add("DeviceID", device);
            http.DefaultRequestHeaders.Add("Platform", "Android");
            string password = Convert.ToBase64String(Encoding.Unicode.GetBytes("vendor-salt.example" + device + "LanneVia" + "Android"));
            string[] pair = Post("api/register", new { ComputedPassword = password }).Trim('"').Split('#');
            Id = Guid.Parse(pair[0]);
            Sign(pair[0], pair[1]);
            if (name != null)
            {
                Name = name + " " + Guid.NewGuid().ToString("N").Substring(0, 4);
                Post("api/pseudonymnames", new { Pseudonym = Name });
            }
        }

        private Fan(BackendFixture backend, Guid user, string hash)
        {
            http = new HttpClient { BaseAddress = new Uri(backend.Url) };
            Id = user;
            Sign(user.ToString(), hash);
        }

        /// <summary>The app's own user, with the identity the app keeps in its settings.</summary>
        public static Fan AppUser(BackendFixture backend) => new Fan(backend, Settings.UserGUID, Settings.PasswordHash);

        private void Sign(string user, string hash)
        {
            http.DefaultRequestHeaders.Add("CurrentUserGuid", user);
            http.DefaultRequestHeaders.Add("CurrentUserHash", hash);
        }

        public string Post(string path, object body)
        {
            var response = http.PostAsync(path, new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json")).Result;
            response.EnsureSuccessStatusCode();
            return response.Content.ReadAsStringAsync().Result;
        }

        public JsonElement[] Get(string path, string header = null, Guid value = default)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            if (header != null)
                request.Headers.Add(header, value.ToString());
            string json = http.SendAsync(request).Result.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result;
            return JsonDocument.Parse(json).RootElement.EnumerateArray().ToArray();
        }

        public void Follow(Guid user) => Post("api/followers", new[] { new { FollowUser = user, SetFollowing = true } });

        /// <summary>This fan's row of the given user in their friends list, or null.</summary>
        public JsonElement? Row(Guid user) => Get("api/friends").Where(u => u.GetProperty("UserID").GetGuid() == user).Select(u => (JsonElement?)u).FirstOrDefault();

        public JsonElement[] Comments(Guid question) => Get("api/questioncomments", "QuestionID", question);

        public JsonElement Comment(Guid question, string text) => Comments(question).First(c => c.GetProperty("Comment").GetString() == text);

        /// <summary>Posts a comment on the question, mentioning the tagged user; gives the comment's id.</summary>
        public Guid Write(Guid question, string text, Guid? tagged = null) =>
            JsonDocument.Parse(Post("api/questioncomments", new { QuestionID = question, Comment = text, TaggedUsersList = tagged?.ToString() ?? "" }))
                .RootElement.EnumerateArray().First(c => c.GetProperty("Comment").GetString() == text).GetProperty("CommentID").GetGuid();

        public bool HasNews(string type, Guid comment) =>
            Get("api/news").Any(n => n.GetProperty("NewsType").GetString() == type && n.GetProperty("CommentID").ToString() == comment.ToString());
    }
}
