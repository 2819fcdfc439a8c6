/*
 * Backs the inbox screen. It reads questions, community news and media news from the local
 * database through App.dbConnectionManager and splits them by Priority bands into bindable
 * collections, each raising PropertyChanged when replaced. ItemsUpdated does this rebuild and runs
 * whenever the "Questions-Updated" message arrives, and directly at construction on iOS. The
 * pull-to-refresh command runs UpdateAll, which throttles on server status before asking General
 * to update tables. Collection setters ignore assignments with equal content. After the last
 * question of a block is answered, they consume a shared Settings marker to flash a checkmark. Tap
 * handlers record analytics and pass matching priority bounds to NavigationService.
 */
using LanneVia.Data;
using LanneVia.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LanneVia.ViewModels
{
    public class InboxViewModel : INotifyPropertyChanged
    {
        private readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();

        private ObservableCollection<Questions> highlights = new ObservableCollection<Questions>();
        public ObservableCollection<Questions> Highlights
        {
            get
            {
                return highlights;
            }
            set
            {
                // An assignment whose elements are equal, one by one in order, to the current ones
                // is dropped with no notification, so repeated reloads of unchanged data do not
                // re-render the list.
                if (highlights == null || !highlights.SequenceEqual(value))
                {
                    // Until the tutorial is completed, every assignment is ignored, including the
                    // skeleton placeholders, so Highlights stays as it was.
                    if (Settings.TutorialCompleted)
                    {
                        highlights = value;
                        OnPropertyChanged(nameof(Highlights));
                        // This checks TopQuestions, not Highlights. ItemsUpdated assigns
                        // Highlights before TopQuestions, so here topQuestions still holds the
                        // previous result.
                        if (topQuestions.Count == 0 && Settings.LastQuestionID == "LastQuestionOfBlockAnswered")
                        {
                            // Clearing the marker makes it one-shot: whichever setter sees it
                            // first shows its checkmark, and later setters in the same
                            // ItemsUpdated pass find it empty.
                            Settings.LastQuestionID = string.Empty;
                            IsTopCheckmarkVisible = true;
                            // The timer callback returns false, so it runs once, hiding the
                            // checkmark two seconds later.
                            Device.StartTimer(TimeSpan.FromSeconds(2), () => { IsTopCheckmarkVisible = false; return false; });
                        }
                        Logger.Debug($"Highlights got {highlights.Count} elements");
                    }
                }
            }
        }


        private ObservableCollection<Questions> banners = new ObservableCollection<Questions>();
        public ObservableCollection<Questions> Banners
        {
            get
            {
                return banners;
            }
            set
            {
                // Like Highlights, Banners only changes once the tutorial is completed.
                if (banners == null || !banners.SequenceEqual(value))
                {
                    if (Settings.TutorialCompleted)
                    {
                        banners = value;
                        OnPropertyChanged(nameof(Banners));
                        Logger.Debug($"Banners got {banners.Count} elements");
                    }
                }
            }
        }

        private ObservableCollection<Questions> topQuestions = new ObservableCollection<Questions>();
        public ObservableCollection<Questions> TopQuestions
        {
            get
            {
                return topQuestions;
            }
            set
            {
                // Unlike Highlights and Banners, this setter applies even while the tutorial is
                // still running.
                if (topQuestions == null || !topQuestions.SequenceEqual(value))
                {
                    topQuestions = value;
                    OnPropertyChanged(nameof(TopQuestions));
                    if (topQuestions.Count == 0 && Settings.LastQuestionID == "LastQuestionOfBlockAnswered")
                    {
                        Settings.LastQuestionID = string.Empty;
                        IsTopCheckmarkVisible = true;
                        Device.StartTimer(TimeSpan.FromSeconds(2), () => { IsTopCheckmarkVisible = false; return false; });
                    }
                    else if (!Settings.TutorialCompleted)
                    {
                        // During the tutorial, each accepted list that does not trigger the
                        // checkmark is broadcast as "TopQuestionsUpdated", with
                        // Application.Current as sender. This includes the 12-item skeleton on
                        // Android.
                        MessagingCenter.Send<object, ObservableCollection<Questions>>(Application.Current, "TopQuestionsUpdated", topQuestions);
                    }
                    Logger.Debug($"TopQuestions got {topQuestions.Count} elements");
                }
            }
        }

        private ObservableCollection<Questions> restQuestions = new ObservableCollection<Questions>();
        public ObservableCollection<Questions> RestQuestions
        {
            get
            {
                return restQuestions;
            }
            set
            {
                if (restQuestions == null || !restQuestions.SequenceEqual(value))
                {
                    restQuestions = value;
                    OnPropertyChanged(nameof(RestQuestions));
                    // An empty RestQuestions with the marker set drives the bottom checkmark,
                    // which Quizes also uses.
                    if (restQuestions.Count == 0 && Settings.LastQuestionID == "LastQuestionOfBlockAnswered")
                    {
                        Settings.LastQuestionID = string.Empty;
                        IsBottomCheckmarkVisible = true;
                        Device.StartTimer(TimeSpan.FromSeconds(2), () => { IsBottomCheckmarkVisible = false; return false; });
                    }
                    Logger.Debug($"RestQuestions got {restQuestions.Count} elements");
                }
            }
        }

        private ObservableCollection<News> communityNews = new ObservableCollection<News>();
        public ObservableCollection<News> CommunityNews
        {
            get
            {
                return communityNews;
            }
            set
            {
                if (communityNews == null || !communityNews.SequenceEqual(value))
                {
                    communityNews = value;
                    OnPropertyChanged(nameof(CommunityNews));
                    Logger.Debug($"CommunityNews got {communityNews.Count} elements");
                }
            }
        }

        private ObservableCollection<Questions> answers = new ObservableCollection<Questions>();
        public ObservableCollection<Questions> Answers
        {
            get
            {
                return answers;
            }
            set
            {
                if (answers == null || !answers.SequenceEqual(value))
                {
                    answers = value;
                    OnPropertyChanged(nameof(Answers));
                    Logger.Debug($"Answers got {Answers.Count} elements");
                }
            }
        }

        private ObservableCollection<Questions> quizes = new ObservableCollection<Questions>();
        public ObservableCollection<Questions> Quizes
        {
            get
            {
                return quizes;
            }
            set
            {
                if (quizes == null || !quizes.SequenceEqual(value))
                {
                    quizes = value;
                    OnPropertyChanged(nameof(Quizes));
                    // Quizes shares the bottom checkmark with RestQuestions. Since RestQuestions
                    // is assigned first in ItemsUpdated, it consumes the marker whenever it is
                    // empty too.
                    if (quizes.Count == 0 && Settings.LastQuestionID == "LastQuestionOfBlockAnswered")
                    {
                        Settings.LastQuestionID = string.Empty;
                        IsBottomCheckmarkVisible = true;
                        Device.StartTimer(TimeSpan.FromSeconds(2), () => { IsBottomCheckmarkVisible = false; return false; });
                    }
                    Logger.Debug($"Quizes got {Quizes.Count} elements");
                }
            }
        }

        private bool isRefreshing;
        /// <summary>
        /// There is no equality check here, so every assignment raises PropertyChanged. UpdateAll
        /// and ItemsUpdated both end by setting it to false.
        /// </summary>
        public bool IsRefreshing
        {
            get
            {
                return isRefreshing;
            }

            set
            {
                isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        private bool isTopCheckmarkVisible;
        public bool IsTopCheckmarkVisible
        {
            get
            {
                return isTopCheckmarkVisible;
            }

            set
            {
                isTopCheckmarkVisible = value;
                OnPropertyChanged(nameof(IsTopCheckmarkVisible));
            }
        }

        private bool isBottomCheckmarkVisible;
        public bool IsBottomCheckmarkVisible
        {
            get
            {
                return isBottomCheckmarkVisible;
            }

            set
            {
                isBottomCheckmarkVisible = value;
                OnPropertyChanged(nameof(IsBottomCheckmarkVisible));
            }
        }

        public InboxViewModel()
        {
            // for android, load fake data as placeholder. Then load database items
            // for iOS, do nothing. load database items quick, no placeholders needed
            if (Device.RuntimePlatform == Device.Android)
            {
                LoadSkeleton();
            }

            // The message name is built from the enum member name plus "-Updated". The app object
            // is registered as subscriber, and ItemsUpdated receives the sender.
            MessagingCenter.Subscribe<object>(Application.Current, General.UpdateRequests.Questions.ToString() + "-Updated", ItemsUpdated);

            if (Device.RuntimePlatform == Device.iOS)
            {
                // Only iOS loads right away. Android shows the skeleton until the update message
                // triggers ItemsUpdated.
                ItemsUpdated(Application.Current);
            }
        }

        /// <summary>
        /// Builds 12 placeholder Questions that carry only skeleton images. One collection instance
        /// is assigned to all four properties. TopQuestions and RestQuestions therefore never hit
        /// the empty-list checkmark here.
        /// </summary>
        private void LoadSkeleton()
        {
            Logger.Debug("Load fake data as skeleton");
            ObservableCollection<Questions> generic_question_collections = new ObservableCollection<Questions>();
            for (int i = 0; i < 12; i++)
            {
                generic_question_collections.Add(new Questions
                {
                    ImageUrlInboxBreaking = "question_skeleton.png",
                    ImageUrlInboxHighlight = "question_skeleton.png",
                    ImageUrlInbox = "question_skeleton.png"
                });
            }

            Highlights = generic_question_collections;
            Banners = generic_question_collections;
            TopQuestions = generic_question_collections;
            RestQuestions = generic_question_collections;
        }

        public ICommand RefreshCommand
        {
            get
            {
                // A new Command is created on every read of the property. Each execution awaits
                // UpdateAll.
                return new Command(async () =>
                {
                    await UpdateAll();
                });
            }
        }

        private async System.Threading.Tasks.Task UpdateAll()
        {
            Logger.Debug("OnRefreshingOpenQuestions (PullToRefresh) -> Start.");
            General.TrackDebugEvent("OnRefreshingOpenQuestions -> Start.");

            // The server is only queried when the last busy result is more than two minutes old.
            // Example: busy recorded at 10:00:00, refresh at 10:01:30, then 10:02:00 < 10:01:30 is
            // false, so the alert shows without a query. A refresh at 10:02:30 queries again. The
            // timestamp is only set on a busy result.
            if (Settings.LastRetrievalBusyServerStatus.AddMinutes(2) < DateTime.Now)
            {
                List<ServerStatus> servers = await App.dbConnectionManager.RetrieveServerStatusAsync();
                // Only the first status row is checked. A null or empty list counts as not busy
                // and leads to the update branch.
                if (servers != null && servers.Count > 0 && servers.FirstOrDefault().ServerIsBusy)
                {
                    Settings.LastRetrievalBusyServerStatus = DateTime.Now;
                    Logger.Debug("Last ServerStatus is busy or unknown.");
                    General.TrackDebugEvent("Server busy");

                    await Application.Current.MainPage.DisplayAlert("Großer Andrang am Eingangstor", $"Aktuell wollen sehr viele Fans in die App, weshalb es zu einem kleinen Stau am Kassenhäuschen gekommen ist. Probiere es bitte in wenigen Minuten nochmal. Besten Dank!", "Ok");
                }
                else
                {
                    // The silent update of all tables is awaited before the questions table update
                    // starts.
                    await General.updateTablesSilentAsync(true);
                    await General.updateTableAsync(General.UpdateRequests.Questions, false, false, false);
                }
            }
            else
            {
                Logger.Debug("Last OnRefreshingOpenQuestions was less than 2 minutes ago.");
                await Application.Current.MainPage.DisplayAlert("Großer Andrang am Eingangstor", $"Aktuell wollen sehr viele Fans in die App, weshalb es zu einem kleinen Stau am Kassenhäuschen gekommen ist. Probiere es bitte in wenigen Minuten nochmal. Besten Dank!", "Ok");
            }

            // Reset in every branch so the refresh indicator stops, whether or not data was
            // requested.
            IsRefreshing = false;
            Logger.Debug("OnRefreshingOpenQuestions -> End.");
            General.TrackDebugEvent("OnRefreshingOpenQuestions -> End.");
        }

        public void ItemsUpdating(object obj)
        {
            // Only sets the flag. ItemsUpdated clears it at the end.
            IsRefreshing = true;
        }

        /// <summary>
        /// async void so it can serve directly as a message callback. Exceptions after the first
        /// await are not returned to the caller.
        /// </summary>
        public async void ItemsUpdated(object obj)
        {
            List<Questions> allQuestions = await App.dbConnectionManager.GetAllQuestionsAsync(true, false, false, true, Guid.Empty, true, false, true);

            // Highlights are the 10000–49999 band. Banners take 50000 and up. TopQuestions span
            // PrioMinTopQuestions to 9999, and RestQuestions span 0 to just below
            // PrioMinTopQuestions. Negative priorities appear in none of them.
            List<Questions> highlightsCopy = new List<Questions>(allQuestions.Where((x) => { return x.Priority >= 10000 && x.Priority < 50000; }).ToList());

            // remove duplicates
            for (int i = 0; i < highlightsCopy.Count(); i++)
            {
                // Each element is compared with the one now before it, so only runs of adjacent
                // equal categories collapse, keeping the first. Categories A, A, B, A become A, B,
                // A: index 1 is removed, i steps back, then B and A are kept. Items in the
                // excluded category are removed wherever they sit.
                if ((i > 0 && highlightsCopy[i].Category == highlightsCopy[i-1].Category) || highlightsCopy[i].Category == "Research - Soziodemographische Fragen")
                {
                    highlightsCopy.Remove(highlightsCopy[i]);
                    // Stepping back keeps the loop on the element that slid into the removed slot.
                    i--;
                }
            }

            Highlights = new ObservableCollection<Questions>(highlightsCopy);

            Banners = new ObservableCollection<Questions>(allQuestions.Where((x) => { return x.Priority >= 50000; }).ToList());

            // With PrioMinTopQuestions at 5000, priority 5000 lands in TopQuestions and 4999 in
            // RestQuestions. Advert-Links are dropped from both.
            TopQuestions = new ObservableCollection<Questions>(allQuestions.Where((x) => { return x.Priority >= Settings.PrioMinTopQuestions && x.Priority <= 9999; }).Where((x) => { return x.QuestionType != "Advert-Links"; }).ToList());

            RestQuestions = new ObservableCollection<Questions>(allQuestions.Where((x) => { return x.Priority >= 0 && x.Priority < Settings.PrioMinTopQuestions; }).Where((x) => { return x.QuestionType != "Advert-Links"; }).ToList());

            List<News> allNews = await App.dbConnectionManager.GetAllCommunityNewsAsync();
            CommunityNews = new ObservableCollection<News>(allNews);

            List<Questions> allAnsweredQuestions = await App.dbConnectionManager.GetAllQuestionsAsync(false, true, false, false, Guid.Empty, false, false, true);

            // The answered list is reversed, then filtered to non-advert questions at priority
            // 9999 or below whose EndDate plus one day formats to today's UTC date. A question
            // that ended yesterday by calendar qualifies, and one ending today does not. At most
            // four are kept.
            List<Questions> answeredQuestions = new List<Questions>(allAnsweredQuestions.Reverse<Questions>().Where((x) => { return x.Priority <= 9999; }).Where((x) => { return x.QuestionType != "Advert-Links"; }).Where((x) => { return DateTime.UtcNow.ToString("MM/dd/yyyy") == x.EndDate.AddDays(1).ToString("MM/dd/yyyy"); }).Take(4).ToList());

            List<MediaNews> mediaNews = await App.dbConnectionManager.GetAllMediaNewsAsync();

            // Up to the first four media news items are wrapped as Questions of type "Media-News",
            // so the Answers list holds at most eight entries.
            for (int i = 0; i < mediaNews.Count() && i < 4; i++)
            {
                MediaNews m = mediaNews[i];
                Questions q = new Questions { ID = new Guid(m.ID), QuestionType = "Media-News", ImageUrlInboxHighlight = m.ImageUrlInboxHighlight, ImageUrlInbox = m.ImageURL, LabelText = "In den Medien", QuestionInbox = m.Title, StartDate = m.StartDate };
                    answeredQuestions.Add(q);
            }

            // The merged list is sorted with the newest StartDate first, interleaving answers and
            // media news.
            Answers = new ObservableCollection<Questions>(answeredQuestions.OrderByDescending(x => x.StartDate).ToList());

            // Quizes are the 50000–52998 band with type "Quiz". These items also appear in
            // Banners, which takes everything from 50000 up.
            Quizes = new ObservableCollection<Questions>(allQuestions.Where((x) => { return x.Priority >= 50000 && x.Priority < 52999; }).Where((x) => { return x.QuestionType == "Quiz"; }).ToList());

            IsRefreshing = false;
        }

        /// <summary>
        /// Each tap handler has two overloads: one for CollectionView selection and one for a plain
        /// event. Each passes the priority band of its list to NavigationService.
        /// </summary>
        public async System.Threading.Tasks.Task OnBannerTapped(object sender, SelectionChangedEventArgs e)
        {
            await NavigationService.OpenCollectionViewQuestion(sender, e, 50000, 99999);
        }

        public async System.Threading.Tasks.Task OnBannerTapped(object sender, EventArgs e)
        {
            await NavigationService.OpenSingleQuestion(sender, e, 50000, 99999);
        }

        public async System.Threading.Tasks.Task OnQuizTapped(object sender, SelectionChangedEventArgs e)
        {
            await NavigationService.OpenSingleQuestion(sender, e, 50000, 52999);
        }

        public async System.Threading.Tasks.Task OnQuizTapped(object sender, EventArgs e)
        {
            await NavigationService.OpenSingleQuestion(sender, e, 50000, 52999);
        }

        public async System.Threading.Tasks.Task OnHighlightTapped(object sender, SelectionChangedEventArgs e)
        {
            // The cast requires the sender to be a CollectionView. SelectedItem is null when the
            // selection is cleared, which skips only the tracking, not the navigation.
            Questions q = (Questions)((CollectionView)sender).SelectedItem;
            if (q != null)
            {
                if (q.QuestionType == "Media-News")
                {
                    General.TrackEvent("Opened media articles from Inbox");
                }
            }

            await NavigationService.OpenCollectionViewQuestion(sender, e, 10000, 49999);
        }

        public async System.Threading.Tasks.Task OnHighlightTapped(object sender, EventArgs e)
        {
            await NavigationService.OpenSingleQuestion(sender, e, 10000, 49999);
        }

        public async System.Threading.Tasks.Task OnAnswerTapped(object sender, SelectionChangedEventArgs e)
        {
            Questions q = (Questions)((CollectionView)sender).SelectedItem;
            if (q != null)
            {
                if (q.QuestionType == "Media-News")
                {
                    General.TrackEvent("Opened media articles from Inbox");
                }
            }

            // Answers navigate with the top-question bounds, PrioMinTopQuestions to 9999.
            await NavigationService.OpenCollectionViewQuestion(sender, e, Settings.PrioMinTopQuestions, 9999);
        }

        public async System.Threading.Tasks.Task OnTopQuestionTapped(object sender, SelectionChangedEventArgs e)
        {
            await NavigationService.OpenCollectionViewQuestions(sender, e, Settings.PrioMinTopQuestions, 9999);
        }

        public async System.Threading.Tasks.Task OnRestQuestionTapped(object sender, SelectionChangedEventArgs e)
        {
            await NavigationService.OpenCollectionViewQuestions(sender, e, 0, Settings.PrioMinTopQuestions);
        }

        public async System.Threading.Tasks.Task OnCommunityNewsTapped(object sender, SelectionChangedEventArgs e)
        {
            // Each known NewsType records its own analytics event. Other types, or a null
            // selection, record nothing but still navigate.
            News n = (News)((CollectionView)sender).SelectedItem;
            if (n != null)
            {
                switch (n.NewsType)
                {
                    case "CommunityNewsRanking":
                        General.TrackEvent("Opened fan ranking from Inbox");
                        break;

                    case "CommunityNewsComment":
                        General.TrackEvent("Opened best comment from Inbox");
                        break;

                    case "CommunityNewsQuizCategoryLeader":
                        General.TrackEvent("Opened quiz ranking total from inbox");
                        break;

                    case "CommunityNewsQuizLeader":
                        General.TrackEvent("Opened last quiz ranking from inbox");
                        break;

                    case "CommunityNewsInviteFriends":
                        General.TrackEvent("Opened friends invite from inbox");
                        break;
                }
            }

            await NavigationService.OpenCommunityNews(sender, e);
        }

        #region Interface INotifyPropertyChanged Members and propagators

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Exceptions thrown by PropertyChanged handlers are caught here so they never surface from
        /// a property setter. Instead they are logged, tracked and broadcast as
        /// "InboxViewOnPropertyChangedException".
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            try
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            catch (Exception e)
            {
                Logger.Debug($"OnPropertyChanged has catched exception: {e}");

                General.TrackException("OnPropertyChanged InboxViewModel catched exception", e);
                Logger.Debug("Send via MessagingCenter: 'InboxViewOnPropertyChangedException'");
                MessagingCenter.Send<object>(Application.Current, "InboxViewOnPropertyChangedException");
            }
        }
        #endregion
    }
}
