/*
 * Shows a list of news items, opens a modal page for whichever item is tapped, and reloads the
 * list when the user pulls to refresh. The tap handler chooses the target page from the item's
 * fields: rejected-question notices, comments, questions and, failing those, users. ShowNews fills
 * the XAML list allNews, which both handlers also reset afterwards. While a tap is handled the
 * whole view is disabled.
 */
using LanneVia.Data;
using LanneVia.Helpers;
using LanneVia.Views.UserProfile;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace LanneVia.Views.Community
{
    public partial class NewsView : ContentView
    {
        private readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public NewsView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The branch order decides the target page. A QuestionRejected item opens the rules page
        /// even if it carries IDs. Otherwise a CommentID wins over a QuestionID, and an item with
        /// neither opens a user page.
        /// </summary>
        public async void OnNewsItemTapped(object sender, EventArgs e)
        {
            // Blocks further taps until the modal push below has completed and the view is enabled
            // again.
            this.IsEnabled = false;
            Logger.Debug("OnNewsTappedInNewsView -> Start.");

            General.TrackDebugEvent("OnNewsTapped -> Start.");

            ListView lstView = sender as ListView;
            // Clearing the selection right away keeps the row from staying highlighted while the
            // modal page is open.
            News selectedNewsItem = (News)lstView.SelectedItem;
            lstView.SelectedItem = null;

            if (selectedNewsItem.NewsType == "QuestionRejected")
            {
                General.TrackEvent("User opens rules from news page");
                await this.Navigation.PushModalAsync(new WebSiteModalPage("Community-Richtlinien", new Uri("https://community.example/faq/")));
            }
            else if (selectedNewsItem.CommentID != null)
            {
                General.TrackEvent("User opens commentpage from news page");
                // A comment item must also carry its QuestionID, because the comments page is
                // opened for that question. commentGUID is only logged.
                Guid currentQuestionGUID = selectedNewsItem.QuestionID.Value;
                Guid commentGUID = selectedNewsItem.CommentID.Value;

                Logger.Debug("Display comment '{0}' on question '{1}'.", commentGUID.ToString(), currentQuestionGUID.ToString());
                General.TrackDebugEvent("Display comment '" + commentGUID.ToString() + "' on question '" + currentQuestionGUID.ToString() + "'.");

                QuestionCommentsPage questionCommentsPage = new QuestionCommentsPage(currentQuestionGUID, new Guid());
                await this.Navigation.PushModalAsync(questionCommentsPage);
            }
            else if (selectedNewsItem.QuestionID != null)
            {
                General.TrackEvent("User opens question from news page");
                Guid questionID = selectedNewsItem.QuestionID.Value;
                Logger.Debug("Display question '" + questionID.ToString() + "'.");
                General.TrackDebugEvent("Display question '" + questionID.ToString() + "'.");

                // Passing questionID always includes this question, but the filters
                // still apply, so the result can be empty when the user may not see it.
                List<Questions> allQuestions = await App.dbConnectionManager.GetAllQuestionsAsync(true, true, false, false, questionID);

                //Wenn Frage nicht in der Fragenliste (ggf. wg. Standortfilter etc.) enthalten ist, dann nichts anzeigen.
                if (allQuestions.Find(q => q.ID == questionID) == null)
				{
                    Logger.Info(string.Format("Question '{0}' is not available for current user. Do not open anything.", questionID));

                }
                else
				{
                    int startIndex = 0;
                    // The carousel opens at the tapped question; startIndex is its lowest priority,
                    // so with 99999 every priority band is shown.
                    QuestionCarouselPage questionCarousel = new QuestionCarouselPage(questionID, allQuestions, true, true, false, false, false, false, startIndex, 99999);
                    await this.Navigation.PushModalAsync(questionCarousel);
                }
            }
            else
            {
                // Items with no question or comment are treated as news about a user, identified
                // by UserID.
                Guid userID = selectedNewsItem.UserID;
                if (userID == Settings.UserGUID)
                {
                    General.TrackEvent("User opens own userpage from news page");

                    Logger.Debug("Open user page from current user '" + userID.ToString() + "'.");
                    General.TrackDebugEvent("Open user page from current user '" + userID.ToString() + "'.");

                    // Your own page is built from the full current-user record. Another user's
                    // page only needs the ID.
                    User currentUser = await App.dbConnectionManager.GetCurrentUserAsync();
                    await this.Navigation.PushModalAsync(new UserPage(currentUser));
                }
                else
                {
                    General.TrackEvent("User opens other userpage from news page");

                    Logger.Debug("Open user page from other user '" + userID.ToString() + "'.");
                    General.TrackDebugEvent("Open user page from other user '" + userID.ToString() + "'.");

                    await this.Navigation.PushModalAsync(new OtherUserPage(userID));
                }
            }

            // Clean up menu at the end.
            allNews.SelectedItem = null;

            // PushModalAsync completes once the page is shown, so the view is usable again while
            // the modal page is still open.
            this.IsEnabled = true;
            Logger.Debug("OnNewsTappedInNewsView -> End.");
            General.TrackDebugEvent("OnNewsTapped -> End.");
        }

        /// <summary>
        /// Pull-to-refresh handler. IsRefreshing is reset only after ShowNews finishes, so the
        /// refresh indicator stays visible for the whole reload.
        /// </summary>
        private async void OnRefreshingNews(object sender, EventArgs e)
        {
            Logger.Debug("Refreshing news as requested by user.");

            await ShowNews();
            General.TrackDebugEvent("Finished refreshing news.");

            allNews.IsRefreshing = false;
        }

        /// <summary>
        /// Also callable directly to fill the list. The retrieval is awaited before GetAllNewsAsync
        /// runs, so the read never overlaps it.
        /// </summary>
        public async Task ShowNews()
        {
            Logger.Debug("Refreshing news as requested by user.");
            General.TrackDebugEvent("Refreshing news as requested by user.");

            await App.dbConnectionManager.RetrieveAllNewsAsync();
            ObservableCollection<News> allNewsCol = new ObservableCollection<News>(await App.dbConnectionManager.GetAllNewsAsync (false));
            // Each call assigns a fresh collection rather than editing the old one, so the list is
            // rebuilt from scratch.
            allNews.ItemsSource = allNewsCol;
            Logger.Debug("Finished refreshing news.");
        }
    }
}
