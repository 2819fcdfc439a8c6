/*
 * Shows the chats as a grouped list and opens a chat's comment page when a row or button is
 * tapped. SetChatsListViewData has to run first. It fills the list and stores the first question
 * typed "Support-Chat", which ProposeChat_Clicked opens later. JoinChat_Clicked works from the
 * button's own parameter. It asks the database manager to change the group status and update the
 * question, then restyles that button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using LanneVia.Data;
using NLog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Community
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatsView : ContentView
    {
        readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private Questions supportChat;

        public ChatsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the questions grouped into joined and further groups and remembers the support chat
        /// </summary>
        /// <param name="questions"></param>
        internal void SetChatsListViewData(List<Questions> questions)
        {
            // Membership is read from SortResultsByVotes. Questions with true go into "Meine
            // Gruppen" and those with false go into "Weitere Gruppen".
            var joinedGroups = questions.Where(x => x.SortResultsByVotes == true).ToList();

            QuestionsGrouped grouped1 = new QuestionsGrouped("Meine Gruppen");
            foreach (var question in joinedGroups)
            {
                grouped1.Add(question);
            }

            var groups = questions.Where(x => x.SortResultsByVotes == false).ToList();

            QuestionsGrouped grouped2 = new QuestionsGrouped("Weitere Gruppen");

            for (int row = 0; groups.Count > row; row++)
            {
                // Every even index gets ShowRankingOnResult set. With five further groups, rows 0,
                // 2 and 4 are flagged and rows 1 and 3 are left unchanged.
                if (row % 2 == 0)
                {
                    groups[row].ShowRankingOnResult = true;
                }

                grouped2.Add(groups[row]);
            }

            ObservableCollection<QuestionsGrouped> groupedList = new ObservableCollection<QuestionsGrouped>();

            // An empty section is left out so no header shows without rows. With no questions at
            // all, ItemsSource becomes an empty collection.
            if (grouped1.Count > 0)
            {
                groupedList.Add(grouped1);
            }

            if (grouped2.Count > 0)
            {
                groupedList.Add(grouped2);
            }

            chatsListView.ItemsSource = groupedList;

            var supportChats = questions.Where(x => x.QuestionType == "Support-Chat").ToList();
            if (supportChats != null && supportChats.Count > 0)
            {
                // Only the first match is kept. If nothing matches, supportChat keeps whatever it
                // held before, which is null on the first call.
                supportChat = supportChats.First();
            }
        }


        private void chatsListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            Questions question = (Questions)e.Item;
            Logger.Debug($"Chat of question {question.ID} tapped.");
            // The modal push is not awaited, so the selection reset below runs straight away.
            Navigation.PushModalAsync(new QuestionCommentsPage(question.ID));

            if (e.Item == null)
                return;

            //Workaround?
            ListView listView = sender as ListView;
            // Clearing SelectedItem lets the same row be tapped again and raise ItemTapped once
            // more.
            if (listView != null)
                listView.SelectedItem = null;
        }

        private async void JoinChat_Clicked(object sender, EventArgs e)
        {
            // The button's CommandParameter must hold a Guid, otherwise this cast throws.
            var questionId = (Guid)((Button)sender).CommandParameter;
            Logger.Debug($"Join chat: {questionId} tapped.");

            // The question update and the restyle happen only when ChangeGroupStatus returns true.
            // Otherwise the button stays as it was.
            if (await App.dbConnectionManager.ChangeGroupStatus(questionId, true))
            {
                await App.dbConnectionManager.UpdateQuestionAsync(questionId, null, null, true);

                var joinBtn = (Button)sender;
                joinBtn.FontAttributes = FontAttributes.Bold;
                joinBtn.Text = "Beigetreten";
                joinBtn.BackgroundColor = Color.Transparent;
                joinBtn.TextColor = Color.White;
            }
        }

        private void ProposeChat_Clicked(object sender, EventArgs e)
        {
            Logger.Debug($"Propose chat support chat: {supportChat?.ID} tapped.");

            // If SetChatsListViewData found no support chat, a tap only writes the log line.
            if (supportChat != null)
            {
                Navigation.PushModalAsync(new QuestionCommentsPage(supportChat.ID));
            }
        }
    }
}
