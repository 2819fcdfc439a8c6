/*
 * Shows community news in a list, marks which items were already read by matching their ids
 * against stored read-news records, and opens the page an item refers to when it is tapped. Data
 * comes from App.dbConnectionManager into UpdateDataAsync. That method sets read flags, prunes
 * stale read records and decides whether anything is shown, then hands the list to SetData, which
 * binds it and adds mark-as-read buttons. The fields oldLatestNews and isRefreshing are shared
 * between UpdateDataAsync and the pull-to-refresh handler. They control when the refresh spinner
 * appears and keep a user pull from acting while that spinner is held. A tap records the item as
 * read and then opens a FAQ page, a comment, a question or a user page, depending on which fields
 * of the item are set.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LanneVia.Data;
using LanneVia.Helpers;
using LanneVia.Views.Templates;
using LanneVia.Views.UserProfile;

using NLog;

namespace LanneVia.Views.Community
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LatestNewsView : ContentView
    {
        private readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The list bound at the end of the previous UpdateDataAsync run. It is null until the
        /// first run finishes and is compared with SequenceEqual to decide whether to show the
        /// spinner.
        /// </summary>
        private List<News> oldLatestNews;
        /// <summary>
        /// True while UpdateDataAsync holds the spinner for its one-second delay.
        /// RefreshView_Refreshing checks it and does nothing during that window.
        /// </summary>
        private bool isRefreshing;

        /// <summary>
        /// Binds a caller-supplied list directly, with no database read and no read-flag matching.
        /// </summary>
        public LatestNewsView(List<News> news)
        {
            InitializeComponent();
            newsListView.ItemTemplate = new DataTemplate(typeof(NewsListItemTemplate));

            SetData(news);
        }

        public LatestNewsView()
        {
            InitializeComponent();
            newsListView.ItemTemplate = new DataTemplate(typeof(NewsListItemTemplate));

            // Loads from the database with the spinner kept hidden. The task is not awaited, so
            // the constructor returns before the list is filled.
            UpdateDataAsync(false);
        }

        /// <summary>
        /// Shows the empty-state info when allNews is empty. When there are more than four items
        /// and at least one is unread, it adds mark-as-read buttons above and below the list.
        /// allNews must not be null, because its Count is read first.
        /// </summary>
        public void SetData(List<News> allNews)
        {
            if (allNews.Count == 0)
                noItemsInfo.IsVisible = true;
            else
                noItemsInfo.IsVisible = false;

            newsListView.ItemsSource = allNews;

            // Unread means IsTapped is false, which UpdateDataAsync sets from stored read records
            // before calling here. For example, 6 items with 2 tapped gives 4, so both buttons
            // read "(4)".
            int unread_items = allNews.Where(x => x.IsTapped == false).Count();
            // With four or fewer items no buttons appear, even if some are unread.
            if (allNews.Count > 4 && unread_items > 0)
            {
                Button btn = new Button();
                btn.Text = "Als gelesen markieren (" + unread_items + ")";
                btn.Clicked += NewsRead_Clicked;
                btn.TextColor = new Color(1);
                btn.BorderColor = new Color(1);
                btn.BorderWidth = 1;
                btn.CornerRadius = 5;
                // On Android the header button gets a bottom margin of 25, elsewhere 0. The footer
                // button always gets 25.
                btn.Margin = new Thickness(0, 25, 0, Device.RuntimePlatform == Device.Android ? 25 : 0);
                btn.Padding = new Thickness(20, 0, 20, 0);
                // Alpha 0 makes the background transparent, so only the border and text show.
                btn.BackgroundColor = new Color(0, 0, 0, 0);
                btn.HorizontalOptions = LayoutOptions.Center;

                StackLayout headerLayout = new StackLayout();
                headerLayout.Children.Add(btn);
                newsListView.Header = headerLayout;

                // A second button with the same label and handler goes in the footer, so it is
                // reachable at the end of the list.
                Button btn2 = new Button();
                btn2.Text = "Als gelesen markieren (" + unread_items + ")";
                btn2.Clicked += NewsRead_Clicked;
                btn2.TextColor = new Color(1);
                btn2.BorderColor = new Color(1);
                btn2.BorderWidth = 1;
                btn2.CornerRadius = 5;
                btn2.Margin = new Thickness(0, 25, 0, 25);
                btn2.Padding = new Thickness(20, 0, 20, 0);
                btn2.BackgroundColor = new Color(0, 0, 0, 0);
                btn2.HorizontalOptions = LayoutOptions.Center;

                StackLayout footerLayout = new StackLayout();
                footerLayout.Children.Add(btn2);
                newsListView.Footer = footerLayout;
            }
            else
            {
                // Empty layouts replace any buttons left from an earlier call.
                newsListView.Header = new StackLayout();
                newsListView.Footer = new StackLayout();
            }
        }

        /// <summary>
        /// Marks every stored news item as read, then reloads with the spinner so flags, counts and
        /// buttons update.
        /// </summary>
        private async void NewsRead_Clicked(object sender, EventArgs e)
        {
            var all_news = await App.dbConnectionManager.GetAllNewsAsync(false);
            await App.dbConnectionManager.AddNewsToReadedNewsAsync(all_news);
            await UpdateDataAsync();
        }

        /// <summary>
        /// Fetches news from the server into the local database, then binds the stored list without
        /// matching read records.
        /// </summary>
        private async Task SetDataAsync(List<News> allNews)
        {
            Logger.Debug("Refreshing news as requested by user.");
            General.TrackDebugEvent("Refreshing news as requested by user.");

            await App.dbConnectionManager.RetrieveAllNewsAsync();
            List<News> news = await App.dbConnectionManager.GetAllNewsAsync(false);
            SetData(news);
        }

        /// <summary>
        /// Turns the first-time hint off persistently through Settings and hides it now.
        /// </summary>
        private void FirstInfo_Clicked(object sender, EventArgs e)
        {
            Settings.HasNewsFirstInfo = false;
            firstInfo.IsVisible = false;
        }

        /// <summary>
        /// Hides the empty-state info only until SetData next receives an empty list.
        /// </summary>
        private void NoItemsInfo_Clicked(object sender, EventArgs e)
        {
            noItemsInfo.IsVisible = false;
        }

        /// <summary>
        /// Reloads news from the local database, flags read items, deletes orphaned read records,
        /// decides whether the list is shown at all, and may show the spinner for one second.
        /// </summary>
        internal async Task UpdateDataAsync(bool showRefreshing = true)
        {
            List<News> latestNews = await App.dbConnectionManager.GetAllNewsAsync(false);
            Logger.Debug(string.Format("Found {0} News.", latestNews.Count));

            List<ReadedNews> readedNews = await App.dbConnectionManager.GetAllReadedNewsAsync();
            Logger.Debug(string.Format("Found {0} ReadedNews.", readedNews.Count));

            bool hasUnreadNews = false;
            bool hasNewReadNews = false;
            // For each read record, every news item with the same Id is marked tapped. A record
            // read less than 7 days ago counts as recent reading.
            for (int i = 0; readedNews.Count > i; i++)
            {
                bool hasReadedNews = false;
                for (int l = 0; latestNews.Count > l; l++)
                {
                    if (readedNews[i].Id == latestNews[l].Id)
                    {
                        Logger.Debug(string.Format("Mark news {0} as readed (since {1}).", latestNews[l].Id, readedNews[i].ReadDate));
                        latestNews[l].IsTapped = true;
                        hasReadedNews = true;
                        if (readedNews[i].ReadDate.AddDays(7) > DateTime.Now)
                        {
                            hasNewReadNews = true;
                        }
                    }
                }

                // A read record with no matching news is deleted, but only when the news list is
                // non-empty. An empty load therefore leaves all read records in place.
                if (!hasReadedNews && latestNews.Count > 0)
                {
                    Logger.Debug("Remove ReadedNews " + readedNews[i].Id + " because it isn't more availiable.");
                    await App.dbConnectionManager.RemoveReadedNewsAsync(readedNews[i]);
                }
            }
            // More news than read records is taken as unread news without comparing ids. For
            // example, 5 news and 3 records sets hasUnreadNews directly.
            if (latestNews.Count > readedNews.Count)
            {
                hasUnreadNews = true;
            }
            else
            {
                Logger.Debug(string.Format("Check whether all LatestNews ({0} items) are contained in ReadedNews ({1} items).", latestNews.Count, readedNews.Count));
                // Otherwise the first news Id with no read record sets hasUnreadNews and ends the
                // search.
                for (int i = 0; latestNews.Count > i; i++)
                {
                    bool isReaded = false;
                    for (int l = 0; readedNews.Count > l; l++)
                    {
                        if (latestNews[i].Id == readedNews[l].Id)
                        {
                            isReaded = true;
                            break;
                        }
                    }
                    if (!isReaded)
                    {
                        Logger.Debug(string.Format("LatestNews {0} '{1}' from {2} is not read yet. ", latestNews[i].NewsType, latestNews[i].Id, latestNews[i].ActionDate));
                        hasUnreadNews = true;
                        break;
                    }
                }
            }

            // When nothing is unread and nothing was read in the last 7 days, the list is emptied
            // so the view shows the empty-state info instead of old items.
            if (!hasUnreadNews && !hasNewReadNews)
            {
                latestNews.Clear();
                Logger.Debug("Cleared all latest news because no unread news and no new read news found.");
            }

            Logger.Debug(string.Format("LatestNews: {0}. ReadedNews: {1}. HasUnreadNews: {2}. HasNewReadNews: {3}.", latestNews.Count, readedNews.Count, hasUnreadNews, hasNewReadNews));

            SetData(latestNews);
            // The spinner branch runs on the first load, or when the new list differs from the
            // previous one by SequenceEqual, and only if the list is not already refreshing. With
            // showRefreshing false the one-second wait still happens, but no spinner is shown.
            if ((oldLatestNews == null || !oldLatestNews.SequenceEqual(latestNews)) && !newsListView.IsRefreshing)
            {
                this.isRefreshing = showRefreshing;
                newsListView.IsRefreshing = showRefreshing;
                // isRefreshing stays true during this second, so pulls are ignored.
                await Task.Delay(1000);
                newsListView.IsRefreshing = false;
                this.isRefreshing = false;
                Logger.Debug(string.Format("Added {0} News to newsListView.", latestNews.Count));
            }
            else
            {
                Logger.Debug("News are actual, nothing added to commmunity carousel.");
            }

            // The same list object that was just bound is kept for the next comparison.
            oldLatestNews = latestNews;
        }

        /// <summary>
        /// Pull-to-refresh fetches server news into the database, starts a reload without awaiting
        /// it, and hides the spinner at once.
        /// </summary>
        private async void RefreshView_Refreshing(object sender, EventArgs e)
        {
            if (!this.isRefreshing)
            {
                await App.dbConnectionManager.RetrieveAllNewsAsync();
                UpdateDataAsync();
                newsListView.IsRefreshing = false;
            }
        }

        /// <summary>
        /// Records the item as read, then takes the first matching route: type QuestionRejected
        /// opens the FAQ web page, a set CommentID opens the comments page, a set QuestionID opens
        /// the question, and anything else opens a user page.
        /// </summary>
        public async void OnNewsItemTapped(object sender, ItemTappedEventArgs e)
        {
            Logger.Debug("OnNewsTappedInListItemTemplate -> Start.");
            General.TrackDebugEvent("OnNewsTapped -> Start.");

            News news = e.Item as News;
            Logger.Debug("Selected Item text: '" + news.Text + "'.");

            // The flag on the bound object changes at once. The database write is started without
            // awaiting, so navigation does not wait for it.
            news.IsTapped = true;
            App.dbConnectionManager.AddReadedNewsAsync(new ReadedNews { Id = news.Id, ReadDate = DateTime.Now });

            if (news.NewsType == "QuestionRejected")
            {
                General.TrackEvent("User opens FAQs from news page");
                await Application.Current.MainPage.Navigation.PushModalAsync(new WebSiteModalPage("FAQs", new Uri("https://help-portal.example/faq/")));
            }
            else if (news.CommentID != null)
            {
                General.TrackEvent("User opens commentpage from news page");
                // Both nullable ids are cast to Guid, and the comments page receives the question
                // and the comment to show.
                Guid QuestionId = (Guid)news.QuestionID;
                Guid CommentId = (Guid)news.CommentID;
                Logger.Debug("Display comment '" + CommentId.ToString() + "' on question '" + QuestionId.ToString() + "'.");
                General.TrackDebugEvent("Display comment '" + CommentId.ToString() + "' on question '" + QuestionId.ToString() + "'.");
                QuestionCommentsPage questionCommentPage = new QuestionCommentsPage(QuestionId, CommentId);
                await Application.Current.MainPage.Navigation.PushModalAsync(questionCommentPage);
            }
            else if (news.QuestionID != null)
            {
                General.TrackEvent("User opens question from news page");
                Guid QuestionId = (Guid)news.QuestionID;
                Logger.Debug(string.Format("Display question '{0}'.", QuestionId));
                General.TrackDebugEvent(string.Format("Display question '{0}'.", QuestionId));
                // Reads local questions, passing QuestionId as the last argument. If the result
                // holds no question with that ID, the question is fetched from the server instead.
                List<Questions> questions = await App.dbConnectionManager.GetAllQuestionsAsync(true, true, false, false, QuestionId);
                if (questions.Find(q => q.ID == QuestionId) == null)
                {
                    Logger.Info(string.Format("Question '{0}' is not available for current user. Retrieve question from server.", QuestionId));
                    Questions question = await App.dbConnectionManager.RetrieveQuestionAsync(QuestionId);
                    if (question != null)
                    {
                        Logger.Debug("Question '" + question.Question + "' retrieved from server.");
                        List<QuestionOptions> allOptions = await App.dbConnectionManager.RetrieveQuestionOptionsAsync(question.ID);
                        Logger.Debug("Options found for question: " + allOptions?.Count + ".");
                        List<QuestionAnswers> allAnswers = await App.dbConnectionManager.RetrieveQuestionAnswersAsync(question.ID);
                        Logger.Debug("Answers found for question: " + allAnswers?.Count + ".");

                        // The popup opens only when options are non-null and non-empty and answers
                        // are non-null. Otherwise no page opens.
                        if (allOptions != null)
                        {
                            if (allOptions?.Count != 0 && allAnswers != null)
                            {
                                QuestionSinglePopupPage singleQuestionPopup = new QuestionSinglePopupPage(question, allOptions, allAnswers);
                                await Application.Current.MainPage.Navigation.PushModalAsync(singleQuestionPopup);
                            }
                        }
                    }
                }
                else
                {
                    // The carousel receives the local list and starts at QuestionId.
                    QuestionCarouselPage allQuestionsPage = new QuestionCarouselPage(QuestionId, questions, true, true, false, false, false, false, 0, 99999);
                    await Application.Current.MainPage.Navigation.PushModalAsync(allQuestionsPage);
                }
            }
            else
            {
                Guid neededUserId = news.UserID;
                // The user's own id opens UserPage with the current user loaded from the database.
                // Any other id opens OtherUserPage by that id.
                if (neededUserId == Settings.UserGUID)
                {
                    General.TrackEvent("User opens own userpage from news page");
                    Logger.Debug("Open user page from current user '" + neededUserId.ToString() + "'.");
                    General.TrackDebugEvent("Open user page from current user '" + neededUserId.ToString() + "'.");
                    User u = await App.dbConnectionManager.GetCurrentUserAsync();
                    await Application.Current.MainPage.Navigation.PushModalAsync(new UserPage(u));
                }
                else
                {
                    General.TrackEvent("User opens other userpage from news page");
                    Logger.Debug("Open user page from other user '" + neededUserId.ToString() + "' from news page.");
                    General.TrackDebugEvent("Open user page from other user '" + neededUserId.ToString() + "'.");
                    await Application.Current.MainPage.Navigation.PushModalAsync(new OtherUserPage(neededUserId));
                }
            }

            Logger.Debug("OnNewsTappedInListItemTemplate -> End.");
            General.TrackDebugEvent("OnNewsTapped -> End.");
        }
    }
}
