/*
 * Exercises the settings page's jobs and checks each one at up to three levels. The first level is
 * the screen dump. The second is the view tree, walked on the UI thread by Ticked. The third is
 * the backend through ServerConfig and Backend.Store, or the app's SQLite file through Count and
 * Execute. Failure paths come from swapping one dependency for a single step: WithBackendAt points
 * the app's requests at a path the backend answers with an error, and the notification service is
 * replaced only while the settings page is built. Both swaps are undone in finally blocks, so
 * steps after them, and later tests, see the real setup again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using FFImageLoading.Forms;
using LanneVia.Data;
using LanneVia.Helpers;
using LanneVia.Host;
using LanneVia.Views.UserProfile;
using SQLite;
using Xamarin.Forms;
using Xunit;

namespace LanneVia.Tests
{
    /// <summary>The settings page's jobs: push settings, reload all data, error report and feedback, static pages, debug page.</summary>
    public class SettingsTests : AppDriver
    {
        public SettingsTests(BackendFixture backend) : base(backend) { }

        [Fact]
        public void PushSettingsAreSavedToTheServerAndShownAgain()
        {
            StartOnboarded();
            OpenSettings();
            Tap("Push-Benachrichtigungen");
            Assert.DoesNotContain("System-Einstellungen", Screen);
            // The defaults for a new fan, in screen order: question info, then the second group's
            // choice, then the replies choice, which picks friends or all, then the fourth group's
            // choice.
            Assert.Equal(new[] { "Ein", "Ein", "Von Freunden und Fans, denen ich folge", "Ein" }, Ticked());

            // TapOption takes the first row with that text, which is the question info group's
            // Aus.
            TapOption("Aus");
            TapOption("Von allen");
            Assert.Equal(new[] { "Aus", "Ein", "Von allen", "Ein" }, Ticked());
            // The server stores 0 and 1 as strings; choosing Von allen sets the all flag and
            // clears the friends flag.
            Assert.Equal(("0", "0", "1"), (ServerConfig("PushQuestionInfo"), ServerConfig("PushRepliesFromFriends"), ServerConfig("PushRepliesFromAll")));

            // Back on RootPage the config values are fetched again, and a new settings page shows them.
            Tap("iconback");
            // The second back reaches the root page, which fetches the config values again.
            Tap("iconback");
            OpenSettings();
            Tap("Push-Benachrichtigungen");
            Assert.Equal(new[] { "Aus", "Ein", "Von allen", "Ein" }, Ticked());
        }

        [Fact]
        public void PushSettingsTapOnTheChosenOptionFailedSaveAndNotificationsOff()
        {
            StartOnboarded();
            // The real service is kept so that it can be put back once the page has read the
            // replacement.
            var real = DependencyService.Get<INotificationsService>();
            DependencyService.RegisterSingleton<INotificationsService>(new NotificationsOff());
            try
            {
                // Only building the settings page sees the replacement, which is enough for it to
                // report notifications as off.
                OpenSettings();
            }
            finally
            {
                DependencyService.RegisterSingleton(real);
            }
            Tap("Push-Benachrichtigungen");
            Assert.Contains("Du hast Push-Benachrichtigungen in Deinen Einstellungen deaktiviert!", Screen);
            Tap("System-Einstellungen");
            // The system settings button leaves a line in the app's log file in the data folder.
            Assert.Contains("Opened app settings.", File.ReadAllText(Path.Combine(Phone.DataFolder, "logs", "nlog.csv")));

            // The choice already ticked sends nothing: the config values don't count as stale.
            TapOption("Ein");
            Assert.NotEqual(Settings.MinDate, Settings.LastRetrievalConfigValues);

            // The server answers with an error: the alert shows, the new tick stays, the server keeps its value.
            WithBackendAt(Backend.Url + "missing/", () => TapOption("Aus"));
            Assert.Contains("-- alert: Speichern nicht erfolgreich", Screen);
            Do("answer OK");
            // The failed save leaves the new tick on screen, while the server keeps 1.
            Assert.Equal("Aus", Ticked()[0]);
            Assert.Equal("1", ServerConfig("PushQuestionInfo"));
        }

        [Fact]
        public void ProfileReloadFetchesWhatChangedOnTheBackend()
        {
            StartOnboarded();
            // A comment written on another device; the ranking counts as fresh for an hour, so the profile
            // shows the old points.
            Fan.AppUser(Backend).Write(MessiOrRonaldo, "Von unterwegs.");
            Tap("fusericon");
            // The comment has not reached the points yet, because the ranking still counts as
            // fresh.
            Assert.Contains("tap: 0 Punkte", Screen);

            Tap("Alle Daten aktualisieren");
            Tap("iconback");
            Tap("fusericon");
            // Reloading all data brings the comment in, worth 5 points.
            Assert.Contains("tap: 5 Punkte", Screen);
        }

        [Fact]
        public void ReloadAllDataPageFetchesEveryTableAgain()
        {
            StartOnboarded();
            // Row counts before the tables are emptied; the reload must restore each of them.
            int questions = Count("questions"), news = Count("news"), rounds = Count("quizrounds"), config = Count("configvalues");
            // Every table must hold rows, or the final comparison would prove nothing.
            Assert.True(questions > 0 && news > 0 && rounds > 0 && config > 0);
            // Empties all four tables in the app's database file.
            Execute("DELETE FROM questions; DELETE FROM news; DELETE FROM quizrounds; DELETE FROM configvalues");

            // A pushed quiz question whose round is found neither here nor on the server opens the page.
            Phone.Invoke(() => typeof(App).GetMethod("HandleQuiz", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Phone.App, new object[] { new Questions { ID = Guid.NewGuid(), QuizRoundID = Guid.NewGuid() } }));
            Do("show");
            Assert.Contains("== ReloadAllDataPage", Screen);

            Tap("Daten jetzt laden");
            Assert.Contains("== RootPage", Screen);
            // All four tables are back to their earlier row counts.
            Assert.Equal((questions, news, rounds, config), (Count("questions"), Count("news"), Count("quizrounds"), Count("configvalues")));
        }

        [Fact]
        public void EmptyQuestionsTableIsReloadedAlthoughItIsFresh()
        {
            StartOnboarded();
            int questions = Count("questions");
            // Only the questions table is emptied, while its retrieval time still counts as fresh.
            Execute("DELETE FROM questions");
            // Closing the profile shows RootPage again, whose refresh fetches only stale tables.
            Tap("fusericon");
            Tap("iconback");
            // Polls up to 50 times at 0.2 seconds, about ten seconds in all, and stops as soon as
            // rows are back.
            for (int i = 0; i < 50 && Count("questions") == 0; i++)
                Do("wait 0.2");
            Assert.Equal(questions, Count("questions"));
        }

        [Fact]
        public void ErrorReportIsPostedWithItsDetailsAndTheZippedLog()
        {
            StartOnboarded();
            OpenSettings();
            Tap("Fehler melden");
            Assert.Contains("== ErrorReportPage", Screen);
            Type("editor", "Die Suche hängt beim Öffnen.");
            Type("Deine Emailadresse", "fan@mail.example");
            // This choice is sent as the SomeTimes frequency.
            Tap("Hin und wieder");
            Tap("FEHLERMELDUNG ABSCHICKEN");
            Assert.Contains("Vielen Dank für deinen Bericht!", Screen);
            Do("answer OK");
            Assert.Contains("== UserSettingsPage", Screen);

            JsonElement report = LastErrorReport();
            Assert.Equal("Die Suche hängt beim Öffnen.", report.GetProperty("Details").GetString());
            Assert.Equal("SomeTimes", report.GetProperty("Frequency").GetString());
            Assert.Equal("fan@mail.example", report.GetProperty("EmailAddress").GetString());
            // The log arrives base64-encoded, and its first two bytes are the zip signature PK.
            Assert.Equal("PK", System.Text.Encoding.ASCII.GetString(report.GetProperty("LogFile").GetBytesFromBase64(), 0, 2));
        }

        [Fact]
        public void ErrorReportEmptyDetailsKeptAddressFailedSaveAndFeedback()
        {
            StartOnboarded();
            OpenSettings();
            Tap("Fehler melden");
            Type("Deine Emailadresse", "fan@mail.example");
            Tap("iconback");
            // The address typed is kept for the next report; empty details go out as "" with the default frequency.
            Tap("Fehler melden");
            Assert.Contains("fan@mail.example", Screen);
            // The count before the failed send lets the test show that only the retry stored a
            // report.
            int before = Backend.Store.Reports(false).Count;
            WithBackendAt(Backend.Url + "missing/", () => Tap("FEHLERMELDUNG ABSCHICKEN"));
            Assert.Contains("-- alert: Fehler beim Speichern", Screen);
            Do("answer OK");
            Assert.Contains("== ErrorReportPage", Screen);
            Tap("FEHLERMELDUNG ABSCHICKEN");
            Do("answer OK");
            Assert.Equal(before + 1, Backend.Store.Reports(false).Count);
            JsonElement report = LastErrorReport();
            // Empty details go out as "", and the untouched frequency goes out as FirstTime.
            Assert.Equal(("", "FirstTime"), (report.GetProperty("Details").GetString(), report.GetProperty("Frequency").GetString()));

            // Feedback posts the zipped log the same way, then opens a mail to the support.
            var console = new StringWriter();
            TextWriter old = Console.Out;
            Console.SetOut(console);
            try
            {
                Tap("Feedback geben");
            }
            finally
            {
                Console.SetOut(old);
            }
            report = LastErrorReport();
            Assert.Equal(("Feedback", "Feedback"), (report.GetProperty("Details").GetString(), report.GetProperty("Frequency").GetString()));
            Assert.Contains("[launcher] mailto:support@helpdesk.example?subject=Feedback", console.ToString());
        }

        [Fact]
        public void CrashInTheLastSessionIsSentAndOfferedAsReport()
        {
            StartOnboarded();
            string id = Guid.NewGuid().ToString();
            // A crash report file is written into the data folder before the app is started again.
            File.WriteAllText(Path.Combine(Phone.DataFolder, "appcenter-crash.json"), JsonSerializer.Serialize(new Microsoft.AppCenter.Crashes.ErrorReport
            {
                Id = id,
                AppStartTime = DateTimeOffset.Now.AddMinutes(-5),
                AppErrorTime = DateTimeOffset.Now.AddMinutes(-1),
                StackTrace = "System.NullReferenceException: Object reference not set to an instance of an object.",
                Device = new Microsoft.AppCenter.Crashes.ErrorReportDevice { OsName = "Android", OsVersion = "13", Model = "Host" }
            }));
            // Restarting on the same data folder makes the app find the crash file at startup.
            Phone.Start(Phone.DataFolder);
            Do("show");

            Assert.Contains("-- alert: Fehler melden", Screen);
            // Reports(true) holds crash entries, and the last one carries the crash ID and this
            // user.
            JsonElement crash = Backend.Store.Reports(true).Last();
            Assert.Equal((id, Settings.UserGUID.ToString()), (crash.GetProperty("ErrorId").GetString(), crash.GetProperty("UserID").GetString()));
            // The crash is also posted as an error report whose details begin with the bracketed
            // ID and then the stack trace.
            Assert.StartsWith("[" + id + "] System.NullReferenceException", LastErrorReport().GetProperty("Details").GetString());

            // Agreeing to the alert opens the report page.
            Do("answer Ja");
            Assert.Contains("== ErrorReportPage", Screen);
        }

        [Fact]
        public void StaticPagesOpenAndClose()
        {
            StartFresh();
            // A fresh start begins at club choice; tapping a club leads to registration, where the
            // terms page can be opened.
            Tap("Werder Bremen");
            Tap("Nutzungsbedingungen");
            Assert.Contains("Nutzungsbedingungen der LanneVia App", Screen);
            Tap("iconback");
            Assert.Contains("== RegistrationPage", Screen);
            // Ticking the check box accepts the terms, which lets registration finish.
            Do("toggle " + Find("check box"));
            Tap("Los geht");

            OpenSettings();
            Tap("Rechtliches");
            // Each legal page is closed with element 1 and must return to the settings page.
            foreach (var (button, page) in new[] { ("Impressum", "ImpressumPage"), ("Datenschutzerklärung", "PrivacyPolicyPage"), ("Nutzungsbedingungen", "TermsOfServicePage") })
            {
                Tap(button);
                Assert.Contains("== " + page, Screen);
                Do("tap 1");
                Assert.Contains("== UserSettingsPage", Screen);
            }
            Tap("Regeln & Hilfe");
            // Help links open in a modal web page, whose dump shows the loaded address.
            foreach (var (button, address) in new[] { ("FAQs", "https://app.example/faq/"), ("Community-Richtlinien", "https://app.example/community-richtlinien/"),
                ("Web-Widget", "https://widget.app.example/lannevia/build/frame.htm?wid=testnick3") })
            {
                Tap(button);
                Assert.Contains("== WebSiteModalPage", Screen);
                Assert.Contains("(web page: " + address + ")", Screen);
                Tap("iconback");
                Assert.Contains("== UserSettingsPage", Screen);
            }
        }

        [Fact]
        public void VersionLabelOpensDebugPageOnlyForMembers()
        {
            StartOnboarded();
            OpenSettings();
            Tap("App-Version");
            // A non-member reaches the logoff page instead of the debug page.
            Assert.Contains("== LogoffPage", Screen);

            // The membership is changed on the backend, so the app sees it only after its config
            // values are fetched again.
            Backend.Store.SetLanneViaMember(Settings.UserGUID, true);
            Do("back");
            Tap("iconback");
            Tap("iconback");
            // Pull-to-refresh in the inbox fetches every table, the config values too.
            Do("swipe " + Find("pull to refresh") + " down");
            OpenSettings();
            Tap("App-Version");
            Assert.Contains("== DebugPage", Screen);
            // The user GUID appears as a 36-character line of its own.
            Assert.Equal(Settings.UserGUID.ToString(), Regex.Match(Screen, @"\n([0-9a-f-]{36})\n").Groups[1].Value);
            Assert.Equal((Count("quizrounds").ToString(), Count("quizpubs").ToString()),
                (Regex.Match(Screen, @"Quizrounds:\n(\d+)").Groups[1].Value, Regex.Match(Screen, @"QuizPubs\n(\d+)").Groups[1].Value));
            Assert.Contains("Kneipenquiz Winter - Status:", Screen);
        }

        /// <summary>Taps the first push option row that reads text.</summary>
        private void TapOption(string text) =>
            Do("tap " + Regex.Match(Screen, @"^\s*\[(\d+)\] tap: " + text + @"( \(image [^)]*\))*$", RegexOptions.Multiline).Groups[1].Value);

        private void OpenSettings()
        {
            Tap("fusericon");
            Tap("userprofilesettings");
            Assert.Contains("== UserSettingsPage", Screen);
        }

        /// <summary>The option rows of the push settings whose check image shows as selected, in screen order.</summary>
        private static string[] Ticked() => Phone.Invoke(() =>
        {
            var rows = new List<string>();
            void Walk(Element element)
            {
                // A row is a StackLayout whose first child is a Label and which has a CachedImage
                // child; the walk stops at rows and recurses into everything else.
                if (element is StackLayout row && row.Children.OfType<CachedImage>().FirstOrDefault() is CachedImage image && row.Children.FirstOrDefault() is Label label)
                {
                    // A row counts as ticked when its image source names the checkmark image.
                    if (image.Source.ToString().Contains("iconcheckmark.png"))
                        rows.Add(label.Text);
                    return;
                }
                foreach (Element child in ((IElementController)element).LogicalChildren)
                    Walk(child);
            }
            // The walk starts at the push view on the top page, so only its rows are collected.
            Walk(FindView<PushNotificationsView>(Phone.TopPage()));
            return rows.ToArray();
        });

        private static T FindView<T>(Element element) where T : Element =>
            element as T ?? ((IElementController)element).LogicalChildren.Select(FindView<T>).FirstOrDefault(v => v != null);

        /// <summary>The value the backend hands this user for a config key.</summary>
        private string ServerConfig(string key)
        {
            // Uses the app's REST client, so the request is made as this user.
            string json = RestService.GetClient().GetStringAsync(Backend.Url + "api/configvalues").Result;
            // Single throws if the key is absent or appears more than once.
            return JsonDocument.Parse(json).RootElement.EnumerateArray().Single(e => e.GetProperty("ConfigKey").GetString() == key).GetProperty("ConfigValue").GetString();
        }

        /// <summary>
        /// Reports(false) holds the error reports, as opposed to the crash entries; Report is the
        /// posted body.
        /// </summary>
        private JsonElement LastErrorReport() => Backend.Store.Reports(false).Last().GetProperty("Report");

        /// <summary>Runs action while the app's requests go to url.</summary>
        private void WithBackendAt(string url, Action action)
        {
            // The app's requests follow this environment variable, which is set back to the
            // backend URL even when the action throws.
            Environment.SetEnvironmentVariable("LANNEVIA_BACKEND", url);
            try
            {
                action();
            }
            finally
            {
                Environment.SetEnvironmentVariable("LANNEVIA_BACKEND", Backend.Url);
            }
        }

        private static void Execute(string statements)
        {
            // Each ';'-separated piece runs on one connection to the app's database file, which is
            // closed afterwards.
            using (var db = new SQLiteConnection(App.dbConnectionManager.PathToDb()))
                foreach (string statement in statements.Split(';'))
                    db.Execute(statement);
        }

        // A phone on which the user turned the notifications off in the system settings.
        private class NotificationsOff : INotificationsService
        {
            /// <summary>
            /// Reports the app as not registered for notifications, and the other members do
            /// nothing.
            /// </summary>
            public bool registeredForNotifications() => false;

            public void RegisterForRemoteNotifications() { }

            public void ResetBadge() { }
        }
    }
}
