/*
 * Exercises the app's fan features through its rendered screen text: tests tap labels, type into
 * fields and answer alerts through AppDriver, then check Screen. They also check the backend
 * relation rows and news read through Fan helpers, and the local data layer. Tests that need other
 * fans create them on the backend before StartOnboarded, so the app sees them from its first load.
 * Offline runs change LANNEVIA_BACKEND and restore it to Backend.Url in finally, so later tests
 * reach the backend again. The ranking test gets its own BackendFixture.
 */
using System;
using System.IO;
using System.Linq;
using LanneVia.Data;
using LanneVia.Helpers;
using LanneVia.Host;
using Xunit;

namespace LanneVia.Tests
{
    /// <summary>Following, finding, inviting, blocking and reporting fans, and the fan ranking.</summary>
    public class FansTests : AppDriver
    {
        public FansTests(BackendFixture backend) : base(backend) { }

        /// <summary>
        /// The assert stops a test at once if the profile icon led anywhere but UserPage.
        /// </summary>
        private void OpenProfile()
        {
            Tap("fusericon.png");
            Assert.Contains("== UserPage", Screen);
        }

        /// <summary>
        /// The search field is found by the start of its placeholder. Names shorter than five
        /// letters make the app answer "Name zu kurz", as
        /// SearchNeedsFiveLettersAndSaysWhenNobodyIsFound shows.
        /// </summary>
        private void FindFan(string name)
        {
            Tap("Community");
            Tap("Fans");
            Type("Suche (mind. 5", name);
        }

        /// <summary>
        /// Only the environment variable changes. A caller must set it back to Backend.Url itself,
        /// as OfflineNoFollowAndNoActionMenu does in finally.
        /// </summary>
        private void Offline() => Environment.SetEnvironmentVariable("LANNEVIA_BACKEND", "http://127.0.0.1:9/");

        [Fact]
        public void FollowBackAFollowerFromTheProfileAndUnfollowOnTheirPage()
        {
            var anna = new Fan(Backend, "Anna Beispiel");
            StartOnboarded();
            Guid me = Settings.UserGUID;
            // Anna follows the user on the backend before the profile loads, so the profile shows
            // one subscriber.
            anna.Follow(me);

            OpenProfile();
            // The subscriber count label leads to the follower list.
            Tap("1 Abonnenten");
            Assert.Contains("== FollowersPage", Screen);
            Tap("Abonnieren");
            Assert.Contains(anna.Name + " · Abonniert", Screen);
            // Row(me) is the backend's relation row between Anna and the user. With the
            // null-conditional, a missing row gives null, which fails Assert.True instead of
            // throwing.
            Assert.True(anna.Row(me)?.GetProperty("FollowingMe").GetBoolean());
            // Following back also leaves Anna a NewFollower news item that names the user.
            Assert.Contains(anna.Get("api/news"), n => n.GetProperty("NewsType").GetString() == "NewFollower" && n.GetProperty("UserID").GetGuid() == me);
            // The follow is mirrored into the local list of people the user follows.
            Assert.Contains(Run(() => App.dbConnectionManager.GetAllIAmFollowingAsync()), u => u.UserID == anna.Id);

            Tap("tap: " + anna.Name);
            Assert.Contains("== OtherUserPage", Screen);
            Tap("Nicht mehr folgen");
            Assert.Contains("button: Folgen", Screen);
            // Assert.False fails on null too, so the row must still exist with FollowingMe now
            // false.
            Assert.False(anna.Row(me)?.GetProperty("FollowingMe").GetBoolean());
            // Unfollowing also clears the local following list.
            Assert.Empty(Run(() => App.dbConnectionManager.GetAllIAmFollowingAsync()));
        }

        [Fact]
        public void FollowersPageDropsTheEmptyHintOnceAFollowerIsListed()
        {
            var anna = new Fan(Backend, "Anna Beispiel");
            StartOnboarded();
            OpenProfile();
            // With no followers, the page shows the invitation hint instead of a list.
            Tap("0 Abonnenten");
            Assert.Contains("Lade deine Freunde ein", Screen);

            // Anna follows meanwhile; following her back from the page's search stores her as a follower.
            anna.Follow(Settings.UserGUID);
            // The search on FollowersPage finds Anna, and "Abonnieren" follows her back.
            Type("Suche (mind. 5", anna.Name);
            Tap("Abonnieren");
            Tap("tap: " + anna.Name);
            // Visiting her page and coming back makes FollowersPage load again, now with Anna as a
            // follower.
            Tap("iconback");
            Assert.Contains("== FollowersPage", Screen);
            // Anna stands in the search hits and now in the list of followers too.
            Assert.Equal(2, Screen.Split('\n').Count(l => l.Contains("tap: " + anna.Name)));
            Assert.DoesNotContain("Lade deine Freunde ein", Screen);
        }

        [Fact]
        public void OfflineNoFollowAndNoActionMenu()
        {
            var anna = new Fan(Backend, "Anna Beispiel");
            StartOnboarded();
            FindFan(anna.Name);
            // Anna's page is opened while the backend is still reachable, so the page is already
            // loaded when the connection goes.
            Tap("tap: " + anna.Name);
            Offline();
            try
            {
                // The app reuses a connectivity result for 5 seconds, so waiting past that makes
                // the next action see the backend as gone.
                Do("wait 5.5");
                Tap("button: Folgen");
                // Following from the other user's page is refused with a no-update alert.
                Assert.Contains("keine Aktualisierung durchgeführt werden!", Screen);
                Do("answer OK");
                Tap("userprofilesettingsotherusers");
                // The action menu is refused as well.
                Assert.Contains("die Funktion nicht nutzen!", Screen);
                Do("answer OK");
                Tap("iconback");
                // From the search hits, following ends in the "Server nicht erreichbar" alert
                // instead.
                Tap("Abonnieren");
                Assert.Contains("-- alert: Server nicht erreichbar", Screen);
                Do("answer OK");
            }
            finally
            {
                Environment.SetEnvironmentVariable("LANNEVIA_BACKEND", Backend.Url);
            }
            // No relation row was created at all, not even one with FollowingMe false.
            Assert.Null(anna.Row(Settings.UserGUID));
        }

        [Fact]
        public void FindAFanByNameAndFollowFromTheHits()
        {
            var anna = new Fan(Backend, "Anna Beispiel");
            StartOnboarded();
            // Substring(5) of "Anna Beispiel" is "Beispiel", lowercased to "beispiel". A part of
            // the name in another case still finds her, and its eight letters clear the
            // five-letter minimum.
            FindFan(anna.Name.Substring(5).ToLowerInvariant());
            Tap("Abonnieren");
            Assert.Contains(anna.Name + " · Abonniert", Screen);
            // Following from the hits writes FollowingMe on the backend, as following from the
            // profile does.
            Assert.True(anna.Row(Settings.UserGUID)?.GetProperty("FollowingMe").GetBoolean());

            // The hit's label now carries "· Abonniert", and tapping it opens her page with the
            // unfollow button.
            Tap(anna.Name + " · Abonniert");
            Assert.Contains("== OtherUserPage", Screen);
            Assert.Contains("Nicht mehr folgen", Screen);
        }

        [Fact]
        public void SearchNeedsFiveLettersAndSaysWhenNobodyIsFound()
        {
            StartOnboarded();
            // "Anna" has four letters, one short of the minimum.
            FindFan("Anna");
            Assert.Contains("-- alert: Name zu kurz", Screen);
            Do("answer OK");

            // A GUID suffix makes a name that no fan on the shared backend carries.
            Type("Suche (mind. 5", "Niemand-" + Guid.NewGuid().ToString("N"));
            Assert.Contains("-- alert: Nicht gefunden", Screen);
            Do("answer OK");
        }

        [Fact]
        public void InviteContactsByEmailAndWhatsApp()
        {
            StartOnboarded();
            // The app reads the phone's address book from contacts.json in the data folder. Bernd
            // has no e-mail address, so the e-mail list leaves him out. Clara has no phone numbers
            // but an address, so she is listed.
            File.WriteAllText(Path.Combine(Phone.DataFolder, "contacts.json"),
                "[{\"DisplayName\":\"Anna Beispiel\",\"FirstName\":\"Anna\",\"LastName\":\"Beispiel\",\"Emails\":[{\"Type\":\"Home\",\"Address\":\"anna@mail.example\"}],\"Phones\":[{\"Number\":\"+49 170 1234567\"}]}," +
                "{\"DisplayName\":\"Bernd Ohne\",\"LastName\":\"Ohne\",\"Emails\":[],\"Phones\":[{\"Number\":\"+49 170 7654321\"}]}," +
                "{\"DisplayName\":\"Clara Test\",\"LastName\":\"Test\",\"Emails\":[{\"Type\":\"Work\",\"Address\":\"clara@mail.example\"}]}]");
            OpenProfile();
            Tap("Per E-Mail einladen");
            Assert.DoesNotContain("Bernd", Screen);
            Tap("Anna Beispiel");
            Tap("Clara Test");

            // Selected contacts go into the mailto link in the order tapped: Anna as recipient,
            // Clara in cc.
            string mail = HandOff("tap " + Find("E-Mail erstellen"));
            Assert.Contains("[launcher] mailto:anna@mail.example?cc=clara@mail.example&subject=", mail);
            Assert.Contains("euch würde sie bestimmt auch gefallen", mail);

            // The WhatsApp invitation goes out as shared text with the download link.
            string share = HandOff("tap " + Find("Per WhatsApp einladen"));
            Assert.Contains("[share] LanneVia Voting App: Hallo,", share);
            Assert.Contains("https://app-download.example/", share);
        }

        [Fact]
        public void InvitationNeedsContactsAndRecipientsAndIsOfferedOnTheCommunityTabAndInbox()
        {
            StartOnboarded();
            OpenProfile();
            Tap("Per E-Mail einladen");
            // Without contacts.json the app reports no access to contacts; "Später" closes the
            // dialog.
            Assert.Contains("Kein Zugriff", Screen);
            Do("answer Später");

            File.WriteAllText(Path.Combine(Phone.DataFolder, "contacts.json"),
                "[{\"DisplayName\":\"Clara Test\",\"LastName\":\"Test\",\"Emails\":[{\"Type\":\"Work\",\"Address\":\"clara@mail.example\"}]}]");
            Tap("Per E-Mail einladen");
            // Refreshing reads the file written just before, and Clara is listed exactly once.
            Tap("Kontakte aktualisieren");
            Assert.Single(Screen.Split('\n'), l => l.Contains("Clara Test"));
            Tap("E-Mail erstellen");
            // Creating the mail with nobody selected is refused.
            Assert.Contains("-- alert: Keine Empfänger gewählt", Screen);
            Do("answer OK");
            Tap("Clara Test");
            // A second tap deselects Clara, so the mail is refused again.
            Tap("Clara Test");
            Tap("E-Mail erstellen");
            Assert.Contains("-- alert: Keine Empfänger gewählt", Screen);
            Do("answer OK");

            Tap("iconback");
            Tap("Community");
            Tap("Fans");
            // The Fans tab of the community offers its own invitation text.
            Assert.Contains("als 'Fan' angemeldet", HandOff("tap " + Find("Einladen")));

            Tap("Inbox");
            // The inbox's invitation link leads to ShareAppPage, whose first button shares the
            // app.
            Tap("Lade sie ein");
            Assert.Contains("== ShareAppPage", Screen);
            Assert.Contains("[share] LanneVia Voting App", HandOff("tap " + Find("button:")));
        }

        [Fact]
        public void BlockAFanHidesTheirCommentsAndUnblockFromTheSettings()
        {
            var anna = new Fan(Backend, "Anna Beispiel");
            var bernd = new Fan(Backend, "Bernd Zuschauer");
            // Both fans comment before the app starts, so their comments exist on the backend when
            // the question loads.
            anna.Write(MessiOrRonaldo, "Messi natürlich.");
            bernd.Write(MessiOrRonaldo, "Ronaldo!");
            StartOnboarded();
            FindFan(anna.Name);
            Tap("tap: " + anna.Name);
            Tap("userprofilesettingsotherusers");
            // "Blockieren" is chosen from the action menu on Anna's page.
            Do("answer Blockieren");
            Assert.Contains("-- alert: Benutzer geblockt.", Screen);
            Do("answer OK");

            // The block is stored on the user record and also answers the synchronous
            // IsUserBlocked check.
            Assert.True(Run(() => App.dbConnectionManager.RetrieveUserAsync(anna.Id)).isBlocked);
            Assert.True(App.dbConnectionManager.IsUserBlocked(anna.Id));
            // Comments are downloaded again after blocking, so the filter applies to fresh data.
            Assert.True(Run(() => App.dbConnectionManager.RetrieveAllQuestionCommentsAsync(MessiOrRonaldo)));
            var comments = Run(() => App.dbConnectionManager.GetAllQuestionCommentsAsync(MessiOrRonaldo, DateTime.MinValue));
            Assert.Contains(comments, c => c.UserID == bernd.Id);
            // Only Anna's comment is hidden; Bernd's stays.
            Assert.DoesNotContain(comments, c => c.UserID == anna.Id);

            Tap("iconback");
            Tap("Inbox");
            OpenProfile();
            // Blocked users are managed from the profile settings, reached through the inbox and
            // the profile.
            Tap("userprofilesettings.png");
            Tap("Blockierte Benutzer");
            Tap("tap: " + anna.Name);
            Tap("userprofilesettingsotherusers");
            // The same action menu offers "Blockierung aufheben" for a blocked user.
            Do("answer Blockierung aufheben");
            Assert.Contains("-- alert: Benutzer entsperrt", Screen);
            Do("answer OK");
            Tap("iconback");
            // Opening the list again shows it without Anna.
            Tap("Blockierte Benutzer");
            Assert.DoesNotContain(anna.Name, Screen);
            // Unblocking clears the stored isBlocked flag too.
            Assert.False(Run(() => App.dbConnectionManager.RetrieveUserAsync(anna.Id)).isBlocked);
        }

        [Fact]
        public void ReportAFanWithAReasonCancelAndShareNotYet()
        {
            var anna = new Fan(Backend, "Anna Beispiel");
            StartOnboarded();
            FindFan(anna.Name);
            Tap("tap: " + anna.Name);
            Tap("userprofilesettingsotherusers");
            Do("answer Melden");
            Assert.Contains("Warum willst du das Profil melden?", Screen);
            // Cancelling the reason prompt ends the report with no alert and no report sent.
            Do("answer Abbrechen");
            Assert.DoesNotContain("-- alert", Screen);

            Tap("userprofilesettingsotherusers");
            Do("answer Melden");
            // Choosing a reason sends the report.
            Do("answer Bild melden");
            Assert.Contains("-- alert: Melden war erfolgreich", Screen);
            Do("answer OK");

            Tap("userprofilesettingsotherusers");
            // Sharing the profile only answers with a "coming soon" alert.
            Do("answer Dieses Profil teilen");
            Assert.Contains("-- alert: Kommt bald...", Screen);
            Do("answer OK");

            // The backend thanks once: for the report, not for the cancelled one.
            Run(() => App.dbConnectionManager.RetrieveAllNewsAsync());
            Assert.Single(Run(() => App.dbConnectionManager.GetAllNewsAsync()), n => n.NewsType == "ThanksForReporting");
        }

        [Fact]
        public void FanRankingFromTheProfileAndTheCommunityTab()
        {
            // Points are counted over every user of a backend, so this ranking gets a backend of its own.
            using var own = new BackendFixture();
            // Whatever the test does, finally sets LANNEVIA_BACKEND back to the shared backend's
            // Url before the next test runs.
            try
            {
                var anna = new Fan(own, "Anna Beispiel");
                var bernd = new Fan(own, "Bernd Zuschauer");
                anna.Write(MessiOrRonaldo, "Messi natürlich.");
                anna.Write(MessiOrRonaldo, "Und zwar deutlich.");
                bernd.Write(MessiOrRonaldo, "Ronaldo!");
                var carla = new Fan(own, "Carla Neu");
                StartOnboarded();

                OpenProfile();
                Tap("Platz");
                Assert.Contains("== UserRankingPage", Screen);
                // Two comments give Anna 10 points and one gives Bernd 5, so she ranks first.
                Assert.Contains("1. · " + anna.Name + " · 10 Punkte", Screen);
                Assert.Contains("2. · " + bernd.Name + " · 5 Punkte", Screen);
                // A fan without points follows the ranked ones, with no number; the user's own row offers no follow.
                Assert.True(Screen.IndexOf(bernd.Name) < Screen.IndexOf("tap: " + carla.Name + " · 0 Punkte"));
                // Anna, Bernd and Carla each offer a follow button; the user's own row has none,
                // so there are three.
                Assert.Equal(3, Screen.Split('\n').Count(l => l.Contains("button: Abonnieren")));
                // The element right after Bernd's name row is his follow button.
                Do("tap " + (Find(bernd.Name) + 1));
                Assert.Contains(bernd.Name + " · 5 Punkte · Abonniert", Screen);
                // Following from the ranking writes the same backend relation as other ways of
                // following.
                Assert.True(bernd.Row(Settings.UserGUID)?.GetProperty("FollowingMe").GetBoolean());

                // The info link opens the help page on points and the ranking.
                Tap("tap: i");
                Assert.Contains("(web page: https://ranking-help.example/punkte-fan-rangliste/)", Screen);
                Tap("iconback");
                Tap("iconback");
                // Three backs leave the help page, the ranking and the profile.
                Tap("iconback");

                Tap("Community");
                Tap("Rangliste");
                // The community tab shows the same ranking and keeps the follow made on the
                // profile's ranking.
                Assert.Contains("1. · " + anna.Name + " · 10 Punkte", Screen);
                Assert.Contains(bernd.Name + " · 5 Punkte · Abonniert", Screen);
            }
            finally
            {
                Environment.SetEnvironmentVariable("LANNEVIA_BACKEND", Backend.Url);
            }
        }
    }
}
