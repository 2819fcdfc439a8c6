using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanneVia.Data;
using LanneVia.Views;
using LanneVia.Views.Community;
using LanneVia.Views.Inbox;
using LanneVia.Views.UserProfile;
using NLog;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LanneVia.Helpers
{
    /// <summary>
    /// Opens pages from places that have no page of their own to navigate from (the inbox view
    /// model, the header of the tab views, shared cells). Every page opens modally on the main
    /// page, as the rest of the app does.
    /// </summary>
    public static class NavigationService
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private static INavigation Navigation => Application.Current.MainPage.Navigation;

        /// <summary>
        /// The RootPage at the bottom of the main navigation stack, or null while the onboarding
        /// page is the main page.
        /// </summary>
        private static RootPage Root => Navigation.NavigationStack.FirstOrDefault() as RootPage;

        /// <summary>
        /// The header avatar of every tab opens the current user's own profile, as RootPage does.
        /// </summary>
        public static async Task OnHeaderUserImagePressed(object sender, EventArgs e)
        {
            if (Root != null)
            {
                await Root.OnHeaderUserImagePressed(sender, e);
            }
        }

        public static Task OpenQuizCarousel(QuizRounds quiz)
        {
            return ((App)Application.Current).OpenQuizCarousel(quiz);
        }

        /// <summary>
        /// Opens the carousel on question q with the given questions; the tutorial overlay passes
        /// the top questions, whose priority band ends at 9999.
        /// </summary>
        public static Task OpenQuestions(Questions q, List<Questions> questions, int minPrio)
        {
            return OpenQuestionAsync(q, questions, minPrio, 9999);
        }

        /// <summary>
        /// Opens the item selected in a list on its own (banners, highlights, answers); the
        /// carousel then continues with the questions of the priority band.
        /// </summary>
        public static Task OpenCollectionViewQuestion(object sender, SelectionChangedEventArgs e, int minPrio, int maxPrio)
        {
            Questions q = TakeSelection(sender, e) as Questions;
            return OpenQuestionAsync(q, new List<Questions> { q }, minPrio, maxPrio);
        }

        /// <summary>
        /// Opens the item selected in a list together with all questions of that list.
        /// </summary>
        public static Task OpenCollectionViewQuestions(object sender, SelectionChangedEventArgs e, int minPrio, int maxPrio)
        {
            Questions q = TakeSelection(sender, e) as Questions;
            List<Questions> questions = ((sender as ItemsView)?.ItemsSource as IEnumerable<Questions>)?.ToList() ?? new List<Questions> { q };
            return OpenQuestionAsync(q, questions, minPrio, maxPrio);
        }

        /// <summary>
        /// Opens one item, from a list selection or from a tap on an item (its CommandParameter
        /// or BindingContext).
        /// </summary>
        public static Task OpenSingleQuestion(object sender, EventArgs e, int minPrio, int maxPrio)
        {
            Questions q = e is SelectionChangedEventArgs selection
                ? TakeSelection(sender, selection) as Questions
                : (e as TappedEventArgs)?.Parameter as Questions ?? (sender as BindableObject)?.BindingContext as Questions;
            return OpenQuestionAsync(q, new List<Questions> { q }, minPrio, maxPrio);
        }

        /// <summary>
        /// Opens what a community news item of the inbox points to: the fan ranking, the friends
        /// invitation, a quiz round's ranking, or else the comment or the user it names.
        /// </summary>
        public static async Task OpenCommunityNews(object sender, SelectionChangedEventArgs e)
        {
            if (!(TakeSelection(sender, e) is News news))
            {
                return;
            }

            Logger.Debug($"Open community news of type '{news.NewsType}'.");
            switch (news.NewsType)
            {
                case "CommunityNewsRanking":
                    Settings.CommunityActiveTab = CommunityView.RankingTab;
                    Root?.SetActiveTab(RootPage.activeTab.Community, true);
                    break;

                case "CommunityNewsInviteFriends":
                    await Navigation.PushModalAsync(new ShareAppPage());
                    break;

                case "CommunityNewsQuizCategoryLeader":
                case "CommunityNewsQuizLeader":
                    QuizRounds quiz = news.QuestionID == null ? null : App.dbConnectionManager.GetQuizRound(news.QuestionID.Value);
                    if (quiz != null)
                    {
                        Settings.ShowQuizRankingCategory = news.NewsType == "CommunityNewsQuizCategoryLeader";
                        await OpenQuizCarousel(quiz);
                    }
                    break;

                default:
                    if (news.CommentID != null && news.QuestionID != null)
                    {
                        await Navigation.PushModalAsync(new QuestionCommentsPage(news.QuestionID.Value, news.CommentID.Value));
                    }
                    else if (news.UserID != Guid.Empty)
                    {
                        await Navigation.PushModalAsync(news.UserID == Settings.UserGUID
                            ? new UserPage(await App.dbConnectionManager.GetCurrentUserAsync())
                            : (Page)new OtherUserPage(news.UserID));
                    }
                    break;
            }
        }

        /// <summary>
        /// Opens the share sheet with the invitation to the app and its download link.
        /// </summary>
        public static async Task OpenShareApp()
        {
            General.TrackEvent("Invitation via share started");
            await Share.RequestAsync(new ShareTextRequest
            {
                Title = "LanneVia Voting App",
                Text = "Hallo," + Environment.NewLine + "schau dir doch mal die kostenlose LanneVia Fußball-App an. Würde mich freuen dich dort zu treffen!",
                Uri = await ConfigValues.DownloadLink(),
                PresentationSourceBounds = Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Tablet ? new System.Drawing.Rectangle(0, 20, 0, 0) : System.Drawing.Rectangle.Empty
            });
        }

        /// <summary>
        /// Asks for a new user name (pseudonym) and saves it. A name the server refuses is asked
        /// for again with the server's reason; true once a name is saved, false when cancelled or
        /// when saving fails.
        /// </summary>
        public static async Task<bool> ShowNameChangePromt(string currentName, string hint)
        {
            Page page = Navigation.ModalStack.LastOrDefault() ?? Application.Current.MainPage;
            string message = hint;
            string name = currentName;
            while (true)
            {
                name = await page.DisplayPromptAsync("Benutzername ändern", message, "Speichern", "Abbrechen", initialValue: name);
                if (name == null)
                {
                    return false;
                }

                string error = await ChangePseudonymAsync(name.Trim());
                if (string.IsNullOrEmpty(error))
                {
                    return true;
                }

                message = error;
            }
        }

        /// <summary>
        /// Checks a new pseudonym on the server and saves it; returns the server's message when it
        /// is refused, an empty text when it is saved.
        /// </summary>
        internal static async Task<string> ChangePseudonymAsync(string name)
        {
            string error = await App.dbConnectionManager.CheckPseudonymNameAsync(name);
            if (string.IsNullOrEmpty(error))
            {
                error = await App.dbConnectionManager.SavePseudonymNameAsync(name);
            }

            Logger.Debug($"Change pseudonym to '{name}': {(string.IsNullOrEmpty(error) ? "saved" : error)}.");
            return error;
        }

        /// <summary>
        /// The item selected in a list; the selection is cleared so the same item can be opened
        /// again (the cleared selection raises SelectionChanged once more, with nothing selected).
        /// </summary>
        private static object TakeSelection(object sender, SelectionChangedEventArgs e)
        {
            object item = e.CurrentSelection.FirstOrDefault();
            if (item != null && sender is SelectableItemsView list)
            {
                list.SelectedItem = null;
            }

            return item;
        }

        /// <summary>
        /// Media news open their article, quizzes the quiz round, chats their comments page, and
        /// questions the carousel of the given questions within the priority band.
        /// </summary>
        private static async Task OpenQuestionAsync(Questions q, List<Questions> questions, int minPrio, int maxPrio)
        {
            if (q == null)
            {
                return;
            }

            Logger.Debug($"Open '{q.QuestionType}' item '{q.ID}' (priority {minPrio}-{maxPrio}).");
            if (q.QuestionType == "Media-News")
            {
                MediaNews mediaNews = (await App.dbConnectionManager.GetAllMediaNewsAsync()).FirstOrDefault(m => m.ID == q.ID.ToString());
                if (mediaNews != null)
                {
                    await Navigation.PushModalAsync(new MediaNewsPage(mediaNews));
                }
            }
            else if (q.QuizRoundID != null && q.QuizRoundID != Guid.Empty)
            {
                ((App)Application.Current).HandleQuiz(q);
            }
            else if (q.QuestionType?.Contains("Chat") == true)
            {
                await Navigation.PushModalAsync(new QuestionCommentsPage(q.ID));
            }
            else
            {
                List<Questions> carouselQuestions = questions.Where(x => x != null && x.QuizRoundID == null && x.QuestionType != "Media-News" && x.QuestionType?.Contains("Chat") != true).ToList();
                await Navigation.PushModalAsync(new QuestionCarouselPage(q.ID, carouselQuestions, true, q.AnsweredByCurrentUser != null, true, false, false, false, minPrio, maxPrio));
            }
        }
    }
}
