/*
 * Tests for comments, replies, reactions, edits, reports and group chats. They drive the app
 * through the host's screen with the helpers of AppDriver, and use Fan objects that speak to the
 * same backend over HTTP. Each test lets other fans write first, then starts an onboarded fresh
 * install, acts on the screen, and checks three things: the screen text, the app's local database
 * and what the backend stored. All tests share one backend, so texts are made unique. Elements
 * under a comment are found by their line offset from the comment's own screen line.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using LanneVia.Data;
using LanneVia.Helpers;
using LanneVia.Host;
using Xamarin.Forms;
using Xunit;

namespace LanneVia.Tests
{
    /// <summary>Comments on a question, replies, reactions, edits, reports and group chats.</summary>
    public class CommentTests : AppDriver
    {
        /// <summary>
        /// Ids of chats the backend must already know; the screen shows them as the rows Fan-Talk
        /// and Fanclub Nord, and the support chat opens from the groups list.
        /// </summary>
        private static readonly Guid FanTalk = new Guid("3bc44511-b659-4cd2-9494-38ab0161390f");
        private static readonly Guid FanclubNord = new Guid("4dbe2354-39e4-46d9-b1b0-eda0e9f31517");
        private static readonly Guid SupportChat = new Guid("8f1c2d3e-4b5a-4c6d-9e7f-a0b1c2d3e4f5");

        /// <summary>
        /// The fixture is handed over by xunit through the "app" collection, so every test here
        /// reuses one backend process.
        /// </summary>
        public CommentTests(BackendFixture backend) : base(backend) { }

        /// <summary>
        /// Appends six hex characters of a new Guid, as in "Hallo" becoming "Hallo 3f9a1c". Earlier
        /// tests leave their comments in the shared backend, so a Contains or exact-text lookup
        /// would otherwise match an older comment.
        /// </summary>
        private static string Unique(string text) => text + " " + Guid.NewGuid().ToString("N").Substring(0, 6);

        /// <summary>The number of the n-th element after the screen line that holds the text.</summary>
        private int After(string text, int n)
        {
            // Counting is by lines: n = 2 picks the second line below the first line holding the
            // text.
            string[] lines = Screen.Split('\n');
            int at = Array.FindIndex(lines, l => l.Contains(text));
            // Without this check a missing text gives index -1, and the lookup would silently read
            // line n - 1 from the top of the screen.
            Assert.True(at >= 0, $"No line with \"{text}\" on the screen:\n{Screen}");
            // If the chosen line carries no "[number]", the group is empty and int.Parse throws.
            // That happens when the row layout differs from the constants above.
            return int.Parse(Regex.Match(lines[at + n], @"^\s*\[(\d+)\]").Groups[1].Value);
        }

        /// <summary>The number of the last element whose screen line holds the text.</summary>
        private int Last(string text) =>
            int.Parse(Regex.Match(Screen.Split('\n').Last(l => l.Contains(text) && l.TrimStart().StartsWith("[")), @"\[(\d+)\]").Groups[1].Value);

        // The elements under a comment's row: its author picture, the four reactions, then reply and report or edit.
        private const int Picture = 1, Like = 2, Bored = 4, Reply = 6, ReportOrEdit = 7;

        /// <summary>
        /// Used with the row constants, e.g. TapUnder(text, Like) taps the element two lines below
        /// the comment.
        /// </summary>
        private string TapUnder(string comment, int element) => Do("tap " + After(comment, element));

        /// <summary>From the inbox: the question opens in the carousel, is answered there, and its comments icon opens the comments.</summary>
        private void OpenCommentsFromTheCarousel()
        {
            // Order matters. The question must be answered in the carousel before its comments
            // button is tapped.
            Tap("item: Wer ist der bessere");
            Assert.Contains("Messi oder Ronaldo", Screen);
            Tap("tap: Messi");
            Tap("btncomment");
            Assert.Contains("== QuestionCommentsPage", Screen);
        }

        /// <summary>The text of the n-th element after the screen line that holds the text.</summary>
        private string Under(string text, int n) => Regex.Match(Screen, @"\[" + After(text, n) + @"\] (.*)").Groups[1].Value;

        /// <summary>
        /// Two taps: the Community tab first, then its Gruppen tab, which lists the chats.
        /// </summary>
        private void OpenGroups()
        {
            Tap("tap: Community");
            Tap("tap: Gruppen");
        }

        /// <summary>
        /// Membership is read from the SortResultsByVotes flag of the question the backend returns
        /// for the chat id. Single throws unless exactly one question comes back.
        /// </summary>
        private static bool Member(Fan me, Guid chat) => me.Get("api/questions", "QuestionID", chat).Single().GetProperty("SortResultsByVotes").GetBoolean();

        /// <summary>The view of the comment's cell in the comments list.</summary>
        private static View Cell(string comment) => Phone.Invoke(() =>
            ((ITemplatedItemsView<Cell>)Phone.TopPage().FindByName<ListView>("commentsListView")).TemplatedItems.OfType<ViewCell>()
                .First(c => (c.BindingContext as QuestionComments)?.Comment == comment).View);

        /// <summary>
        /// The fan's comment is written before the app starts, so it is already there when the
        /// comments page loads.
        /// </summary>
        [Fact]
        public void WriteACommentTaggingAFanFromTheCarousel()
        {
            // The name gets its own tag from Fan, so row lookups by name cannot hit a fan from
            // another test.
            var fan = new Fan(Backend, "Tagfan");
            string theirs = Unique("Ronaldo hat mehr Titel");
            fan.Write(MessiOrRonaldo, theirs);
            StartOnboarded();

            OpenCommentsFromTheCarousel();
            Assert.Contains(fan.Name + ": " + theirs, Screen);
            // The fan is followed from their profile, so they are proposed for tagging.
            TapUnder(theirs, Picture);
            Tap("button: Folgen");
            Tap("iconback.png");
            // Typing "@" opens the list of followed fans. That is why the fan is followed first.
            Type("editor", "Messi zaubert @");
            Assert.Contains("Fans, mit denen ich vernetzt bin", Screen);
            // The last matching row is taken; the fan's name is on the screen more than once.
            Do("tap " + Last("row: " + fan.Name));
            Assert.Contains("editor \"\": Messi zaubert @" + fan.Name, Screen);
            Tap("send.png");

            // The chosen tag leaves a trailing space in the sent text. The screen shows it
            // trimmed, while fan.Comment needs the exact stored text, space included.
            string mine = "Messi zaubert @" + fan.Name + " ";
            Assert.Contains("Fan: " + mine.TrimEnd(), Screen);
            // The "\n" appended to Screen lets the empty-editor check pass when the editor is the
            // screen's last line.
            Assert.Contains("editor \"\": \n", Screen + "\n");
            // Comment throws if the backend holds no comment with exactly this text, so this line
            // also proves it was stored.
            Guid id = fan.Comment(MessiOrRonaldo, mine).GetProperty("CommentID").GetGuid();
            Assert.True(fan.HasNews("TaggedInComment", id));
            Assert.NotNull(App.dbConnectionManager.GetQuestionComment(id));

            // The next comment tags nobody.
            string next = Unique("Ohne Markierung");
            Type("editor", next);
            Tap("send.png");
            // A comment without a tag must give the fan no TaggedInComment news.
            Assert.False(fan.HasNews("TaggedInComment", fan.Comment(MessiOrRonaldo, next).GetProperty("CommentID").GetGuid()));
        }

        [Fact]
        public void TaggingFiltersByTheTextAfterTheAtAndADeletedNameIsNoLongerTagged()
        {
            var fan = new Fan(Backend, "Filterfan");
            string theirs = Unique("Ronaldo trifft immer");
            fan.Write(MessiOrRonaldo, theirs);
            StartOnboarded();
            OpenCommentsFromTheCarousel();
            TapUnder(theirs, Picture);
            Tap("button: Folgen");
            Tap("iconback.png");

            // A second type replaces the editor text. "@xyz" matches no followed fan, so the
            // proposal list disappears.
            Type("editor", "Hallo @");
            Type("editor", "Hallo @xyz");
            Assert.DoesNotContain("Fans, mit denen ich vernetzt bin", Screen);
            // The first six letters, lowercased ("filter"), still find the fan, so the filter
            // ignores case.
            Type("editor", "Hallo @" + fan.Name.Substring(0, 6).ToLower());
            Do("tap " + Last("row: " + fan.Name));
            // Deleting a letter of the name drops the tag and the name.
            Type("editor", "Hallo @" + fan.Name.Substring(0, fan.Name.Length - 1));
            // After the tag was broken the editor holds only "Hallo", so both the "@" and the name
            // are gone.
            Assert.Contains("editor \"\": Hallo\n", Screen);
            string mine = Unique("Hallo");
            Type("editor", mine);
            Tap("send.png");

            Guid id = fan.Comment(MessiOrRonaldo, mine).GetProperty("CommentID").GetGuid();
            // The sent text holds no tag, so the fan gets no TaggedInComment news.
            Assert.False(fan.HasNews("TaggedInComment", id));
        }

        [Fact]
        public void UnsentTextIsKeptForTheQuestionAndACommentOfAVanishedQuestionSaysSo()
        {
            StartOnboarded();
            OpenCommentsFromTheCarousel();
            // The unsent text must survive leaving the page and reopening the comments of the same
            // question.
            Type("editor", "Messi ist");
            Tap("iconback.png");
            Tap("btncomment");
            Assert.Contains("editor \"\": Messi ist", Screen);

            // A comment notification for a random, unknown question id: the app alerts, and after
            // OK it does not stay on the comments page.
            Do("push comment " + Guid.NewGuid() + " tap");
            Assert.Contains("-- alert: Frage nicht gefunden", Screen);
            Do("answer OK");
            Assert.DoesNotContain("== QuestionCommentsPage", Screen);
        }

        [Fact]
        public void ReplyToAFansCommentShowsIndentedUnderIt()
        {
            var fan = new Fan(Backend, "Replyfan");
            string theirs = Unique("Ronaldo ist fleissiger");
            Guid parent = fan.Write(MessiOrRonaldo, theirs);
            StartOnboarded();
            OpenCommentsFromTheCarousel();

            // The reply page shows the parent comment and prefills the editor with "@Name,".
            TapUnder(theirs, Reply);
            Assert.Contains("== ReplyPage", Screen);
            Assert.Contains(theirs, Screen);
            Assert.Contains("editor \"\": @" + fan.Name + ",", Screen);
            string reply = "@" + fan.Name + ", Talent schlaegt Fleiss";
            Type("editor", reply);
            Tap("send.png");

            Assert.Contains("== QuestionCommentsPage", Screen);
            // The reply must come below its parent on the screen.
            Assert.True(Screen.IndexOf("Fan: " + reply) > Screen.IndexOf(theirs));
            // The first grid column is 40 wide for a reply and 0 for a top comment. This is the
            // indent.
            Assert.Equal(40, ((Grid)Cell(reply)).ColumnDefinitions[0].Width.Value);
            Assert.Equal(0, ((Grid)Cell(theirs)).ColumnDefinitions[0].Width.Value);
            JsonElement stored = fan.Comment(MessiOrRonaldo, reply);
            Assert.Equal(parent, stored.GetProperty("ParentCommentID").GetGuid());
            // The parent's author is told of the reply through ReplyToMyComment news.
            Assert.True(fan.HasNews("ReplyToMyComment", stored.GetProperty("CommentID").GetGuid()));
        }

        [Fact]
        public void ReactToAFansCommentSwitchTheReactionAndTakeItBack()
        {
            var fan = new Fan(Backend, "Reactfan");
            string theirs = Unique("Messi ist zu klein");
            Guid id = fan.Write(MessiOrRonaldo, theirs);
            StartOnboarded();
            OpenCommentsFromTheCarousel();

            TapUnder(theirs, Like);
            // Each reaction element shows its count and a selected or plain image, so both are
            // checked through the element's text.
            Assert.Equal("tap: 1 (image iconlikeselected.png)", Under(theirs, Like));
            Assert.Equal(1, fan.Comment(MessiOrRonaldo, theirs).GetProperty("Likes").GetInt32());

            // Another reaction takes the place of the first one.
            TapUnder(theirs, Bored);
            Assert.Equal("tap: 0 (image iconlike.png)", Under(theirs, Like));
            Assert.Equal("tap: 1 (image iconboredselected.png)", Under(theirs, Bored));
            Assert.Equal("Bored", App.dbConnectionManager.GetQuestionComment(id).MyReaction);
            JsonElement stored = fan.Comment(MessiOrRonaldo, theirs);
            Assert.Equal(0, stored.GetProperty("Likes").GetInt32());
            Assert.Equal(1, stored.GetProperty("Bored").GetInt32());

            // A second tap takes it back.
            TapUnder(theirs, Bored);
            Assert.Equal("tap: 0 (image iconbored.png)", Under(theirs, Bored));
            Assert.Null(App.dbConnectionManager.GetQuestionComment(id).MyReaction);
            Assert.Equal(0, fan.Comment(MessiOrRonaldo, theirs).GetProperty("Bored").GetInt32());
        }

        [Fact]
        public void EditYourOwnCommentShowsItWithTheEditedMark()
        {
            StartOnboarded();
            OpenCommentsFromTheCarousel();
            string mine = Unique("Messi ist der Groesste");
            Type("editor", mine);
            Tap("send.png");

            // Under one's own comment the element at ReportOrEdit opens the edit page instead of a
            // report.
            TapUnder(mine, ReportOrEdit);
            Assert.Contains("== EditCommentPage", Screen);
            Assert.Contains("editor \"\": " + mine, Screen);
            string edited = mine + " aller Zeiten";
            Type("editor", edited);
            Tap("send.png");

            Assert.Contains("== QuestionCommentsPage", Screen);
            // The edited text is shown with the mark "(bearbeitet)". The backend keeps that mark
            // in EditedText.
            Assert.Contains("Fan: " + edited + " (bearbeitet)", Screen);
            // AppUser reads with the app's own identity from its settings.
            JsonElement stored = Fan.AppUser(Backend).Comment(MessiOrRonaldo, edited);
            Assert.Equal("(bearbeitet)", stored.GetProperty("EditedText").GetString());
        }

        [Fact]
        public void ReportAFansCommentWithAReason()
        {
            var fan = new Fan(Backend, "Reportfan");
            string theirs = Unique("Alle Messi-Fans sind ahnungslos");
            fan.Write(MessiOrRonaldo, theirs);
            StartOnboarded();
            OpenCommentsFromTheCarousel();

            TapUnder(theirs, ReportOrEdit);
            Assert.Contains("-- action sheet: Warum meldest du diesen Kommentar?", Screen);
            Do("answer Missbräuchlicher Inhalt");
            Assert.Contains("-- alert: Danke ...", Screen);
            Do("answer Gern geschehen");
            // Single with a predicate demands exactly one ThanksForReporting item. The install is
            // fresh, so there is no older one.
            Assert.Single(Fan.AppUser(Backend).Get("api/news"), n => n.GetProperty("NewsType").GetString() == "ThanksForReporting");
        }

        [Fact]
        public void ReportAMessageInAGroupChat()
        {
            var fan = new Fan(Backend, "Groupfan");
            string theirs = Unique("Wer das liest, ist doof");
            fan.Write(FanclubNord, theirs);
            StartOnboarded();
            OpenGroups();
            Tap("row: Fanclub Nord");

            // In a group chat the report icon is the third element under a message, not at the
            // comments page's ReportOrEdit offset.
            Assert.Equal("tap: (image iconreport.png)", Under(theirs, 3));
            Do("tap " + After(theirs, 3));
            Do("answer Unangemessener Inhalt");
            Assert.Contains("-- alert: Danke ...", Screen);
            Assert.Single(Fan.AppUser(Backend).Get("api/news"), n => n.GetProperty("NewsType").GetString() == "ThanksForReporting");
        }

        [Fact]
        public void ReportCancelledSendsNothingAndAFailedReportSaysSo()
        {
            var fan = new Fan(Backend, "Reportfan");
            string theirs = Unique("Ronaldo-Fans sind ahnungslos");
            fan.Write(MessiOrRonaldo, theirs);
            StartOnboarded();
            OpenCommentsFromTheCarousel();
            var me = Fan.AppUser(Backend);

            TapUnder(theirs, ReportOrEdit);
            // Cancelling the action sheet must show no alert and make no news.
            Do("answer Abbrechen");
            Assert.DoesNotContain("-- alert", Screen);
            Assert.DoesNotContain(me.Get("api/news"), n => n.GetProperty("NewsType").GetString() == "ThanksForReporting");

            // A server that does not take the report answers with an error.
            Environment.SetEnvironmentVariable("LANNEVIA_BACKEND", Backend.Url + "gone/");
            // Backend.BaseUri reads LANNEVIA_BACKEND on every request, so requests now get "/gone"
            // before their path. The backend then answers with an error, which makes the report
            // fail.
            try
            {
                TapUnder(theirs, ReportOrEdit);
                Do("answer Spam oder Betrug");
            }
            finally
            {
                // The real base is restored even if a step throws, so later tests reach the
                // backend. The failure alert is already on the kept screen.
                Environment.SetEnvironmentVariable("LANNEVIA_BACKEND", Backend.Url);
            }
            Assert.Contains("-- alert: Fehler beim Speichern", Screen);
            Assert.DoesNotContain(me.Get("api/news"), n => n.GetProperty("NewsType").GetString() == "ThanksForReporting");
        }

        [Fact]
        public void EmptyTextsAreNotSentFromTheCommentReplyAndEditPages()
        {
            StartOnboarded();
            OpenCommentsFromTheCarousel();
            var me = Fan.AppUser(Backend);
            // Baseline taken before any send, so the final check counts only what this test added.
            int count = me.Comments(MessiOrRonaldo).Length;

            // An empty send on the comments page stays silent, with no alert.
            Type("editor", "");
            Tap("send.png");
            Assert.DoesNotContain("-- alert", Screen);
            string mine = Unique("Messi bleibt Messi");
            Type("editor", mine);
            Tap("send.png");

            TapUnder(mine, Reply);
            Type("editor", "");
            Tap("send.png");
            // Sending empty text on the reply page stays on that page; the same holds for the edit
            // page below.
            Assert.Contains("== ReplyPage", Screen);
            Tap("iconback.png");

            TapUnder(mine, ReportOrEdit);
            Type("editor", "");
            Tap("send.png");
            Assert.Contains("== EditCommentPage", Screen);
            // Only the one non-empty comment reached the backend.
            Assert.Equal(count + 1, me.Comments(MessiOrRonaldo).Length);
            Assert.DoesNotContain("-- alert", Screen);
        }

        [Fact]
        public void GroupChatsListJoinChatLeaveAndJoinAgain()
        {
            var fan = new Fan(Backend, "Chatfan");
            // The fan subscribes to the chat before writing in it.
            fan.Post("api/chats", new { QuestionId = FanTalk, Subscribe = true });
            string theirs = Unique("Wer faehrt mit zum Auswaertsspiel?");
            fan.Write(FanTalk, theirs);
            StartOnboarded();
            var me = Fan.AppUser(Backend);

            OpenGroups();
            Assert.Contains("Weitere Gruppen", Screen);
            // The join button is the element right under the chat's row.
            Assert.Equal("button: Beitreten", Under("row: Fan-Talk", 1));
            Do("tap " + After("row: Fan-Talk", 1));
            Assert.Equal("button: Beigetreten", Under("row: Fan-Talk", 1));
            Assert.True(Member(me, FanTalk));
            Tap("tap: Gruppen");
            Assert.Contains("Meine Gruppen", Screen);
            // After joining, the chat moves under "Meine Gruppen". Its row ends with a ● and a
            // count of unread messages.
            Assert.Matches(@"row: Fan-Talk: Der Spieltag · .* · ● \d+", Screen);

            Tap("row: Fan-Talk");
            Assert.Contains("== QuestionCommentsPage", Screen);
            Assert.Contains(fan.Name + ": " + theirs, Screen);
            string mine = Unique("Ich bin dabei");
            Type("editor", mine);
            Tap("send.png");
            Assert.Contains("Fan: " + mine, Screen);
            fan.Comment(FanTalk, mine);

            // The options menu offers leaving. After that the page shows a join button, and the
            // backend no longer lists the app user as a member.
            Tap("iconoptions.png");
            Do("answer Gruppe verlassen");
            Assert.Contains("button: Gruppe beitreten", Screen);
            Assert.False(Member(me, FanTalk));
            Tap("button: Gruppe beitreten");
            Assert.DoesNotContain("Gruppe beitreten", Screen);
            Assert.True(Member(me, FanTalk));

            // Read back on the next start; what was opened counts as read.
            Restart();
            OpenGroups();
            Assert.Contains("Meine Gruppen", Screen);
            Assert.Matches(@"row: Fan-Talk: Der Spieltag · .*" + Regex.Escape(mine) + "[^●\n]*\n", Screen);
        }

        [Fact]
        public void SupportChatOpensFromTheGroupsListAndChatMessagesStopAt280Characters()
        {
            StartOnboarded();
            OpenGroups();
            // This button opens the support chat. It has no join button and no options menu.
            Tap("button: Neue Gruppe vorschlagen");
            Assert.Contains("== QuestionCommentsPage", Screen);
            Assert.Contains("tap: LanneVia-Support", Screen);
            Assert.DoesNotContain("Gruppe beitreten", Screen);
            Assert.DoesNotContain("iconoptions.png", Screen);

            // More than 300 characters, to pass the limit.
            string mine = Unique("Bitte eine Gruppe fuer Fans aus Kiel") + new string('!', 300);
            Type("editor", mine);
            Tap("send.png");
            // The message is cut to its first 280 characters, both on screen and in the backend;
            // Comment throws if the stored text differs. The support chat shows no reply icons.
            Assert.Contains(": " + mine.Substring(0, 280) + "\n", Screen);
            Assert.DoesNotContain("iconreply.png", Screen);
            Fan.AppUser(Backend).Comment(SupportChat, mine.Substring(0, 280));
        }

        [Fact]
        public void ChatPageShowsTheChatsMessagesAndPostsNewOnes()
        {
            var fan = new Fan(Backend, "Chatfan");
            string theirs = Unique("Anstoss ist um halb vier");
            fan.Write(FanTalk, theirs);
            StartOnboarded();

            // The page is pushed on the UI thread through Phone.Invoke, which does not refresh the
            // kept screen. The "show" that follows does.
            Phone.Invoke(() => Phone.App.MainPage.Navigation.PushModalAsync(new Views.Chat.ChatPage(App.dbConnectionManager.GetQuestion(FanTalk))));
            Do("show");
            Assert.Contains("== ChatPage", Screen);
            Assert.Contains(fan.Name + ": " + theirs, Screen);
            string mine = Unique("Danke fuer die Info");
            Type("editor", mine);
            // This page has its own Senden button in place of the send.png image.
            Tap("tap: Senden");
            Assert.Contains("Fan: " + mine, Screen);
            Assert.Contains(fan.Name + ": " + theirs, Screen);
            fan.Comment(FanTalk, mine);
        }
    }
}
