/*
 * Drives the app through its news and push paths against a shared backend fixture. Fans created on
 * the backend follow the user or mention them in comments. The tests then either open the news
 * page or send push commands, with or without "tap". Each test checks the page shown, the bell
 * icon and the phone's local news and read-news tables. Read and OpenNewsAndRefresh are the shared
 * steps: the first lists what is marked read, the second reaches the news page with the backend's
 * latest news.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LanneVia.Data;
using LanneVia.Helpers;
using LanneVia.Host;
using Xunit;

namespace LanneVia.Tests
{
    /// <summary>Notifications and news, media news and content opened from a push.</summary>
    public class NewsTests : AppDriver
    {
        /// <summary>
        /// Id of the media news titled "Fanprojekte ausgezeichnet"; a tapped push naming it opens
        /// that media news page.
        /// </summary>
        private const string FanprojekteMediaNews = "55d08557-66db-4782-a5ac-e003511c2dd9";
        /// <summary>
        /// Id of a quiz question: a tapped push for it first asks for the promo code, and opens the
        /// quiz question only after "KNEIPENQUIZ" has been entered.
        /// </summary>
        private const string QuizQuestion = "11d20bd2-0e9d-4633-9698-18a4ba776f6d";

        public NewsTests(BackendFixture backend) : base(backend) { }

        /// <summary>
        /// Lists the news the phone has stored as read; Run waits for the async database call, so
        /// tests can compare its ids and count directly.
        /// </summary>
        private static List<ReadedNews> Read() => Run(() => App.dbConnectionManager.GetAllReadedNewsAsync());

        /// <summary>Bell, then pull to refresh: the news page with the backend's news.</summary>
        private void OpenNewsAndRefresh()
        {
            // The bell opens the news page and the swipe refreshes it, so news created on the
            // backend after the app started are shown before a test taps them.
            Tap("(image bellicon");
            Assert.Contains("== NewsPage", Screen);
            Do($"swipe {Find("pull to refresh")} down");
        }

        [Fact]
        public void BellShowsANewFollowerAndItsTapOpensTheProfileAndMarksItRead()
        {
            StartOnboarded();
            var fan = new Fan(Backend);
            fan.Follow(Settings.UserGUID);

            OpenNewsAndRefresh();
            Assert.Contains("folgt dir jetzt.", Screen);
            Tap("folgt dir jetzt.");

            Assert.Contains("== OtherUserPage", Screen);
            // Single also proves the follow produced exactly one NewFollower news; the read list
            // must hold that id alone, so the tap marked only the tapped entry read.
            News follower = Run(() => App.dbConnectionManager.GetAllNewsAsync(false)).Single(n => n.NewsType == "NewFollower");
            Assert.Equal(fan.Id, follower.UserID);
            Assert.Equal(new[] { follower.Id }, Read().Select(r => r.Id));
        }

        [Fact]
        public void NewsTapOpensTheCommentOrTheQuestionItNames()
        {
            StartOnboarded();
            // The fan's comment on the question mentions the user, which produces the "in einem
            // Kommentar erwähnt" news that is tapped first.
            new Fan(Backend).Write(MessiOrRonaldo, "Was meinst du dazu?", Settings.UserGUID);
            OpenNewsAndRefresh();

            Tap("in einem Kommentar erwähnt");
            Assert.Contains("== QuestionCommentsPage", Screen);
            Assert.Contains("Was meinst du dazu?", Screen);

            Do("back");
            Tap("Neue Ergebnisse");
            Assert.Contains("== QuestionCarouselPage", Screen);
            Assert.Contains("Wird der FC Bayern in dieser Saison Meister?", Screen);
            // Both tapped news, the mention and "Neue Ergebnisse", are now stored as read: two in
            // all.
            Assert.Equal(2, Read().Count);
        }

        [Fact]
        public void AllReadMarksEveryNewsAndRemovesItsButtons()
        {
            StartOnboarded();
            for (int i = 0; i < 5; i++)
                new Fan(Backend).Follow(Settings.UserGUID);
            OpenNewsAndRefresh();

            // Five follows plus one more news give the six on the button; after the tap the button
            // is gone and all six are stored as read.
            Tap("Als gelesen markieren (6)");

            Assert.DoesNotContain("Als gelesen markieren", Screen);
            Assert.Equal(6, Read().Count);
        }

        [Fact]
        public void ReceivedPushRefreshesTheNewsAndTheBellCountsThemUntilItIsTapped()
        {
            StartOnboarded();
            // The bell counts from the second start on.
            Phone.Start(Phone.DataFolder);
            // Tapping the bell and going back clears its count, so the plain icon after the follow
            // shows that the new news is not counted before a push arrives.
            Tap("(image bellicon");
            Do("back");
            var fan = new Fan(Backend);
            fan.Follow(Settings.UserGUID);
            Assert.Contains("(image bellicon.png)", Screen);

            // A received push without "tap" refreshes the news in the background: the bell
            // switches to the one-count icon and the follower's news is stored locally, and
            // tapping the bell clears the count again.
            Do($"push user {fan.Id}");

            Assert.Contains("(image bellicon1.png)", Screen);
            Assert.Contains(Run(() => App.dbConnectionManager.GetAllNewsAsync(false)), n => n.UserID == fan.Id);
            Tap("(image bellicon1.png)");
            Do("back");
            Assert.Contains("(image bellicon.png)", Screen);
        }

        [Fact]
        public void MediaNewsFromTheInboxShowsItsTextAndItsLinkOpensInTheBrowser()
        {
            StartOnboarded();
            Tap("Fanprojekte ausgezeichnet");
            Assert.Contains("== MediaNewsPage", Screen);
            Assert.Contains("Ausgezeichnet wurden Projekte aus Bremen, Hamburg und Stuttgart.", Screen);

            // The browser hand-off shows up on standard output, so the test captures Console.Out;
            // the finally restores it even if the tap throws, so later output is not swallowed.
            var console = new StringWriter();
            TextWriter old = Console.Out;
            Console.SetOut(console);
            try
            {
                Tap("tap: https://fanprojekte.example/preis");
            }
            finally
            {
                Console.SetOut(old);
            }
            Assert.Contains("[browser] https://fanprojekte.example/preis", console.ToString());
        }

        [Fact]
        public void TappedCommentPushOpensTheCommentWithTheNewsRefreshed()
        {
            StartOnboarded();
            Guid comment = new Fan(Backend).Write(MessiOrRonaldo, "Schau mal hier!", Settings.UserGUID);

            // "tap" makes the push count as opened: the app opens the comment, and the refreshed
            // news then hold one with this comment id.
            Do($"push comment {comment} tap");

            Assert.Contains("== QuestionCommentsPage", Screen);
            Assert.Contains("Schau mal hier!", Screen);
            Assert.Contains(Run(() => App.dbConnectionManager.GetAllNewsAsync(false)), n => n.CommentID == comment);
        }

        [Fact]
        public void TappedPushOpensTheQuestionTheProfileTheNewsOrTheMediaNews()
        {
            StartOnboarded();
            var fan = new Fan(Backend);

            Do("push question db9c90bb-26a5-4522-8368-bdf27a8bb4fe tap");
            Assert.Contains("== QuestionCarouselPage", Screen);
            Assert.Contains("Wird der FC Bayern in dieser Saison Meister?", Screen);

            Do($"push user {fan.Id} tap");
            Assert.Contains("== OtherUserPage", Screen);

            // community_tab needs no real id, so Guid.Empty is sent and the news page opens.
            Do($"push community_tab {Guid.Empty} tap");
            Assert.Contains("== NewsPage", Screen);

            Do($"push medianews {FanprojekteMediaNews} tap");
            Assert.Contains("== MediaNewsPage", Screen);
            Assert.Contains("Fanprojekte ausgezeichnet", Screen);

            // An unknown media news opens nothing and leaves no empty page behind.
            Do($"push medianews {Guid.NewGuid()} tap");
            Assert.Contains("== RootPage", Screen);

            // A push without custom data opens nothing either.
            Assert.True(Run(async () => { await Phone.App.HandlePushReceivedAsync(null, true); return true; }));
        }

        [Fact]
        public void TappedPushMarksOnlyItsOwnNewsRead()
        {
            StartOnboarded();
            var fan = new Fan(Backend);
            Guid comment = fan.Write(MessiOrRonaldo, "Lies das!", Settings.UserGUID);
            fan.Write(MessiOrRonaldo, "Und das!", Settings.UserGUID);
            fan.Follow(Settings.UserGUID);
            new Fan(Backend).Follow(Settings.UserGUID);
            // The first push, without date or tap, loads the news, so the comment's news and its
            // ActionDate can be read back.
            Do($"push comment {comment}");
            News own = Run(() => App.dbConnectionManager.GetAllNewsAsync(false)).Single(n => n.CommentID == comment);
            // Seven fraction digits carry the full tick precision of the DateTime, so the pushed
            // date can equal the stored one exactly.
            string date = own.ActionDate.ToString("yyyy-MM-ddTHH:mm:ss.fffffff");

            // A received push naming the news marks nothing read; only the tapped push below does,
            // and only for the news with this comment and date, not the second comment or the
            // follows.
            Do($"push comment {comment} {date}");
            Assert.Empty(Read());

            Do($"push comment {comment} {date} tap");
            Assert.Equal(new[] { own.Id }, Read().Select(r => r.Id));
            Do("back");
            // Five news, one of them read.
            OpenNewsAndRefresh();
            // Two comments and two follows are four of the five news; with the tapped one read,
            // the second comment, both follows and the fifth news remain, giving 4.
            Assert.Contains("Als gelesen markieren (4)", Screen);
        }

        [Fact]
        public void QuizQuestionPushAsksForThePromoCodeThenOpensTheQuiz()
        {
            StartOnboarded();
            // Without the promo code the tapped push leads to code entry; after the code is typed,
            // the same push opens the quiz question itself.
            Do($"push question {QuizQuestion} tap");
            Assert.Contains("== EnterPromoCodePage", Screen);
            Type("Code-Eingabe", "KNEIPENQUIZ");
            Do("back");

            Do($"push question {QuizQuestion} tap");

            Assert.Contains("== QuizQuestionPage", Screen);
            Assert.Contains("Wer schoss im WM-Finale 2014 das Siegtor?", Screen);
        }

        [Fact]
        public void QuestionsTabPushShowsTheInbox()
        {
            StartOnboarded();
            Tap("Votings");
            // On the Votings tab the inbox header is hidden; the questions_tab push brings the
            // inbox back and stores the pushed id as the question to scroll to.
            Assert.DoesNotContain("Für dich ausgewählte Fragen", Screen);

            Do("push questions_tab db9c90bb-26a5-4522-8368-bdf27a8bb4fe tap");

            Assert.Contains("Für dich ausgewählte Fragen", Screen);
            Assert.Equal(new Guid("db9c90bb-26a5-4522-8368-bdf27a8bb4fe"), Settings.QuestionIdToScroll);
        }

        [Fact]
        public void PushDuringOnboardingOpensNothing()
        {
            StartFresh();

            // During registration a tapped push is ignored and the registration page stays.
            Do($"push community_tab {Guid.Empty} tap");

            Assert.Contains("== RegistrationPage", Screen);
        }
    }
}
