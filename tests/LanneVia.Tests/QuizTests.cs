/*
 * Plays the quiz round that the inbox banner opens and checks the results. It covers the promo
 * code page, the questions, the countdown, the ranking and summary pages, hiding quizzes or pubs,
 * and the group field on the profile. Results are checked against the screen dump, the connection
 * manager's view of the round and its questions, and the number of locally stored rounds. Playing
 * needs OpenQuizFromInbox before JoinRound, because the banner appears only after the tutorial
 * overlay is closed and the inbox is pulled. Round and CountdownQuestion are the fixed IDs the
 * tests expect the backend to serve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanneVia.Data;
using LanneVia.Host;
using Xunit;

namespace LanneVia.Tests
{
    /// <summary>Quiz rounds, hiding quizzes and quiz pubs, promo codes and groups on the profile.</summary>
    public class QuizTests : AppDriver
    {
        /// <summary>
        /// The round behind the inbox banner, and the question in it whose answer runs against a
        /// countdown.
        /// </summary>
        private static readonly Guid Round = new Guid("03713f2e-2673-498d-a4be-93884fe7bc57");
        private static readonly Guid CountdownQuestion = new Guid("094c0717-44ed-46cd-9cd5-0ad15cda3451");

        public QuizTests(BackendFixture backend) : base(backend) { }

        /// <summary>
        /// Counts the rounds the app holds locally: 1 while quizzes are shown and 0 once they are
        /// hidden.
        /// </summary>
        private static int LocalRounds() => Run(() => App.dbConnectionManager.GetAllQuizRoundsAsync()).Count;

        /// <summary>The backend's quiz result of the user for the countdown question.</summary>
        private static QuizQuestions BackendCountdownResult() =>
            Run(() => App.dbConnectionManager.RetrieveAllQuizQuestionsAsync(Round)).Single(q => q.QuestionID == CountdownQuestion);

        /// <summary>Onboarded; the tutorial closed and the inbox pulled, so its quiz banner shows; taps the round.</summary>
        private void OpenQuizFromInbox()
        {
            StartOnboarded();
            // Closes the tutorial overlay, which would otherwise cover the inbox.
            Tap("overlayStackLayout");
            // Pulling the inbox fetches the data, and only then does the round's banner appear.
            Do($"swipe {Find("pull to refresh")} down");
            Tap("Kneipenquiz Winter");
            Assert.Contains("== EnterPromoCodePage", Screen);
        }

        /// <summary>From the promo code page with the right code to the first quiz question.</summary>
        private void JoinRound()
        {
            Type("Code-Eingabe", "KNEIPENQUIZ");
            // Confirms the code typed just before, which opens the round's first question.
            Tap("Cool");
            Assert.Contains("== QuizQuestionPage", Screen);
        }

        [Fact]
        public void QuizRoundWithCodeIsPlayedToTheBackendsRankingAndSummary()
        {
            OpenQuizFromInbox();
            JoinRound();
            // Answers the first two questions; the countdown question follows, showing its
            // seconds.
            Tap("Mario Götze");
            Tap("16");
            Assert.Contains("20 Sekunden", Screen);
            // Answers the countdown question within its time.
            Tap("Keiner davon");

            Assert.Contains("== QuizRankingPage", Screen);
            Assert.Contains("Deine erreichten Punkte: 8", Screen);
            Assert.Contains("Die besten drei gewinnen ein Freibier", Screen);
            // The ranking line reads as place, name and points.
            Assert.Contains("1. · Fan · 8 Punkte", Screen);
            Tap("Alle Fragen");
            Assert.Contains("== QuizQuestionsSummaryPage", Screen);
            // Split yields one more piece than there are matches, so this asserts exactly two
            // correct answers.
            Assert.Equal(2, Screen.Split("Du hast richtig geantwortet!").Length - 1);
            Assert.Contains("16\n18", Screen);
            // Nothing was logged as an error on the phone during the round.
            Assert.Empty(Phone.Errors);
        }

        [Fact]
        public void PromoCodePageRefusesAnEmptyOrUnknownCode()
        {
            OpenQuizFromInbox();
            // OK with an empty field gives an alert instead of a request.
            Tap("OK");
            Assert.Contains("-- alert: Keinen Code eingegeben", Screen);
            Do("answer OK");

            // Typing alone submits the code, with no separate tap.
            Type("Code-Eingabe", "FALSCH");
            Assert.Contains("Ups ... da ist wohl was schiefgegangen.", Screen);
            Tap("Noch mal probieren");
            Assert.Contains("== EnterPromoCodePage", Screen);
            // The wrong code stays in the field for the retry.
            Assert.Contains("\"Code-Eingabe\": FALSCH", Screen);
            Assert.False(Run(() => App.dbConnectionManager.GetQuizRoundAsync(Round)).IsParticipating);
        }

        [Fact]
        public void CountdownTimeoutAndLeavingTheQuestionStoreNoAnswer()
        {
            OpenQuizFromInbox();
            JoinRound();
            Tap("Mario Götze");
            Tap("18");
            // The countdown question is now showing but has no final result yet.
            Assert.False(BackendCountdownResult().IsFinalAnswer);
            // 22 seconds outlast the 20-second countdown, which ends the round on its own.
            Do("wait 22");
            Assert.Contains("== QuizRankingPage", Screen);
            // The same first two answers as in the full round give 5 here, without the countdown
            // answer that reached 8 there.
            Assert.Contains("Deine erreichten Punkte: 5", Screen);
            Assert.Equal(0, Run(() => App.dbConnectionManager.GetQuestionAsync(CountdownQuestion)).AnsweredByCurrentUser);

            // Another user leaves the countdown question with the back arrow.
            OpenQuizFromInbox();
            JoinRound();
            Tap("Mario Götze");
            Tap("18");
            // Element 2 is the back arrow on the question page.
            Do("tap 2");
            Assert.Contains("== QuizInfoPage", Screen);
            QuizQuestions left = BackendCountdownResult();
            // Leaving the countdown question stores a final answer that is empty and marked wrong.
            Assert.True(left.IsFinalAnswer);
            Assert.False(left.IsMyAnswerCorrect);
            Assert.Equal("", left.MyAnswerText);
        }

        [Fact]
        public void VotingsListHoldsTheRoundOnlyOnceJoined()
        {
            OpenQuizFromInbox();
            // Element 1 closes the promo code page without joining.
            Do("tap 1");
            Tap("Votings");
            Assert.DoesNotContain("Quiz ·", Screen);

            Tap("Inbox");
            Tap("Kneipenquiz Winter");
            Type("Code-Eingabe", "KNEIPENQUIZ");
            // Typing the right code joins the round, and element 1 then closes the page.
            Do("tap 1");
            Tap("Votings");
            // Once the round is joined, it is listed with the score of 0 it has so far.
            Tap("Quiz · Score: 0");
            Assert.Contains("== QuizQuestionPage", Screen);
            Assert.Contains("Wer schoss im WM-Finale 2014 das Siegtor?", Screen);
        }

        [Fact]
        public void HidingQuizzesStoresTheBlockAndTheProfileShowsThemAgain()
        {
            OpenQuizFromInbox();
            Tap("Teilnehmende Kneipen");
            // Pubs are grouped by city; this pins their order and the row's element number 3.
            Assert.Contains("Bremen\n[3] row: Abseitsfalle · Ostertorsteinweg 3 · 28203 Bremen\nHamburg", Screen);
            Do("tap 1");
            // Declining opens the hide page; a period is picked and element 1 confirms it.
            Tap("Nein Danke");
            Tap("In einem Monat");
            Do("tap 1");
            Assert.Contains("-- alert: Quizrunden ausgeblendet", Screen);
            Do("answer OK");
            Assert.Contains("== RootPage", Screen);
            Assert.DoesNotContain("Kneipenquiz Winter", Screen);
            // Hiding removes the round from local storage as well as from the inbox.
            Assert.Equal(0, LocalRounds());

            Tap("fusericon");
            Assert.Contains("Quizrunden sind für dich ausgeblendet.", Screen);
            Tap("Quiz wieder anzeigen");
            Assert.Contains("-- alert: Quiz wieder aktiv", Screen);
            Assert.Contains("Nimm doch direkt am aktuell laufenden Kneipenquiz Winter-Quiz teil.", Screen);
            Do("answer Großartig!");
            // Showing quizzes again brings the round back locally.
            Assert.Equal(1, LocalRounds());
        }

        [Fact]
        public void HideQuizPageWithoutAChoiceOnlyCloses()
        {
            OpenQuizFromInbox();
            Tap("Nein Danke");
            // A second tap on the same choice leaves no choice made, so closing only returns to
            // the promo code page.
            Tap("Gar nicht mehr");
            Tap("Gar nicht mehr");
            Do("tap 1");
            Assert.Contains("== EnterPromoCodePage", Screen);
            // No block is stored, and the round remains.
            Assert.Equal(Guid.Empty, Phone.Invoke(ConfigValues.HasQuizBlocked));
            Assert.Equal(1, LocalRounds());
        }

        [Fact]
        public void PromoCodeFieldJoinsAKnownGroup()
        {
            StartOnboarded();
            Tap("fusericon");
            Type("Name der Gruppe", "fanclub-nord");
            Tap("Beitreten");
            Assert.Contains("Du wurdest erfolgreich zur Gruppe 'fanclub-nord' hinzugefügt. Viel Spaß!", Screen);
            Do("answer OK");
            // The group is stored under its name in upper case as a user option of kind Gruppe.
            Assert.NotNull(Run(() => App.dbConnectionManager.GetUserOptionAsync("FANCLUB-NORD", "Gruppe")));
        }

        [Fact]
        public void PromoCodeFieldRefusesAnEmptyOrUnknownName()
        {
            StartOnboarded();
            Tap("fusericon");
            Tap("Beitreten");
            Assert.Contains("-- alert: Keinen Namen eingegeben", Screen);
            Do("answer OK");
            Type("Name der Gruppe", "UNBEKANNT");
            Tap("Beitreten");
            Assert.Contains("-- alert: Nicht erfolgreich", Screen);
            Do("answer OK");
        }

        [Fact]
        public void PromoCodeFieldHidesQuizzesOrAdvertsForBlockCodes()
        {
            StartOnboarded();
            Assert.Equal(1, LocalRounds());
            Tap("fusericon");
            Type("Name der Gruppe", "OHNEWERBUNG");
            Tap("Beitreten");
            Assert.Contains("-- alert: Werbung abgeschaltet", Screen);
            Do("answer OK");
            // The advert code leaves the quiz rounds as they were.
            Assert.Equal(1, LocalRounds());

            Type("Name der Gruppe", "BlockQuizForever");
            Tap("Beitreten");
            Assert.Contains("-- alert: Quiz ausgeblendet", Screen);
            Do("answer OK");
            // The quiz block code removes the rounds locally and stores a non-empty block ID.
            Assert.Equal(0, LocalRounds());
            Assert.NotEqual(Guid.Empty, Phone.Invoke(ConfigValues.HasQuizBlocked));
        }
    }
}
