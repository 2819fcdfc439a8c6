/*
 * Calls the app's data layer directly, with no screen taps, after StartOnboarded has registered a
 * user on the shared backend. One test logs that user in, votes and comments. The other empties
 * the local SQLite questions table and fills it again from the backend.
 */
using System;
using System.Linq;
using LanneVia.Helpers;
using LanneVia.Host;
using SQLite;
using Xunit;

namespace LanneVia.Tests
{
    /// <summary>The data layer through the app's own ConnectionManager, against the backend stand-in.</summary>
    public class DataLayerTests : AppDriver
    {
        public DataLayerTests(BackendFixture backend) : base(backend) { }

        [Fact]
        public void RegisteredUserLogsInAnswersAndComments()
        {
            StartOnboarded();
            var user = Settings.UserGUID;
            Assert.NotEqual(Guid.Empty, user);

            // LoginUser must return the same GUID that onboarding stored in Settings.
            Assert.Equal(user, Run(() => App.dbConnectionManager.LoginUser(user)));

            // Other tests vote on the same backend: the percentages of both options add up to 100.
            var results = Run(() => App.dbConnectionManager.PostQuestionAnswerAsync(MessiOrRonaldo, 2)).ToList();
            // Option 2 has just been voted for, so its share stays above zero whatever other tests
            // voted.
            Assert.True(results.Single(r => r.OptionID == 2).VotesPercent > 0);
            // Rounding the sum absorbs per-option rounding, so 33.33 plus 66.67, or a sum of
            // 99.99, still counts as 100.
            Assert.Equal(100m, Math.Round(results.Sum(r => r.VotesPercent)));

            var comments = Run(() => App.dbConnectionManager.PostQuestionCommentAsync(questionID: MessiOrRonaldo, comment: "Ronaldo, klar."));
            // The returned list has the comment just posted first.
            Assert.Equal("Ronaldo, klar.", comments.First().Comment);
        }

        [Fact]
        public void QuestionsDownloadFillsTheLocalTable()
        {
            StartOnboarded();
            // The table is emptied through a separate connection to the file at PathToDb, so the
            // download starts from zero rows.
            using (var db = new SQLiteConnection(App.dbConnectionManager.PathToDb()))
                db.Execute("DELETE FROM questions");
            Assert.Equal(0, Run(() => App.dbConnectionManager.CountAllQuestionsAsync(true, true)));

            // RetrieveAllQuestionsAsync only reports a bool. The count that follows proves rows
            // were actually written.
            Assert.True(Run(() => App.dbConnectionManager.RetrieveAllQuestionsAsync()));

            Assert.True(Run(() => App.dbConnectionManager.CountAllQuestionsAsync(true, true)) > 0);
            var local = Run(() => App.dbConnectionManager.GetAllQuestionsAsync(true, true, false, false));
            Assert.Contains(local, q => q.ID == MessiOrRonaldo);
        }
    }
}
