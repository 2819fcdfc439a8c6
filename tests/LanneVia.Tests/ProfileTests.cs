/*
 * Drives the app through the own profile, the edit page, the photo menu, the favourite-team choice
 * and another fan's profile. Each test checks both the rendered screen dump and what the
 * connection manager reads back for the user. A test can start a second time, and the tests then
 * act as a new fan who looks at the first fan's comments. CommentOnQuestion and
 * OpenProfileFromComment both reach the same question by its text from the Votings tab, so a
 * comment written in one start is found from the other. FindAfter turns a place in the screen dump
 * into the element number that "tap N" commands expect.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using LanneVia.Data;
using LanneVia.Helpers;
using LanneVia.Host;
using Xunit;

namespace LanneVia.Tests
{
    /// <summary>Own profile, details, photo, favourite team, another fan's profile, privacy, statistics.</summary>
    public class ProfileTests : AppDriver
    {
        /// <summary>
        /// The question text that CommentOnQuestion and OpenProfileFromComment tap in the Votings
        /// list, so comments written by one fan are read by another on the same question.
        /// </summary>
        private const string Question = "Messi oder Ronaldo";

        public ProfileTests(BackendFixture backend) : base(backend) { }

        [Fact]
        public void HeaderAvatarOpensTheOwnProfileWithItsData()
        {
            StartOnboarded();
            // Writing one comment first is what makes the count line below read zero questions and
            // one comment.
            CommentOnQuestion("Ronaldo hat mehr Titel");
            OpenOwnProfile();
            Assert.Contains("Werder Bremen", Screen);
            // A fan who has just been onboarded follows nobody, so the subscription count is zero.
            Assert.Contains("Abonniert 0 Benutzer", Screen);
            Assert.Contains("Deine Fragen & Kommentare · 0 Fragen · 1 Kommentare", Screen);
            Assert.Contains("Name der Gruppe oder Promocode", Screen);
            Assert.Contains("Per E-Mail einladen", Screen);
        }

        [Fact]
        public void EditedDetailsAreSavedOnTheBackendAndShownInTheProfile()
        {
            StartOnboarded();
            OpenOwnProfile();
            Tap("Profil bearbeiten");
            Tap("Geburtstag wählen");
            // The picker is addressed by the element number Find returns, so the pick command
            // targets it wherever it sits in the dump.
            Do($"pick {Find("date picker")} 01.05.1990");
            // The postcode entry has an empty label, hence the bare selector. The place picker
            // tapped next appears only after a known postcode; the edit-page test below shows that
            // an unknown one leaves it hidden.
            Type("entry \"\":", "28203");
            Do($"pick {Find("Ort wählen")} Bremen");
            Type("editor", "Seit 1990 im Weserstadion");
            Tap("Speichern");

            Assert.Contains("== UserPage", Screen);
            Assert.Contains("Seit 1990 im Weserstadion", Screen);
            Assert.Contains("28203 Bremen", Screen);
            // Age as shown by the page: the year difference, minus one while this year's birthday
            // on the first of the fifth month is still ahead. For example, a run in the third
            // month of year Y expects Y minus the birth year minus one, and a run in the sixth
            // month expects Y minus the birth year.
            int age = DateTime.UtcNow.Year - 1990 - (DateTime.UtcNow.Date < new DateTime(DateTime.UtcNow.Year, 5, 1) ? 1 : 0);
            Assert.Contains(age + " Jahre", Screen);
            User server = Run(() => App.dbConnectionManager.RetrieveUserAsync(Settings.UserGUID));
            // BirthDay is nullable and compared through Date, so a stored time of day does not
            // affect the check.
            Assert.Equal(new DateTime(1990, 5, 1), server.BirthDay?.Date);
            Assert.Equal("Bremen", server.City);
            Assert.Equal("28203", Run(() => App.dbConnectionManager.GetCurrentUserAsync()).Postcode);
        }

        [Fact]
        public void ProfilePhotoIsUploadedFromAFileAndTheAvatarClearsIt()
        {
            StartOnboarded();
            OpenOwnProfile();
            // Padding of zero writes the plain image with no extra bytes.
            string photo = WritePng("photo.png", 0);
            Tap("usericon.png");
            Tap("Foto hochladen");
            // Hands the file path to the file prompt that the upload option opens.
            Do("answer " + photo);
            Tap("button: OK");

            // The avatar address is taken from the dump: an http URL under /images/users/, named
            // by the user GUID with .jpg, plus any trailing characters such as a query. If nothing
            // matches, the group is empty, and the next assert fails.
            string url = Regex.Match(Screen, @"\(image (http\S+/images/users/" + Settings.UserGUID + @"\.jpg\S*)\)").Groups[1].Value;
            Assert.NotEqual("", url);
            // Downloading and comparing byte for byte shows that the backend serves exactly the
            // file that was written.
            using (var http = new HttpClient())
                Assert.Equal(File.ReadAllBytes(photo), http.GetByteArrayAsync(url).Result);

            // The uploaded avatar is tapped by its URL fragment to reopen the picture menu, this
            // time to clear it.
            Tap("/images/users/");
            Tap("Kein eigenes Bild");
            Tap("button: OK");
            Assert.Contains("tap: (image usericon.png)", Screen);
            Assert.Null(Run(() => App.dbConnectionManager.RetrieveUserAsync(Settings.UserGUID)).Picture);
        }

        [Fact]
        public void ChosenFavouriteTeamIsStoredAndTheProfileAndMyClubListFollowIt()
        {
            StartOnboarded();
            OpenOwnProfile();
            Tap("Lieblingsverein wählen");
            Tap("FC Bayern München");

            Assert.Contains("== UserPage", Screen);
            Assert.Contains("FC Bayern München", Screen);
            Assert.Equal("FC Bayern München", Run(() => App.dbConnectionManager.RetrieveUserAsync(Settings.UserGUID)).MyTeam);
            // Back on the root page, the My Club list must follow the new team: it shows that
            // club's question and hides one about the previous club's derby.
            Tap("iconback.png");
            Tap("Votings");
            Tap("Mein Club");
            Assert.Contains("Wird der FC Bayern in dieser Saison Meister?", Screen);
            Assert.DoesNotContain("Nordderby", Screen);
        }

        [Fact]
        public void AnotherFansProfileOpensFromTheirCommentWithTheirDataAndComments()
        {
            // The first fan gets a chosen club so that the second fan can recognise it on the
            // other profile.
            string name = StartAsNamedFan("Hamburger SV");
            CommentOnQuestion("Messi, ganz klar");
            OpenOwnProfile();
            Tap("Deine Fragen & Kommentare");
            Tap("Letzten Kommentare");
            Assert.Contains("Messi, ganz klar", Screen);

            // A second start switches to another fan, who opens the first fan's profile through
            // the picture on their comment.
            StartOnboarded();
            OpenProfileFromComment(name);
            Assert.Contains("== OtherUserPage", Screen);
            Assert.Contains("Hamburger SV", Screen);
            Assert.Contains("Noch keine Fragen gestellt", Screen);
            Assert.Contains("1 Kommentar geschrieben", Screen);
            Assert.Contains(name + " hat bislang noch keine Fragen erstellt.", Screen);
            Tap("Kommentare von " + name);
            Assert.Contains("Messi, ganz klar", Screen);
            // The settings link is missing because this viewer has not hidden their own comments;
            // the last test shows the case where it appears.
            Assert.DoesNotContain("Einstellungen ändern", Screen);
        }

        [Fact]
        public void HiddenCommentsAreStoredAndNotShownToOtherFans()
        {
            string name = StartAsNamedFan();
            CommentOnQuestion("Ronaldo ist der Größte");
            OpenOwnProfile();
            Tap("userprofilesettings.png");
            Tap("Fragen & Kommentare im Profil");
            // Several rows share the Aus and Ein labels, so the toggle is located as the first Aus
            // element after the comments heading.
            Do("tap " + FindAfter("Deine letzten Kommentare", "Aus"));
            // The choice is stored in the local config value before any other fan looks at the
            // profile.
            Assert.False(ConfigValues.ShowCommentsInProfile());

            StartOnboarded();
            OpenProfileFromComment(name);
            // With the setting stored, the other profile reports no comments at all instead of a
            // count with the list hidden.
            Assert.Contains("Noch keine Kommentare geschrieben", Screen);
            Tap("Kommentare von " + name);
            Assert.Contains(name + " hat bislang noch keine Kommentare geschrieben.", Screen);
            Assert.DoesNotContain("Ronaldo ist der Größte", Screen);
        }

        [Fact]
        public void CommunityStatisticsShowTheStoredAnswersAndTheAccordanceWithOtherFans()
        {
            // Three fans answer in turn: the first and last pick the same option and the middle
            // one picks the other. As a result, the last fan agrees 100 with the first and 0 with
            // the second.
            string same = StartAsNamedFan();
            AnswerQuestion("Messi");
            string other = StartAsNamedFan();
            AnswerQuestion("Ronaldo");
            StartOnboarded();
            AnswerQuestion("Messi");

            Tap("Community");
            Tap("Statistik");
            // Only the current fan's own single vote is counted here.
            Assert.Contains("Du hast 1 mal abgestimmt.", Screen);
            // The [^\n]* part keeps the match inside one row, so the name and its percentage come
            // from the same entry.
            Assert.Matches(@"tap: [^\n]*" + same + " · 100", Screen);
            Assert.Matches(@"tap: [^\n]*" + other + " · 0", Screen);
            Tap(same);
            Assert.Contains("== OtherUserPage", Screen);
        }

        // A birthday under 16 years and an unknown postcode are refused, letters are not taken,
        // and a cleared birthday is saved as none.
        [Fact]
        public void EditPageRefusesYoungBirthdaysUnknownPostcodesAndLetters()
        {
            StartOnboarded();
            OpenOwnProfile();
            Tap("Profil bearbeiten");
            Tap("Geburtstag wählen");
            // The date one day short of sixteen years ago is the youngest date that gets refused.
            Do($"pick {Find("date picker")} {DateTime.Today.AddYears(-16).AddDays(1):dd.MM.yyyy}");
            Assert.Contains("Du musst mindestens 16 Jahre sein", Screen);
            Do("answer OK");
            // The appended newline lets the empty birthday entry match even when it is the last
            // line of the dump; the refused date leaves the entry blank.
            Assert.Contains("entry \"Geburtstag wählen\": \n", Screen + "\n");

            Type("entry \"\":", "99999");
            Assert.Contains("Postleitzahl falsch", Screen);
            Do("answer OK");
            Assert.DoesNotContain("Ort wählen", Screen);
            // The selector now includes the typed 99999. After a letter is typed, the entry still
            // reads 99999, so the letter was not taken.
            Type("entry \"\": 99999", "9999a");
            Assert.Contains("entry \"\": 99999", Screen);

            Tap("Geburtstag wählen");
            Do($"pick {Find("date picker")} 01.05.1990");
            // Löschen clears the date that was just picked, so Speichern stores no birthday.
            Tap("Löschen");
            Tap("Speichern");
            Assert.Contains("== UserPage", Screen);
            Assert.Null(Run(() => App.dbConnectionManager.RetrieveUserAsync(Settings.UserGUID)).BirthDay);
        }

        // A photo over 4,000,000 bytes is refused and not uploaded.
        [Fact]
        public void TooLargePhotoIsRefused()
        {
            StartOnboarded();
            OpenOwnProfile();
            Tap("usericon.png");
            Tap("Foto machen");
            // The padding alone is 4,000,000 bytes, and the image bytes push the file over the
            // limit.
            Do("answer " + WritePng("large.png", 4000000));
            Assert.Contains("Foto zu groß", Screen);
            Do("answer OK");
            // The size alert is followed by a failure alert, and both must be answered before the
            // stored user is checked.
            Assert.Contains("Nicht erfolgreich", Screen);
            Do("answer OK");
            Assert.Null(Run(() => App.dbConnectionManager.RetrieveUserAsync(Settings.UserGUID)).Picture);
        }

        // "No club" clears the favourite team on the backend and in the profile.
        [Fact]
        public void NoClubClearsTheFavouriteTeam()
        {
            StartOnboarded();
            OpenOwnProfile();
            Tap("Lieblingsverein wählen");
            Tap("Ich habe keinen Lieblingsverein");
            Assert.Contains("== UserPage", Screen);
            // The club shown before the choice is gone from the profile.
            Assert.DoesNotContain("Werder Bremen", Screen);
            Assert.Null(Run(() => App.dbConnectionManager.RetrieveUserAsync(Settings.UserGUID)).MyTeam);
        }

        // A fan who hides their own comments sees no one else's either, and is offered the
        // settings, where showing them again brings the other fan's comments back.
        [Fact]
        public void OwnHiddenCommentsHideOtherFansCommentsUntilShownAgain()
        {
            string name = StartAsNamedFan();
            CommentOnQuestion("Messi spielt schöner");

            // A new viewer hides their own comments and then goes back twice to reach the root
            // page.
            StartOnboarded();
            OpenOwnProfile();
            Tap("userprofilesettings.png");
            Tap("Fragen & Kommentare im Profil");
            Do("tap " + FindAfter("Deine letzten Kommentare", "Aus"));
            Tap("iconback.png");
            Tap("iconback.png");
            OpenProfileFromComment(name);
            // The comment count is still shown even though the list itself is hidden.
            Assert.Contains("1 Kommentar geschrieben", Screen);
            Tap("Kommentare von " + name);
            Assert.Contains("Du hast in deinen Einstellungen das Anzeigen der Kommentare deaktiviert.", Screen);
            Assert.DoesNotContain("Messi spielt schöner", Screen);

            Tap("Einstellungen ändern");
            Assert.Contains("== UserSettingsPage", Screen);
            // Turning the comments back on in the settings page that was opened from the link.
            Do("tap " + FindAfter("Deine letzten Kommentare", "Ein"));
            // Back leads to the other fan's profile, which now shows the comment and no longer
            // offers the link.
            Tap("iconback.png");
            Assert.Contains("== OtherUserPage", Screen);
            Assert.Contains("Messi spielt schöner", Screen);
            Assert.DoesNotContain("Einstellungen ändern", Screen);
        }

        private void OpenOwnProfile()
        {
            // The avatar in the header opens the own profile.
            Tap("fusericon.png");
            Assert.Contains("== UserPage", Screen);
        }

        /// <summary>A fresh onboarded fan with a name of their own, given as the name page would save it.</summary>
        private string StartAsNamedFan(string club = "Werder Bremen")
        {
            StartOnboarded(club);
            // Eight hex characters of a new GUID give a name that is unique to this run, so
            // looking names up in the dump does not hit other fans.
            string name = "Fan" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // An empty string from SavePseudonymNameAsync is treated as success.
            Assert.Equal("", Run(() => App.dbConnectionManager.SavePseudonymNameAsync(name)));
            return name;
        }

        /// <summary>Writes a comment on the question from the Votings tab and goes back to the RootPage.</summary>
        private void CommentOnQuestion(string text)
        {
            Tap("Votings");
            Tap(Question);
            Tap("btncomment");
            Type("editor", text);
            Tap("send.png");
            Assert.Contains(text, Screen);
            // The first back leaves the comment page and the second leaves the question page.
            Tap("iconback.png");
            Tap("iconbackwhite.png");
            Assert.Contains("== RootPage", Screen);
        }

        /// <summary>Answers the question from the inbox's first-question hint and goes back to the RootPage.</summary>
        private void AnswerQuestion(string option)
        {
            Tap("Starte mit der ersten Frage");
            Tap("tap: " + option);
            // After the vote, the option label is followed by a colon and its result.
            Assert.Contains(option + ": ", Screen);
            Tap("iconbackwhite.png");
            Assert.Contains("== RootPage", Screen);
        }

        /// <summary>Opens the author's profile by a tap on their comment's picture.</summary>
        private void OpenProfileFromComment(string name)
        {
            Tap("Votings");
            Tap(Question);
            Tap("btncomment");
            // Taps the first tappable element after the author's name line, which is the picture
            // on their comment.
            Do("tap " + FindAfter(name + ":", "tap:"));
        }

        /// <summary>The number of the first element holding what after the line holding text.</summary>
        private int FindAfter(string text, string what)
        {
            // Searches only the dump after the first ordinal occurrence of text.
            string rest = Screen.Substring(Screen.IndexOf(text, StringComparison.Ordinal) + text.Length);
            // Takes the bracketed number from the first line holding what; [^\n]* keeps the number
            // and the target on one line. For example, "[12] tap: Aus" gives 12.
            return int.Parse(Regex.Match(rest, @"\[(\d+)\][^\n]*" + Regex.Escape(what)).Groups[1].Value);
        }

        /// <summary>A 1x1 PNG in the data folder, padded with size bytes.</summary>
        private static string WritePng(string name, int size)
        {
            byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC");
            // Written into the phone's data folder, where the app's file prompt can open it.
            string path = Path.Combine(Phone.DataFolder, name);
            // The padding is zero-filled after the image bytes, so the file length is the image
            // length plus size.
            byte[] bytes = new byte[png.Length + size];
            png.CopyTo(bytes, 0);
            File.WriteAllBytes(path, bytes);
            return path;
        }

    }
}
