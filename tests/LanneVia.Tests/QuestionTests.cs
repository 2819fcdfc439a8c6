/*
 * Drives the app's question screens against the shared backend fixture: the inbox and its banners,
 * answering in the carousel, the votings lists and search, interests, new question drafts and
 * sharing. Tests act through taps, typing and swipes on the screen text. They check both what is
 * shown and what the phone stored, read back through Local. Failures are forced by pointing the
 * LANNEVIA_BACKEND environment variable at a path or address with no backend, or by raising the
 * store's in-flight counter. Each such change, like backend configuration set for one test, is
 * undone in a finally block so later steps and tests reach the normal backend.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using LanneVia.Data;
using LanneVia.Helpers;
using LanneVia.Host;
using Xunit;

namespace LanneVia.Tests
{
    /// <summary>The question inbox, answering in the carousel, results, search, interests, new question drafts and sharing.</summary>
    public class QuestionTests : AppDriver
    {
        /// <summary>
        /// Id of the multi-select question "Welche Wettbewerbe schaust du regelmäßig?"; its options
        /// include Bundesliga, Champions League, Europa League and Nationalelf (DFB).
        /// </summary>
        private static readonly Guid Competitions = new Guid("5c2fcd38-0c6e-469a-a0cb-9cc47f7e52a7");
        /// <summary>
        /// Id of a quiz question reached by push once the promo code has been entered.
        /// </summary>
        private static readonly Guid QuizQuestion = new Guid("bc6d5e81-8a95-4f0e-8b34-b643550f720d");

        public QuestionTests(BackendFixture backend) : base(backend) { }

        /// <summary>
        /// Reads the question from the phone's local database; its answer fields show what the app
        /// stored after a tap, for example null when nothing was sent.
        /// </summary>
        private static Questions Local(Guid id) => Phone.Invoke(() => App.dbConnectionManager.GetQuestion(id));

        /// <summary>Taps the element whose whole label is the text (an option, not the question that names it).</summary>
        private string TapLabel(string label)
        {
            // The whole line must read "[n] tap: label", so "Ja" does not match a question that
            // merely contains it, and "Nationalelf (DFB) (1)" matches only the selected option
            // carrying its order number; the captured n is then tapped.
            Match m = Regex.Match(Screen, @"^\s*\[(\d+)\] tap: " + Regex.Escape(label) + @"\s*$", RegexOptions.Multiline);
            Assert.True(m.Success, $"No element \"{label}\" on the screen:\n{Screen}");
            return Do("tap " + m.Groups[1].Value);
        }

        /// <summary>The share of the votes the result card shows for an option.</summary>
        private double Percent(string option)
        {
            // Matches for example "Messi: 12,5 %" or "Messi: 12.5 %"; the groups 12 and 5 give 12
            // + 5/10 = 12.5, so only one decimal digit is read.
            Match m = Regex.Match(Screen, Regex.Escape(option) + @": (\d+)[.,](\d) %");
            Assert.True(m.Success, $"No result for \"{option}\" on the screen:\n{Screen}");
            return double.Parse(m.Groups[1].Value) + double.Parse(m.Groups[2].Value) / 10;
        }

        /// <summary>Runs the commands while the backend's address leads nowhere (a path it does not serve).</summary>
        private void WithBrokenBackend(params string[] commands)
        {
            // The "gone/" suffix keeps the server reachable but sends every request to a path it
            // does not serve; the finally sets the variable back to Backend.Url even if a command
            // throws.
            Environment.SetEnvironmentVariable("LANNEVIA_BACKEND", Backend.Url + "gone/");
            try
            {
                foreach (string command in commands)
                    Do(command);
            }
            finally
            {
                Environment.SetEnvironmentVariable("LANNEVIA_BACKEND", Backend.Url);
            }
        }

        private void OpenVotings(string tab)
        {
            Tap("Votings");
            Tap(tab);
        }

        [Fact]
        public void InboxShowsTheBackendsQuestionsAndOpensThem()
        {
            StartOnboarded();
            Assert.Contains("Für dich ausgewählte Fragen", Screen);
            Assert.Contains("item: Wird der FC Bayern in dieser Saison Meister?", Screen);
            Assert.Contains("Weitere beliebte Fragen", Screen);
            Assert.Contains("item: Wie bewertest du den Saisonstart des BVB?", Screen);
            Assert.Contains("item: Willkommen bei LanneVia!", Screen);

            // The tutorial overlay closes on a tap on its backdrop; the banners (the promo-code quiz) come with the next reload.
            Tap("overlayStackLayout");
            Assert.True(Settings.TutorialCompleted);
            Assert.DoesNotContain("overlayStackLayout", Screen);
            Assert.DoesNotContain("Kneipenquiz Winter", Screen);
            Assert.DoesNotContain("Thema des Monats", Screen);
            // The reload after the overlay is closed brings the banners: the quiz item and the
            // topic of the month.
            Do("swipe " + Find("pull to refresh") + " down");
            Assert.Contains("item: Quiz · Kneipenquiz Winter", Screen);
            // The highlight (priority 10000-49999) is the topic of the month.
            Assert.Contains("Thema des Monats", Screen);
            // Tapping the highlight opens its question with the option "Nein, zu gefährlich".
            Tap("Soll Pyrotechnik in der Kurve erlaubt werden?");
            Assert.Contains("tap: Nein, zu gefährlich", Screen);
            Do("back");

            Tap("Wird der FC Bayern in dieser Saison Meister?");
            Assert.Contains("== QuestionCarouselPage", Screen);
            Assert.Contains("tap: Nein", Screen);
            Do("back");
            // The bell icon leads to the news page and the user icon to the user page.
            Tap("bellicon");
            Assert.Contains("== NewsPage", Screen);
            Do("back");
            Tap("fusericon");
            Assert.Contains("== UserPage", Screen);
        }

        [Fact]
        public void InboxTapsOpenChatsAndTheTutorialCardAndABusyServerHoldsTheRefresh()
        {
            StartOnboarded();
            // A top question answered from the list leaves the tutorial card; the card opens the remaining top questions
            // once. The chat is opened as a chat, and left out of the carousel.
            Tap("item: Wird der FC Bayern");
            // TapLabel picks the option "Ja" itself; the tutorial card then opens the carousel on
            // the remaining top question, the Messi or Ronaldo one.
            TapLabel("Ja");
            Do("back");
            Tap("Starte mit der ersten Frage");
            Assert.Contains("carousel 1/2: 1/1", Screen);
            Assert.Contains("tap: Messi", Screen);
            Do("back");
            Assert.Contains("== RootPage", Screen);
            Assert.True(Settings.TutorialCompleted);
            // A chat opens on the comments page with a join button rather than in the carousel.
            Tap("Fan-Talk: Der Spieltag");
            Assert.Contains("== QuestionCommentsPage", Screen);
            Assert.Contains("Gruppe beitreten", Screen);
            Do("back");
            Tap("Mehr zum Spieltag im Fanshop");
            Assert.Contains("4/4", Screen);
            Do("back");

            // Raising the store's in-flight counter by 100 makes the refresh meet a busy backend;
            // the finally takes the 100 off again, so the second alert below cannot come from the
            // counter.
            Interlocked.Add(ref Backend.Store.InFlight, 100);
            try
            {
                Do("swipe " + Find("pull to refresh") + " down");
            }
            finally
            {
                Interlocked.Add(ref Backend.Store.InFlight, -100);
            }
            Assert.Contains("-- alert: Großer Andrang am Eingangstor", Screen);
            Do("answer Ok");
            // Within two minutes of a busy answer the server is not asked again.
            Do("swipe " + Find("pull to refresh") + " down");
            Assert.Contains("-- alert: Großer Andrang am Eingangstor", Screen);
            Do("answer Ok");
        }

        [Fact]
        public void AnswerInTheCarouselAndASecondUserSeesTheVoteCounted()
        {
            StartOnboarded();
            Tap("Wer ist der bessere Fußballer");
            TapLabel("Messi");
            Assert.True(Percent("Messi") > 0);
            // AnsweredByCurrentUser holds the chosen option's number: 1 for Messi here, and 2 for
            // Ronaldo after the second user answers.
            Assert.Equal(1, Local(MessiOrRonaldo).AnsweredByCurrentUser);
            // Swiping moves to the next question; back on the root page, the answered question has
            // left the inbox list.
            Do("swipe " + Find("carousel") + " left");
            Assert.Contains("tap: Wird der FC Bayern in dieser Saison Meister?", Screen);
            Do("back");
            Assert.Contains("== RootPage", Screen);
            Assert.DoesNotContain("item: Wer ist der bessere Fußballer", Screen);

            // A second user on a second phone.
            StartOnboarded();
            Tap("Wer ist der bessere Fußballer");
            TapLabel("Ronaldo");
            // Both shares above zero show that the first user's vote reached the backend and is
            // counted for the second user.
            Assert.True(Percent("Messi") > 0);
            Assert.True(Percent("Ronaldo") > 0);
            Assert.Equal(2, Local(MessiOrRonaldo).AnsweredByCurrentUser);
        }

        [Fact]
        public void MultiRatingFreeTextAndLinkAnswersFollowTheirRules()
        {
            StartOnboarded();
            // A followed fan has no opinion on the BVB's start, which has no star to show the fan under.
            var fan = new Fan(Backend);
            fan.Post("api/questionanswer", new { QuestionID = new Guid("028cd884-a398-40fc-a968-cf781c87e82d"), Answer = 0 });
            Fan.AppUser(Backend).Follow(fan.Id);
            // Total before answering, to check that the multi answer adds exactly one.
            int players = Local(Competitions).TotalAnswers;
            Tap("Welche Wettbewerbe schaust du");
            // Nothing selected: nothing is sent.
            TapLabel("Senden");
            // Sending with nothing selected stores no answer, so the field stays null.
            Assert.Null(Local(Competitions).AnsweredByCurrentUser);
            // The order number goes, the option's own brackets stay.
            TapLabel("Nationalelf (DFB)");
            // Tapping the option again while it shows its order number clears the selection, so
            // its plain label can be tapped once more below.
            TapLabel("Nationalelf (DFB) (1)");
            foreach (string option in new[] { "Bundesliga", "Champions League", "Europa League", "Nationalelf (DFB)" })
                TapLabel(option);
            // At most MaxAllowedAnswers (3) are taken.
            TapLabel("[3] Senden");
            Assert.True(Percent("Europa League") > 0);
            // A multi answer stores -1 as the single answer and the option numbers of the three
            // taken choices, Bundesliga, Champions League and Europa League, as "1;2;3"; the
            // fourth tap was not taken.
            Assert.Equal(-1, Local(Competitions).AnsweredByCurrentUser);
            Assert.Equal("1;2;3", Local(Competitions).AnsweredByCurrentUserMulti);
            Assert.Equal(players + 1, Local(Competitions).TotalAnswers);

            Do("swipe " + Find("carousel") + " left");
            Assert.Contains("Wie bewertest du den Saisonstart des BVB?", Screen);
            // The fourth empty star (match index 3) records the rating 4, and the share icon
            // appears once the question is answered.
            Do("tap " + Regex.Matches(Screen, @"\[(\d+)\] tap: \(image star00.png\)")[3].Groups[1].Value);
            Assert.Contains("tap: (image btnshare.png)", Screen);
            Assert.Equal(4, Local(new Guid("028cd884-a398-40fc-a968-cf781c87e82d")).AnsweredByCurrentUser);

            Do("swipe " + Find("carousel") + " left");
            Assert.Contains("Mehr zum Spieltag im Fanshop", Screen);
            // The link question shows no raw address; its button hands the address to the browser,
            // and no display error appears.
            Assert.DoesNotContain("[https://shop.example/fanshop]", Screen);
            Assert.Contains("[browser] https://shop.example/fanshop", HandOff("tap " + Find("Zum Fanshop")));
            Assert.DoesNotContain("Die Frage konnte leider nicht angezeigt werden", Screen);

            Do("back");
            Tap("Was sagst du zur neuen Stadionordnung?");
            // An empty free-text answer is not sent; after typing, the stored answer is 0.
            TapLabel("Senden");
            Assert.Null(Local(new Guid("3435fedd-668f-4636-bac9-31cfa2555205")).AnsweredByCurrentUser);
            Type("Deine Antwort", "Zu streng für Stehplätze");
            TapLabel("Senden");
            Assert.Equal(0, Local(new Guid("3435fedd-668f-4636-bac9-31cfa2555205")).AnsweredByCurrentUser);
            Assert.DoesNotContain("Die Frage konnte leider nicht angezeigt werden", Screen);
            Do("back");
            // Aktuell lists the answered rating question but neither the free-text question nor
            // the link question.
            OpenVotings("Aktuell");
            Assert.Contains("row: Wie bewertest du den Saisonstart des BVB?", Screen);
            Assert.DoesNotContain("Stadionordnung", Screen);
            Assert.DoesNotContain("Fanshop", Screen);
        }

        [Fact]
        public void InfoTextOpensAndClosesAndAFailedSaveIsReported()
        {
            StartOnboarded();
            Tap("Wird der FC Bayern in dieser Saison Meister?");
            Assert.DoesNotContain("Gefragt ist deine Einschätzung", Screen);
            // The info text replaces the options while open, so "Nein" is hidden until it is
            // closed again.
            Tap("btnshowinfotext");
            Assert.Contains("Gefragt ist deine Einschätzung zum Saisonende", Screen);
            Assert.DoesNotContain("tap: Nein", Screen);
            Tap("btnhideinfotext");
            Assert.DoesNotContain("Gefragt ist deine Einschätzung", Screen);

            // The option's index is read first; with the broken backend the tap reports a save
            // error and stores no answer, and the same option then succeeds once the backend is
            // back.
            Match no = Regex.Match(Screen, @"\[(\d+)\] tap: Nein");
            WithBrokenBackend("tap " + no.Groups[1].Value);
            Assert.Contains("-- alert: Fehler beim Speichern", Screen);
            Do("answer OK");
            Assert.Null(Local(new Guid("db9c90bb-26a5-4522-8368-bdf27a8bb4fe")).AnsweredByCurrentUser);
            TapLabel("Nein");
            Assert.True(Percent("Nein") > 0);
            // Back closes the carousel.
            Tap("iconbackwhite");
            Assert.Contains("== RootPage", Screen);
        }

        [Fact]
        public void VotingsListAnsweredQuestionsAndOpenTheirResults()
        {
            StartOnboarded();
            Tap("Wer ist der bessere Fußballer");
            TapLabel("Ronaldo");
            Do("back");
            // Beliebt lists the answered question; opening it shows results without the answer
            // buttons.
            OpenVotings("Beliebt");
            Tap("row: Wer ist der bessere Fußballer");
            Assert.Contains("== QuestionCarouselPage", Screen);
            Assert.True(Percent("Ronaldo") > 0);
            Assert.DoesNotContain("tap: Ronaldo", Screen);
            Do("back");

            // "Mein Club" asks the backend for the favourite club's questions and opens one in the popup.
            Tap("Mein Club");
            Tap("row: Wer gewinnt das Nordderby");
            Assert.Contains("== QuestionSinglePopupPage", Screen);
            Assert.Contains("Unentschieden", Screen);
        }

        [Fact]
        public void MoreIconOfAResultOpensTheFriendsAnswers()
        {
            // Four followed fans chose "Champions League", more than the three icons an option shows; one chose "Bundesliga".
            Fan[] fans = Enumerable.Range(0, 5).Select(_ => new Fan(Backend, "Kurvenfan")).ToArray();
            // Each fan gets a photo, then fan 0 answers option 1 (Bundesliga) and fans 1 to 4
            // answer option 2 (Champions League).
            for (int i = 0; i < fans.Length; i++)
            {
                fans[i].Post("api/userphoto", new { NewPhoto = new byte[] { 1 }, FromLibrary = true });
                fans[i].Post("api/questionanswer", new { QuestionID = Competitions, Answer = i == 0 ? 1 : 2 });
            }
            StartOnboarded();
            Tap("Community");
            Tap("Fans");
            Type("Suche (mind. 5", "Kurvenfan");
            foreach (Fan fan in fans)
                Tap("button: Abonnieren");

            OpenVotings("Suche");
            Type("Was suchst du?", "Wettbewerbe");
            Tap("row: Welche Wettbewerbe");
            Tap("imgmore.png");
            Assert.Contains("== QuestionFriendsAnswersPage", Screen);
            // The page lists answers by option: text before "Champions League" holds the
            // Bundesliga answerer, and text between it and "Europa League" holds the four others,
            // so each fan is checked in its own section.
            int cl = Screen.IndexOf("\nChampions League\n"), el = Screen.IndexOf("\nEuropa League\n");
            Assert.Contains(fans[0].Id.ToString(), Screen.Substring(0, cl));
            Assert.All(fans.Skip(1), f => Assert.Contains(f.Id.ToString(), Screen.Substring(cl, el - cl)));
        }

        [Fact]
        public void SearchListsTheBackendsHits()
        {
            StartOnboarded();
            OpenVotings("Suche");
            // Search matches within words, so "Meister" also finds the question about
            // "Meisterschaft" but not the Messi or Ronaldo question.
            Type("Was suchst du?", "Meister");
            Assert.Contains("row: Wird der FC Bayern in dieser Saison Meister?", Screen);
            Assert.Contains("row: Und warum glaubst du nicht an die Meisterschaft?", Screen);
            Assert.DoesNotContain("row: Wer ist der bessere", Screen);
            Tap("row: Wird der FC Bayern");
            Assert.Contains("== QuestionSinglePopupPage", Screen);
            Assert.Contains("Nein", Screen);
        }

        [Fact]
        public void SearchNeedsThreeLettersAndShowsWhenNothingIsFound()
        {
            StartOnboarded();
            OpenVotings("Suche");
            // An empty search raises an alert, and two letters show the three-letter hint.
            Tap("Suchen");
            Assert.Contains("-- alert: Suchbegriff zu kurz", Screen);
            Do("answer OK");
            Type("Was suchst du?", "ab");
            Assert.Contains("Bitte gib mindestens 3 Buchstaben ein.", Screen);
            Do("answer OK");
            Type("Was suchst du?", "Handball");
            Assert.Contains("keine Fragen gefunden", Screen);
            // A proposal is searched as it is; the favourite club (from the next start on) stands for "Lieblingsteam".
            Phone.Start(Phone.DataFolder);
            OpenVotings("Suche");
            // Tapping the favourite-club proposal after the restart searches for the club and
            // finds its derby question.
            Tap("tap: Werder Bremen");
            Assert.Contains("row: Wer gewinnt das Nordderby", Screen);
            Assert.DoesNotContain("keine Fragen gefunden", Screen);
        }

        [Fact]
        public void ChosenInterestIsSavedAndSortsTheInbox()
        {
            StartOnboarded();
            // Before any interest is chosen, the stadium question comes above the BVB question;
            // after Bundesliga is chosen, the order flips.
            Assert.True(Screen.IndexOf("Was sagst du zur neuen Stadionordnung?") < Screen.IndexOf("Wie bewertest du den Saisonstart des BVB?"));
            Tap("fusericon");
            Tap("userprofilesettings");
            Tap("Deine Interessen");
            Tap("tap: Bundesliga");
            // The choice is stored locally as selected right after the tap.
            Assert.True(Phone.Invoke(() => App.dbConnectionManager.GetAllInterestsAsync()).Result.Single(i => i.Interest == "Bundesliga").Selected);
            Do("back");
            Do("back");
            // The backend puts the questions of a chosen interest first.
            Assert.Contains("== RootPage", Screen);
            Assert.True(Screen.IndexOf("Wie bewertest du den Saisonstart des BVB?") < Screen.IndexOf("Was sagst du zur neuen Stadionordnung?"));
        }

        [Fact]
        public void InterestsNeedTheServerAreSentAgainOnLeavingAndAnInterestQuestionResortsTheInbox()
        {
            // Marks the Competitions question as an interest question for this test only; the
            // finally clears the setting so other tests on the shared backend get the plain inbox.
            Backend.Store.SetConfig("InterestsQuestionIds", Competitions.ToString());
            try
            {
                InterestsNeedTheServerAndAnInterestQuestionResortsTheInboxSteps();
            }
            finally
            {
                Backend.Store.SetConfig("InterestsQuestionIds", "");
            }
        }

        private void InterestsNeedTheServerAndAnInterestQuestionResortsTheInboxSteps()
        {
            StartOnboarded();
            // Answering an interest question (config InterestsQuestionIds) reloads the inbox on the way back.
            Tap("Welche Wettbewerbe schaust du");
            TapLabel("Nationalelf (DFB)");
            TapLabel("[1] Senden");
            // Answering sets the reload flag; going back shows the loading text and clears the
            // flag.
            Assert.True(Settings.ReloadQuestionsDueToInterestsChanges);
            Assert.Contains("[loading] Wir sortieren die Fragen-Inbox jetzt nach deinen Interessen", HandOff("back"));
            Assert.False(Settings.ReloadQuestionsDueToInterestsChanges);

            Tap("fusericon");
            Tap("userprofilesettings");
            Tap("Deine Interessen");
            // A choice whose own update the server did not take is sent again when the page is left.
            WithBrokenBackend("tap " + Find("tap: Bundesliga"));
            // The choice is stored locally as selected even though the server did not take it.
            Assert.True(Phone.Invoke(() => App.dbConnectionManager.GetAllInterestsAsync()).Result.Single(i => i.Interest == "Bundesliga").Selected);
            // The app reuses a connectivity result for five seconds.
            Do("wait 5.5");
            // With no server at this address the connectivity check fails, so the tap is refused
            // with an alert and Nationalelf stays unselected.
            Environment.SetEnvironmentVariable("LANNEVIA_BACKEND", "http://127.0.0.1:9/");
            try
            {
                Tap("tap: Nationalelf");
            }
            finally
            {
                Environment.SetEnvironmentVariable("LANNEVIA_BACKEND", Backend.Url);
            }
            Assert.Contains("-- alert: Server nicht erreichbar", Screen);
            Do("answer OK");
            Assert.False(Phone.Invoke(() => App.dbConnectionManager.GetAllInterestsAsync()).Result.Single(i => i.Interest == "Nationalelf").Selected);
            Do("back");
            Do("back");
            // Leaving the page sent the Bundesliga choice again, so the BVB question now comes
            // first.
            Assert.True(Screen.IndexOf("Wie bewertest du den Saisonstart des BVB?") < Screen.IndexOf("Was sagst du zur neuen Stadionordnung?"));
        }

        [Fact]
        public void NewQuestionDraftIsSentToTheBackend()
        {
            StartOnboarded();
            // A six-character random suffix makes the title unique among drafts in the shared
            // store, so Single finds this test's draft. The title is 46 characters, so the counter
            // shows 120 - 46 = 74 Zeichen.
            string title = "Wer wird Torschützenkönig der Hinrunde? " + Guid.NewGuid().ToString("N").Substring(0, 6);
            Tap("Frage stellen");
            Assert.Contains("== CreateNewQuestion", Screen);
            Type("Was möchtest du die Fans fragen?", title);
            Assert.Contains($"{120 - title.Length} Zeichen", Screen);
            Type("Option 1", "Füllkrug");
            Tap("Weitere Optionen");
            // Option 7 can be typed only after "Weitere Optionen" has been tapped.
            Type("Option 7", "Kane");
            Tap("button: Werder Bremen");
            Do("toggle " + Find("switch"));
            Tap("FRAGE ABSCHICKEN");
            Assert.Contains("-- alert: Frage wurde gespeichert", Screen);
            Do("answer OK");
            Assert.Contains("== RootPage", Screen);

            JsonElement draft = Backend.Store.Drafts().Select(d => d.GetProperty("Draft")).Single(d => d.GetProperty("Question").GetString() == title);
            Assert.Equal("Options", draft.GetProperty("QuestionType").GetString());
            Assert.Equal("Füllkrug", draft.GetProperty("Option1").GetString());
            Assert.Equal("Kane", draft.GetProperty("Option7").GetString());
            // Choosing the Werder Bremen button sets AvailableForOptionID, and with the switch
            // toggled the draft carries a display name; the next test, with neither step, gets an
            // empty id and an empty name.
            Assert.Equal("0f1b05ae-b07d-49af-ba24-0f11dbb4a665", draft.GetProperty("AvailableForOptionID").GetString());
            Assert.False(string.IsNullOrEmpty(draft.GetProperty("UserDisplayName").GetString()));
        }

        [Fact]
        public void DraftNeedsATitleAndTwoOptionsAndAFailedSendKeepsThePage()
        {
            StartOnboarded();
            // Draft count before sending, to prove that the failed send stored nothing.
            int drafts = Backend.Store.Drafts().Count;
            Tap("Frage stellen");
            Tap("FRAGE ABSCHICKEN");
            Assert.Contains("Bitte trage deine Frage ein.", Screen);
            Do("answer OK");
            // A title as short as "Wer?" gets the same message as an empty one.
            Type("Was möchtest du die Fans fragen?", "Wer?");
            Tap("FRAGE ABSCHICKEN");
            Assert.Contains("Bitte trage deine Frage ein.", Screen);
            Do("answer OK");
            string title = "Wie gefällt euch das neue Auswärtstrikot? " + Guid.NewGuid().ToString("N").Substring(0, 6);
            Type("Was möchtest du die Fans fragen?", title);
            Type("Option 1", "Gut");
            Tap("FRAGE ABSCHICKEN");
            Assert.Contains("Bitte trage mindestens 2 Antwortmöglichkeiten ein.", Screen);
            Do("answer OK");

            // A rating needs no options; the typed ones are not sent.
            Tap("Sterne-Rating");
            // The failed send keeps the page and adds no draft; the second tap, with the backend
            // back, saves it.
            WithBrokenBackend("tap " + Find("FRAGE ABSCHICKEN"));
            Assert.Contains("-- alert: Fehler beim Speichern", Screen);
            Do("answer OK");
            Assert.Contains("== CreateNewQuestion", Screen);
            Assert.Equal(drafts, Backend.Store.Drafts().Count);
            Tap("FRAGE ABSCHICKEN");
            Assert.Contains("-- alert: Frage wurde gespeichert", Screen);
            Do("answer OK");
            JsonElement draft = Backend.Store.Drafts().Select(d => d.GetProperty("Draft")).Single(d => d.GetProperty("Question").GetString() == title);
            Assert.Equal("Rating5", draft.GetProperty("QuestionType").GetString());
            // The rating draft sends an empty Option1 even though "Gut" was typed.
            Assert.Equal("", draft.GetProperty("Option1").GetString());
            Assert.Equal("00000000-0000-0000-0000-000000000000", draft.GetProperty("AvailableForOptionID").GetString());
            Assert.Equal("", draft.GetProperty("UserDisplayName").GetString());
        }

        [Fact]
        public void ShareIconsOfAQuestionAndAQuizQuestionHandTheTextOn()
        {
            StartOnboarded();
            Tap("Wer ist der bessere Fußballer");
            TapLabel("Messi");
            // The share text quotes the question and the chosen option, followed by the download
            // address.
            string shared = HandOff("tap " + Find("btnshare"));
            Assert.Contains("[share] LanneVia Voting App: Ich habe auf die Frage 'Wer ist der bessere Fußballer: Messi oder Ronaldo?' mit 'Messi' geantwortet.", shared);
            Assert.Contains("https://app-download.example/", shared);
            Do("back");

            // A multi answer names no option.
            Tap("Welche Wettbewerbe schaust du");
            TapLabel("Bundesliga");
            TapLabel("[1] Senden");
            Assert.Contains("[share] LanneVia Voting App: Welche Wettbewerbe schaust du regelmäßig? - Jetzt abstimmen", HandOff("tap " + Find("btnshare")));
            Do("back");

            // The quiz shows its answered questions with a share icon.
            Do($"push question {QuizQuestion} tap");
            Type("Code-Eingabe", "KNEIPENQUIZ");
            Tap("Cool");
            // Answering three quiz questions lets the next push open the ranking, whose next page
            // shows the answered question with a share icon.
            TapLabel("Mario Götze");
            TapLabel("18");
            TapLabel("Keiner davon");
            Do($"push question {QuizQuestion} tap");
            Assert.Contains("== QuizRankingPage", Screen);
            Do("swipe " + Find("pages") + " left");
            Assert.Contains("Wer schoss im WM-Finale 2014 das Siegtor?", Screen);
            Assert.Contains("mit 'Mario Götze' geantwortet", HandOff("tap " + Find("btnshare")));
        }
    }
}
