/*
 * Hosts the app's main tabbed screen and decides, on each appearance, which tab, dialog or
 * deep-linked page to show. The constructor restores the last tab from Settings and subscribes to
 * MessagingCenter messages that refresh the tab bells, rebuild the inbox view and fill the
 * top-question overlay. OnAppearing adjusts iOS margins, handles a crash from the last session,
 * calls RefreshOnAppearing, then opens any comment, question or profile queued in Settings, and
 * may show the email or PIN page. RefreshOnAppearing ends in SetActiveTabAsync, which toggles the
 * three views through SetActiveView and reloads data for the chosen tab. Settings is the shared
 * state: it holds the selected tab, the resume targets, the tutorial flag and the counters that
 * gate dialogs.
 */
using LanneVia.Data;
using LanneVia.Helpers;
using LanneVia.Views;
using LanneVia.Views.Results;
using LanneVia.Views.Inbox;
using LanneVia.Views.UserProfile;
using LanneVia.Views.Static;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using NLog;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Microsoft.AppCenter.Crashes;
using Acr.UserDialogs;
using LanneVia.Views.Community;

namespace LanneVia
{
    public partial class RootPage : ContentPage
    {
        /// <summary>
        /// Tab names are persisted as strings through ToString into Settings.SelectedTab, so
        /// renaming a member changes the stored value and an old stored name falls back to
        /// Questions in the constructor.
        /// </summary>
        public enum activeTab
        {
            Questions,
            Results,
            Community,
            FavoriteTeam
        }
        /// <summary>
        /// Public so SetActiveTab can compare against it; when a tapped tab equals this and
        /// alwaysSet is false, the tab is not rebuilt.
        /// </summary>
        public activeTab currentActiveTab;
        Guid AdvertID = new Guid("00000000-1111-0000-0000-000000000000");
        Guid QuestionSeparatorID = new Guid("00000000-2222-0000-0000-000000000000");
        private Questions FirstResultQuestion;
        private Questions FirstOpenQuestion;
        private readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Resource key for the News tab icon in its current badge state (plain or "new");
        /// SetActiveView reuses it so the badge survives switching to the Questions or Results tab.
        /// </summary>
        private String tabIconSource = (String)Application.Current.Resources["TabIconNews"];
        private News FirstNews;
        /// <summary>
        /// Starts false for every new RootPage, so the email prompt is skipped on the first
        /// qualifying appearance and shown only on a later one.
        /// </summary>
        private bool showEmailPage;
        /// <summary>
        /// Replaced on each SetInboxOverlay call; the recognizer field below keeps the one
        /// currently attached so it can be removed before a new one is added.
        /// </summary>
        private EventHandler overlayHandler;
        private TapGestureRecognizer currentOverlayTapGestureRecognizer;

        public RootPage()
        {
          
                InitializeComponent();
                Logger.Debug("Initializing RootPage.");
                Logger.Debug("Selected Tab in Settings: '" + Settings.SelectedTab + "'.");
                // Compares the stored string with each enum name; an empty, unknown or renamed
                // value takes the final else branch and selects Questions.
                if (Settings.SelectedTab == activeTab.Questions.ToString())
                {
                    currentActiveTab = activeTab.Questions;
                }
                else if (Settings.SelectedTab == activeTab.Results.ToString())
                {
                    currentActiveTab = activeTab.Results;
                    Logger.Debug("Active Tab on results page: " + Settings.SelectedTabResultSort + ".");
                }
                else if (Settings.SelectedTab == activeTab.FavoriteTeam.ToString())
                {
                    currentActiveTab = activeTab.FavoriteTeam;
                }
                else if (Settings.SelectedTab == activeTab.Community.ToString())
                {
                    currentActiveTab = activeTab.Community;
                }
                else
                {
                    currentActiveTab = activeTab.Questions;
                }
                Logger.Debug(String.Format($"Active Tab on Rootpage: {currentActiveTab}."));
                General.TrackDebugEvent("Initializing RootPage. Active Tab: " + currentActiveTab.ToString() + ". ");
                // The page draws its own header, so the navigation bar of any wrapping
                // NavigationPage is hidden.
                NavigationPage.SetHasNavigationBar(this, false);


                // Both "-Updated" messages route to UpdateBellsAsync, so a question or news table
                // refresh recounts the bells and the chat badge. Subscriptions use
                // Application.Current as the sender; only the inbox-exception subscription is
                // later removed, by ReloadInboxView.
                MessagingCenter.Subscribe<Object>(Application.Current, General.UpdateRequests.Questions + "-Updated", UpdateBellsAsync);
                MessagingCenter.Subscribe<Object>(Application.Current, General.UpdateRequests.News + "-Updated", UpdateBellsAsync);
                MessagingCenter.Subscribe<Object>(Application.Current, "InboxViewOnPropertyChangedException", ReloadInboxView);
                // The top-question list arrives as the message argument; SetInboxOverlay ignores a
                // null or empty list and leaves the overlay unchanged.
                MessagingCenter.Subscribe<Object, ObservableCollection<Questions>>(Application.Current, "TopQuestionsUpdated", SetInboxOverlay);
                Logger.Debug("Finished Initializing RootPage. Active Tab: " + currentActiveTab.ToString());
                General.TrackDebugEvent("Finished Initializing RootPage. Active Tab: " + currentActiveTab.ToString());
         
        }

        private void SetInboxOverlay(Object obj, ObservableCollection<Questions> questions)
        {
            // The vertical offset is applied before the null check, so the stack moves even when
            // no question arrives.
            topQuestionsStackLayout.TranslationY = Settings.TopQuestionsY;
            if (questions != null && questions.Count > 0)
            {
                // Every field is read from the first question of the list; the rest are used only
                // when the overlay is tapped.
                overlayBackgroundImage.Aspect = questions.FirstOrDefault().ListViewAspect;
                overlayBackgroundImage.Source = questions.FirstOrDefault().ImageUrlInboxBreaking;
                overlayBackgroundImage.Source = questions.FirstOrDefault().ImageUrlInboxHighlight;
                overlayBackgroundImage.Source = questions.FirstOrDefault().ImageUrlInbox;
                overlayUserImage.Source = questions.FirstOrDefault().DraftCreatedByImage;
                overlayUserLabel.Text = questions.FirstOrDefault().DraftCreatedByName;
                overlayLabel.Text = questions.FirstOrDefault().LabelText;
                overlayLabel.IsVisible = !(String.IsNullOrEmpty(questions.FirstOrDefault().LabelText));
                overlayQuestion.Text = questions.FirstOrDefault().Question;
                // A new recognizer is built on each call; with the removal at the check below, the
                // stack carries only one overlay recognizer at a time, so one tap never opens the
                // questions twice.
                TapGestureRecognizer overlayTapGestureRecognizer = new TapGestureRecognizer();

                // The lambda captures the collection itself, so a tap opens whatever the
                // collection holds at tap time, not a copy taken here. After navigation it marks
                // the tutorial done and hides the overlay, matching Overlay_Tapped.
                overlayHandler = async (s, e) =>
                {
                    Questions q = questions.FirstOrDefault();
                    List<Questions> qq = questions.ToList();

                    await NavigationService.OpenQuestions(q, qq, Settings.PrioMinTopQuestions);
                    Settings.TutorialCompleted = true;
                    overlayStackLayout.IsVisible = false;

                };
                overlayTapGestureRecognizer.Tapped -= overlayHandler;
                overlayTapGestureRecognizer.Tapped += overlayHandler;                

                if (currentOverlayTapGestureRecognizer != null)
                {
                    topQuestionsStackLayout.GestureRecognizers.Remove(currentOverlayTapGestureRecognizer);
                }
                currentOverlayTapGestureRecognizer = overlayTapGestureRecognizer;
                topQuestionsStackLayout.GestureRecognizers.Add(overlayTapGestureRecognizer);
                overlayStackLayout.IsVisible = true;
                
            }
            
        }


        protected async override void OnAppearing()
        {
            base.OnAppearing();

            Logger.Debug("RootPage -> OnAppearing -> Start.");

            // On iOS the safe-area inset is stored in Settings and the background image and
            // overlay are pulled up by its top value so they extend under the status bar.
            if (Device.RuntimePlatform == "iOS")
            {
                Thickness thickness = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(this.On<iOS>());
                Settings.IOSInset = thickness;

                // Example: a top inset of 44 gives a margin of 0,-44,0,0; a device reporting zero
                // insets gets a fixed -20 instead.
                if (thickness != new Thickness(0))
                {
                    bgrImage.Margin = new Thickness(0, thickness.Top * -1, 0, 0);
                    overlayStackLayout.Margin = new Thickness(0, thickness.Top * -1, 0, 0);
                }
                else
                {
                    bgrImage.Margin = new Thickness(0, -20, 0, 0);
                    overlayStackLayout.Margin = new Thickness(0, -20, 0, 0);
                }
            }

            // Fills the cached user only when it is empty; OnHeaderUserImagePressed clears this
            // cache to force a fresh read.
            if (Settings.CurrentUser == null)
            {
                Settings.CurrentUser = await App.dbConnectionManager.GetCurrentUserAsync();
            }

            // Check if last session crashed
            if (!Settings.CheckedForCrashInLastSession)
            {
                // The flag is set before any await, so another appearance while the crash check is
                // still running, or any later appearance, skips the check.
                Settings.CheckedForCrashInLastSession = true;
                bool hasCrashed = await Crashes.HasCrashedInLastSessionAsync();
                Logger.Debug($"App crashed in last session: {hasCrashed}.");
                if (hasCrashed)
                {
                    // Failures while storing or sending the report are caught and only tracked as
                    // an event, so the dialog logic below still runs.
                    try
                    {
                        ErrorReport crashReport = await Crashes.GetLastSessionCrashReportAsync();
                        await App.dbConnectionManager.SendCrashReport(crashReport);
                        Logger.Info(String.Format($"The following crash was detected by AppCenter at {crashReport.AppErrorTime} ({crashReport.Id}):"));
                        Logger.Warn(crashReport.StackTrace ?? "");
                        string stackTrace = crashReport.StackTrace ?? "";
                        // The log upload subject is the crash id plus at most the first 400
                        // characters of the stack trace; a 1000-character trace is cut to 400, a
                        // 120-character one is sent whole, and a null trace becomes an empty
                        // string.
                        if (await General.ZipAndSendLogFilesAsync("[" + crashReport.Id + "] " + stackTrace.Substring(0, Math.Min(400, stackTrace.Length)), "Crash report"))
                        {
                            Logger.Info("Logfiles have been sent to server.");
                        }
                        else
                        {
                            Logger.Warn("Logfiles were not sent to server.");
                        }
                    }
                    catch (Exception ex)
                    {
                        General.TrackEvent("Error storing crash report in internal database.");
                    }

                    // Check if the better error report dialog option should be used
                    if (Data.ConfigValues.IsErrorReportOpenOnError())
                    {
                        await Navigation.PushModalAsync(new ErrorReportPage());
                    }
                    else if (Data.ConfigValues.IsErrorReportAskOnError())
                    {
                        // Ask user if he wants to send an error report
                        if (!await UserDialogs.Instance.ConfirmAsync("Leider ist beim letzten Mal ein Fehler aufgetreten :-( Möchtest du uns diesen melden damit wir ihn untersuchen können?", "Fehler melden", "Nein", "Ja"))
                        {
                            // Open error report dialog
                            await Navigation.PushModalAsync(new ErrorReportPage());
                        }
                        else
                        {
                            // Check if we should always send error reports on error
                            if (Data.ConfigValues.SendErrorReportAlwaysOnErrors())
                            {
                                // Reached when the user declined; logs are still sent
                                // automatically if configuration requests it.
                                await General.ZipAndSendLogFilesAsync("Fehler ohne Meldung", "AutoReport");
                            }
                        }
                    }
                }
            }

            // Do main stuff to update the screen
            await RefreshOnAppearing();

            // Resume targets are checked in priority order comment, question, profile; only the
            // first non-empty one is opened on this appearance.
            if (Settings.OpenThisCommentOnResume != Guid.Empty)
            {
                // Display a specific comment the user wants us to display on resume
                Logger.Debug(String.Format($"Comment '{Settings.OpenThisCommentOnResume}' should be opened now."));
                Guid questionIDFromPush = Settings.OpenThisQuestionOnResume;
                // All pending targets are cleared before navigating, so the next OnAppearing,
                // which also runs when the modal page closes, does not open them again.
                Settings.OpenThisCommentOnResume = Guid.Empty;
                Settings.OpenThisQuestionOnResume = Guid.Empty;
                Settings.OpenThisUserProfileOnResume = Guid.Empty;
                // A comment can only be shown through its question, so a comment id without a
                // question id is dropped after logging.
                if (questionIDFromPush == Guid.Empty)
                {
                    Logger.Debug("No question ID was supplied so we could not open comment.");
                }
                else
                {
                    Logger.Debug(String.Format($"Comment belongs to question '{questionIDFromPush}' so open this comments page now."));
                    QuestionCommentsPage commentPage = new QuestionCommentsPage(questionIDFromPush);
                    await Navigation.PushModalAsync(commentPage);
                }
            }
            else if (Settings.OpenThisQuestionOnResume != Guid.Empty)
            {
                // Display a specific question the user wants us to display on resume
                Logger.Debug(String.Format($"Question '{Settings.OpenThisQuestionOnResume}' should be opened now."));
                Guid questionIDFromPush = Settings.OpenThisQuestionOnResume;
                Settings.OpenThisQuestionOnResume = Guid.Empty;
                Settings.OpenThisUserProfileOnResume = Guid.Empty;
                Logger.Debug(String.Format($"Opening Question '{questionIDFromPush}'  now."));
                // The carousel receives the full list of unanswered and answered questions with
                // the pushed question id, so the user can swipe on from it.
                List<Questions> qfc = await this.GetQuestionsForCarousel(true, true, false, false, questionIDFromPush);
                QuestionCarouselPage page = new QuestionCarouselPage(questionIDFromPush, qfc, true, true, false, false, false, false);
                await Navigation.PushModalAsync(page);
            }
            else if (Settings.OpenThisUserProfileOnResume != Guid.Empty)
            {
                // Display a specific user the user wants us to display on resume
                Logger.Debug(String.Format($"Profile of user '{Settings.OpenThisUserProfileOnResume}' should be opened now."));
                Guid userIdFromPush = Settings.OpenThisUserProfileOnResume;
                Settings.OpenThisUserProfileOnResume = Guid.Empty;
                Logger.Debug(String.Format($"Opening UserProfile '{userIdFromPush}' now."));
                ContentPage page;
                // A pushed id equal to the signed-in user's id opens the editable UserPage; any
                // other id opens OtherUserPage.
                if (userIdFromPush == Settings.UserGUID)
                {
                    page = new UserPage(await App.dbConnectionManager.GetCurrentUserAsync());
                }
                else
                {
                    page = new OtherUserPage(userIdFromPush);
                }
                await Navigation.PushModalAsync(page);
            }

            //Check if other jobs needs to be done
            if (!Settings.HousekeepingJobsDone)
            {
                Logger.Debug("Housekeeping not done yet. Start now.");
                await General.DoHousekeepingJobs();
            }

            //Check if EmailPage has been shown should be shown
            if (!Settings.EmailPageShown)
            {
                // The PIN page appears only within one day of requesting a code: a code requested
                // yesterday at 10:00 shows the page at 09:00 today but not at 11:00.
                if (Settings.EmailCodeReguestedAt.AddDays(1) > DateTime.Now)
                {
                    Settings.EmailPageShown = true;
                    // Setting EmailPageShown first also blocks the email prompt below on this same
                    // appearance.
                    await Navigation.PushModalAsync(new NavigationPage(new PinPage(Settings.RequestedCodeEmail))
                    {
                        BarTextColor = Color.White
                    });
                }

            }

            // The email prompt is considered only on every third app start (counter 3, 6, 9 …) and
            // only for a known user with no email. Example: on start 6 the first appearance just
            // arms showEmailPage, a later appearance shows EmailPage.
            if (!Settings.EmailPageShown && Settings.AppStartCounter % 3 == 0 && Settings.CurrentUser != null && string.IsNullOrEmpty(Settings.CurrentUser.Email))
            {
                if (showEmailPage)
                {
                    Settings.EmailPageShown = true;
                    await Navigation.PushModalAsync(new NavigationPage(new EmailPage())
                    {
                        BarTextColor = Color.White
                    });
                }
                showEmailPage = true;
            }

            // The tutorial overlay stays visible until either tap path sets TutorialCompleted.
            overlayStackLayout.IsVisible = !(Settings.TutorialCompleted);
        }

        public async Task<bool> RefreshOnAppearing()
        {
             Logger.Debug($"RefreshOnAppearing RootPage -> Start .");
            General.TrackDebugEvent("RefreshOnAppearing RootPage -> Start .");


            // Check if we need to reload questions because the user's interests have been changed but the change is not deployed yet
            if (Settings.ReloadQuestionsDueToInterestsChanges)
            {
                Logger.Debug("Reload all questions because interests have been changed.");
                // A blocking loading dialog covers the awaited full reload so the user does not
                // act on the old inbox order; the flag is cleared before the reload starts.
                UserDialogs.Instance.ShowLoading("Wir sortieren die Fragen-Inbox jetzt nach deinen Interessen");
                Settings.ReloadQuestionsDueToInterestsChanges = false;
                await General.updateTablesSilentAsync(true);
                UserDialogs.Instance.HideLoading();
            }

            // Check if current user is missing in the local database
            if (Settings.UserGUID != Guid.Empty && App.dbConnectionManager.GetCurrentUser() == null)
            {
                Logger.Debug("Did not find current user '" + Settings.UserGUID.ToString() + "' in internal user table. Reloading data.");
                General.TrackDebugEvent("Did not find current user '" + Settings.UserGUID.ToString() + "' in internal user table. Reloading data.");
                await General.updateTableAsync(General.UpdateRequests.Friends, true, true);
                int nr = await App.dbConnectionManager.CountAllUsersAsync();
                Logger.Debug("User table now contains " + nr.ToString() + " records.");
                General.TrackDebugEvent("User table now contains " + nr.ToString() + " records.");
            }

            // Download tables from remote
            Logger.Debug("Update all Tables if necessary.");
            General.TrackDebugEvent("Update all Tables if necessary.");
            // This update is started without await, so the tab setup below runs while tables are
            // still downloading.
            General.updateTablesSilentAsync(false);


            // Show main page
            await SetActiveTabAsync();

            Logger.Debug("RefreshOnAppearing RootPage -> End.");
            General.TrackDebugEvent("RefreshOnAppearing RootPage -> End.");

            // Always returns true; callers get no signal about failed updates.
            return true;
        }

        async void UpdateBellsAsync(object obj)
        {
            // Each view refreshes its own bell first; the chat badge logic below concerns only the
            // News tab icon.
            inboxView.UpdateBell();
            resultsView.UpdateBell();
            communityView.UpdateBell();
            ulong chatMessages = 0;
            // The total chat message count is the sum of TotalComments over all chats, compared
            // with the count the user has already read, stored in Settings.ChatMessages.
            List<Questions> chats = await App.dbConnectionManager.GetChats();
            foreach(Questions chat in chats)
            {
                chatMessages = chatMessages + (ulong)chat.TotalComments;

            }
            // Example: 10 read and 12 total with the community view hidden shows the "new" icon,
            // but only after the first app start; 12 read and 12 total restores the plain icon.
            // While the community view is visible neither branch runs.
            if(Convert.ToUInt64(Settings.ChatMessages) < chatMessages && communityView.IsVisible != true)
            {
                if (Settings.AppStartCounter > 1)
                {
                    Logger.Debug($"{Settings.ChatMessages} of {chatMessages} chat messages readed. Set badge.");
                    // Storing the key in tabIconSource lets SetActiveView keep the badge when
                    // other tabs are selected.
                    tabIconSource = (String)Application.Current.Resources["TabIconNewsNew"];
                    TabIconNews.Source = tabIconSource;
                }
            }
            else if(Convert.ToUInt64(Settings.ChatMessages) >= chatMessages && communityView.IsVisible != true)
            {
                Logger.Debug($"{Settings.ChatMessages} of {chatMessages} chat messages readed. Remove badge.");
                tabIconSource = (String)Application.Current.Resources["TabIconNews"];
                TabIconNews.Source = tabIconSource;
            }
        }

        /// <summary>
        /// Tab bar taps pass alwaysSet false, so tapping the current tab does not reload it;
        /// passing true forces a full rebuild of the chosen tab.
        /// </summary>
        public async void SetActiveTab(activeTab selectedTab, bool alwaysSet)
        {
            if (currentActiveTab == selectedTab && !alwaysSet)
            {
                Logger.Debug("Tab '" + selectedTab.ToString() + "' is already active so no need to set to active again.");
                General.TrackDebugEvent("Tab '" + selectedTab.ToString() + "' is already active so no need to set to active again.");
                ScrollActiveTabToTop();
            }
            else
            {
                Logger.Debug("Set active Tab to '" + selectedTab.ToString() + "'.");
                General.TrackDebugEvent("Set active Tab to '" + selectedTab.ToString() + "'.");
                currentActiveTab = selectedTab;
                await SetActiveTabAsync();
            }
        }

        private void ScrollActiveTabToTop()
        {
            
        }


        private async System.Threading.Tasks.Task SetActiveTabAsync()
        {
            Logger.Debug("SetActiveTabAsync -> Start.");
            General.TrackDebugEvent("SetActiveTab -> Start.");
            // An empty user id only records first-start events; no view is toggled and the
            // configuration update at the end still runs.
            if (Settings.UserGUID == Guid.Empty)
            {
                // First time the start app with this version
                Logger.Debug("User ID is empty. It's the first application start.");
                General.TrackDebugEvent("User ID is empty. It's the first application start.");
                General.TrackEvent("Expired: First start after installation.");

            }
            else
            {
                Logger.Debug($"Current active tab is '{currentActiveTab}'.");
                Logger.Debug("Current User ID is '" + Settings.UserGUID.ToString() + "'.");
                General.TrackDebugEvent("Current User ID is '" + Settings.UserGUID.ToString() + "'.");

                User startUser = await App.dbConnectionManager.GetCurrentUserAsync();
                // A user id with no local user record logs the user out and replaces the whole
                // main page with registration, so nothing below the switch shows a tab.
                if (startUser == null)
                {
                    // Because of the null check above, the first message of this conditional is
                    // the one recorded.
                    String newevent = startUser == null ? "No record found in local database for current user '" + Settings.UserGUID.ToString() + "'." :
                        "No user name found in local database for current user '" + Settings.UserGUID.ToString() + "'.";
                    General.TrackEvent(newevent);
                    await App.dbConnectionManager.LogOut();
                    Application.Current.MainPage = new RegistrationPage();
                }
                else
                {
                    switch (currentActiveTab)
                    {
                        case activeTab.Questions:
                            Logger.Debug("Showing Questions Tab.");
                            General.TrackDebugEvent("Showing Questions Tab.");
                            bgrImage.IsVisible = true;

                            // Each case stores its tab in Settings.SelectedTab, which the
                            // constructor reads to restore the tab on the next launch.
                            Settings.SelectedTab = activeTab.Questions.ToString();
                            SetActiveView(inboxView);
                            // Media news, news and questions are updated in this order before the
                            // header is drawn; each call passes false as its second argument.
                            await General.updateTableAsync(General.UpdateRequests.MediaNews, false);
                            await General.updateTableAsync(General.UpdateRequests.News, false);
                            await General.updateTableAsync(General.UpdateRequests.Questions, false);
                            // Clearing the last seen question id here and in the Community case
                            // resets that marker whenever the tab is shown.
                            Settings.LastSeenQuestionId = Guid.Empty;

                            inboxView.ShowHeader(await App.dbConnectionManager.GetCurrentUserAsync());
                            break;

                        case activeTab.Results:
                            Logger.Debug("Showing Results Tab.");
                            General.TrackDebugEvent("Showing Results Tab.");
                            bgrImage.IsVisible = false;

                            Settings.SelectedTab = activeTab.Results.ToString();

                            SetActiveView(resultsView);

                            // The carousel is awaited before the header is filled so the header is
                            // drawn on top of current results.
                            await resultsView.UpdateCarouselAsync();
                            resultsView.ShowHeader(await App.dbConnectionManager.GetCurrentUserAsync());

                            break;

                        case activeTab.Community:
                            Logger.Debug("Showing Community Tab.");
                            General.TrackDebugEvent("Showing Community Tab.");
                           bgrImage.IsVisible = false;
                            Settings.SelectedTab = activeTab.Community.ToString();
                            SetActiveView(communityView);
                            await General.updateTableAsync(General.UpdateRequests.News, false, true);
                            await communityView.UpdateCarousel();
                            // The first-info flag is cleared once the community tab has been
                            // shown.
                            if (Settings.HasNewsFirstInfo)
                            {
                                Settings.HasNewsFirstInfo = false;
                            }
                            Settings.LastSeenQuestionId = Guid.Empty;
                            communityView.ShowHeader(await App.dbConnectionManager.GetCurrentUserAsync());

                            break;

                        // This case does not call SetActiveView, so the previously visible view
                        // and tab icons stay as they were.
                        case activeTab.FavoriteTeam:
                            Logger.Debug("Showing Favorite Team tab.");
                            General.TrackDebugEvent("Showing Favorite Team Tab.");
                            Settings.SelectedTab = activeTab.FavoriteTeam.ToString();
                            await General.updateTableAsync(General.UpdateRequests.Questions, false, true);
                            List<Questions> myQuestions = await App.dbConnectionManager.GetAllQuestionsAsync(true, true, false, false, Guid.Empty, false, true);
                            Logger.Debug(String.Format($"Found {myQuestions.Count} questions from my favorite team."));

                            // Questions are split by OpenForAnswer into an open group and an
                            // answered group, and a group is added only if it has members, so an
                            // empty result gives an empty collection.
                            QuestionsGrouped openQuestions = new QuestionsGrouped("Offene Fragen");
                            QuestionsGrouped answeredQuestions = new QuestionsGrouped("Beantwortete Fragen");
                            foreach (Questions question in myQuestions)
                            {
                                if (question.OpenForAnswer)
                                {
                                    openQuestions.Add(question);
                                }
                                else
                                {
                                    answeredQuestions.Add(question);
                                }
                            }
                            ObservableCollection<QuestionsGrouped> questionsGroupedByOpenClose = new ObservableCollection<QuestionsGrouped>();

                            if (openQuestions.Count > 0)
                            {
                                questionsGroupedByOpenClose.Add(openQuestions);
                            }
                            if (answeredQuestions.Count > 0)
                            {
                                questionsGroupedByOpenClose.Add(answeredQuestions);
                            }

                            break;

                        default:
                            Logger.Debug("Don't know which Tab to show. '" + currentActiveTab.ToString() + "' is not defined.");
                            General.TrackEvent("Unknown Tab...? See '" + currentActiveTab.ToString() + "'.");
                            // SetActiveTab is async void and is not awaited, so the configuration
                            // update below can start before the Questions tab is set up.
                            SetActiveTab(activeTab.Questions, true);
                            break;
                    }
                }
            }

            // Runs after every branch, including first start and the registration switch.
            await General.updateTableAsync(General.UpdateRequests.Configuration, false);

            Logger.Debug("SetActiveTabAsync -> End.");
            General.TrackDebugEvent("SetActiveTabAsync -> End.");
        }

        /// <summary>
        /// Exactly one of the three views is visible after this call when a matching view is
        /// passed; any other view hides all three and falls into the last branch.
        /// </summary>
        private void SetActiveView(View activeView)
        {
            inboxView.IsVisible = inboxView == activeView;
            resultsView.IsVisible = resultsView == activeView;
            communityView.IsVisible = communityView == activeView;

            // The visible view decides the icons: its tab gets the active icon and a bold label.
            // The News icon uses tabIconSource unless the community view is active, where it
            // always shows its active icon.
            if (inboxView.IsVisible)
            {
                TabIconQuestions.Source = (String)Application.Current.Resources["TabIconQuestionsActive"];
                TabIconResults.Source = (String)Application.Current.Resources["TabIconResults"];
                TabIconNews.Source = tabIconSource;

                TabIconQuestionsLabel.FontAttributes = FontAttributes.Bold;
                TabIconResultsLabel.FontAttributes = FontAttributes.None;
                TabIconNewsLabel.FontAttributes = FontAttributes.None;
            }
            else if (resultsView.IsVisible)
            {
                TabIconQuestions.Source = (String)Application.Current.Resources["TabIconQuestions"];
                TabIconResults.Source = (String)Application.Current.Resources["TabIconResultsActive"];
                TabIconNews.Source = tabIconSource;

                TabIconQuestionsLabel.FontAttributes = FontAttributes.None;
                TabIconResultsLabel.FontAttributes = FontAttributes.Bold;
                TabIconNewsLabel.FontAttributes = FontAttributes.None;
            }
            else if (communityView.IsVisible)
            {
                TabIconQuestions.Source = (String)Application.Current.Resources["TabIconQuestions"];
                TabIconResults.Source = (String)Application.Current.Resources["TabIconResults"];
                TabIconNews.Source = (String)Application.Current.Resources["TabIconNewsActive"];

                TabIconQuestionsLabel.FontAttributes = FontAttributes.None;
                TabIconResultsLabel.FontAttributes = FontAttributes.None;
                TabIconNewsLabel.FontAttributes = FontAttributes.Bold;
            }
            else
            {
                TabIconQuestions.Source = (String)Application.Current.Resources["TabIconQuestions"];
                TabIconResults.Source = (String)Application.Current.Resources["TabIconResults"];
                TabIconNews.Source = tabIconSource;

                TabIconQuestionsLabel.FontAttributes = FontAttributes.None;
                TabIconResultsLabel.FontAttributes = FontAttributes.None;
                TabIconNewsLabel.FontAttributes = FontAttributes.None;
            }
        }

        public void OnTabQuestionsTapped(object sender, EventArgs e)
        {
            SetActiveTab(activeTab.Questions, false);
        }
        private void OnTabResultsTapped(object sender, EventArgs e)
        {
            SetActiveTab(activeTab.Results, false);
        }

        public void OnTabNewsTapped(object sender, EventArgs e)
        {
            SetActiveTab(activeTab.Community, false);
        }

        private void OnTabFavoriteTeamTapped(object sender, EventArgs e)
        {
            SetActiveTab(activeTab.FavoriteTeam, false);
        }

        public void OnHeaderLanneViaImagePressed(object sender, EventArgs e)
        {
            ScrollActiveTabToTop();
        }

        public async Task OnHeaderUserImagePressed(object sender, EventArgs e)
        {
            // The page is disabled during the lookups so repeated taps cannot push several user
            // pages; it is re-enabled after the push returns.
            this.IsEnabled = false;
            User user = await App.dbConnectionManager.GetCurrentUserAsync();
            // Zero followers and zero following is treated as possibly stale data: first the
            // cached user is cleared and re-read, then, if still zero, friends and the user are
            // fetched from the server.
            if (user.Followers == 0 && user.Following == 0)
            {
                Logger.Debug("User has no followers and no followings. Refresh from local db.");

                Settings.CurrentUser = null;

                user = await App.dbConnectionManager.GetCurrentUserAsync();

                if (user.Followers == 0 && user.Following == 0)
                {
                    Logger.Debug("User still has no followers and followings. Refresh from server.");

                    await App.dbConnectionManager.RetrieveAllFriendsAndUserAsync();

                    user = await App.dbConnectionManager.GetCurrentUserAsync();
                    Logger.Debug(String.Format($"After retrieval from server, user has {user.Followers} followers and {user.Following} followings."));
                }
            }
            await Navigation.PushModalAsync(new UserPage(user));
            this.IsEnabled = true;
        }

        public async void OnFavoriteTeamQuestionTapped(object sender, EventArgs e)
        {
            Logger.Debug("OnFavoriteTeamQuestionTapped");
        }

        public async void OnFavoriteTeamCommentsTapped(object sender, EventArgs e)
        {
        }

        public async void OnNewsItemTapped(object sender, EventArgs e)
        {
                this.IsEnabled = false;

            Logger.Debug("OnNewsTapped -> Start.");
            General.TrackDebugEvent("OnNewsTapped -> Start.");
            
            // The sender must be a ListView whose selected item is a News; the selection is
            // cleared so the same row can be picked again later.
            ListView lv = sender as ListView;
            News itemdata = (News)lv.SelectedItem;
            lv.SelectedItem = null;

            // Items are routed by which id they carry, in the order comment, question, user; an
            // item with a comment id must also carry a question id, since Value is read directly.
            if (itemdata.CommentID != null)
            {
                General.TrackEvent("User opens commentpage from news page");
                Guid questionID = itemdata.QuestionID.Value;
                Guid commentID = itemdata.CommentID ?? default(Guid);
                Logger.Debug("Display comment '{0}' on question '{1}'.", commentID.ToString(), questionID.ToString());
                General.TrackDebugEvent("Display comment '" + commentID.ToString() + "' on question '" + questionID.ToString() + "'.");
                // Show All comments for this question
                QuestionCommentsPage questionCommentsPage = new QuestionCommentsPage(questionID);
                await Navigation.PushModalAsync(questionCommentsPage);
            }
            else if (itemdata.QuestionID != null)
            {
                General.TrackEvent("User opens question from news page");
                Guid questionID = itemdata.QuestionID ?? default(Guid);
                Logger.Debug("Display question '" + questionID.ToString() + "'.");
                General.TrackDebugEvent("Display question '" + questionID.ToString() + "'.");

                // The question opens only if it appears in the carousel list, so a question not
                // available to the current user opens nothing.
                List<Questions> questionsForCarousel = await this.GetQuestionsForCarousel(true, true, false, false, questionID);

                if (questionsForCarousel.Find(q => q.ID == questionID) == null)
                {
                    Logger.Info(String.Format($"Question '{questionID}' is not available for current user. Do not open anything."));
                }
                else
                {
                    QuestionCarouselPage page = new QuestionCarouselPage(questionID, questionsForCarousel, true, true, false, false, false, false);
                    await Navigation.PushModalAsync(page);
                }

            }
            else if (itemdata.UserID != null)
            {
                Guid userID = itemdata.UserID;
                // The own-user check decides between the editable UserPage and OtherUserPage.
                if (userID == Settings.UserGUID)
                {
                    General.TrackEvent("User opens own userpage from news page");
                    Logger.Debug("Open user page from current user '" + userID.ToString() + "'.");
                    General.TrackDebugEvent("Open user page from current user '" + userID.ToString() + "'.");
                    User currentUser = await App.dbConnectionManager.GetCurrentUserAsync();
                    await Navigation.PushModalAsync(new UserPage(currentUser));
                }
                else
                {
                    General.TrackEvent("User opens other userpage from news page");
                    Logger.Debug("Open user page from other user '" + userID.ToString() + "'.");
                    General.TrackDebugEvent("Open user page from other user '" + userID.ToString() + "'.");

                    ContentPage page;
                    if (userID == Settings.UserGUID)
                    {
                        page = new UserPage(await App.dbConnectionManager.GetCurrentUserAsync());
                    }
                    else
                    {
                        page = new OtherUserPage(userID);
                    }
                    await Navigation.PushModalAsync(page);
                }
            }

            // Re-enabled after any pushed page's push call returns, or at once when nothing was
            // opened.
            this.IsEnabled = true;
            Logger.Debug("OnNewsTapped -> End.");
            General.TrackDebugEvent("OnNewsTapped -> End.");

        }

        public async void OnTabAllQuestionsCurrentTappedAsync(object sender, EventArgs e)
        {
        }


        public async void OnTabAllQuestionsPopularTappedAsync(object sender, EventArgs e)
        {
            Logger.Debug("OnTabAllQuestionsPopularTapped -> Start.");
        }

        public async void OnTabAllQuestionsSearchTappedAsync(object sender, EventArgs e)
        {
        }

        public async void OnTabAllQuestionsMyTeamTappedAsync(object sender, EventArgs e)
        {
        }

        private async void OnTabAddQuestionTapped(object sender, EventArgs e)
        {
            // Creating a question requires connectivity; offline users get an alert and no page is
            // pushed.
            if (await ConnectivityCheck.CheckIfOnline())
            {
                General.TrackEvent("User wants to create a new question.");
                await Navigation.PushModalAsync(new CreateNewQuestion());
            }
            else
            {
                Logger.Debug("Show Infobox Server nicht erreichbar");
                General.TrackEvent("server not available");
                await UserDialogs.Instance.AlertAsync("Da Du momentan nicht online bist, kannst Du gerade keine Frage stellen! Bitte später noch einmal versuchen.", "Server nicht erreichbar", "OK");
            }
        }

        private async Task<List<Questions>> GetQuestionsForCarousel(bool includeUnansweredQuestions, bool includeAnsweredQuestions, bool sortByPriority, bool sortByPopularity, Guid currentQuestionId)
        {
            List<Questions> questionsToFilter;
            // In search mode the carousel uses the stored search results and ignores all filter
            // flags and the current question id.
            if (Settings.SelectedTabResultSort == "search")
            {
                Logger.Debug("Search Questions should be shown.");
                questionsToFilter = await App.dbConnectionManager.GetSearchQuestionsAsQuestionsAsync();
            }
            else
            {
                Logger.Debug("All current questions (not search results) should be shown.");
                // Outside search mode the flags and the current question id are passed through to
                // the database query.
                questionsToFilter = await App.dbConnectionManager.GetAllQuestionsAsync(includeUnansweredQuestions, includeAnsweredQuestions, sortByPopularity, sortByPriority, currentQuestionId);
            }
            Logger.Debug(String.Format($"Found {questionsToFilter.Count} questions to show in carousel."));
            return questionsToFilter;
        }

        private async void ReloadInboxView(Object obj)
        {
            Logger.Debug("Reload InboxView.");
            // The rebuild runs on the main thread because it changes the visual tree; the
            // messaging callback may arrive on another thread.
            await Device.InvokeOnMainThreadAsync(() =>
            {
                MainGrid.Children.Remove(inboxView);
                // The initializer reads IsVisible from the old view before the field is
                // reassigned, so the new view inherits the old view's visibility.
                inboxView = new LanneVia.Views.Inbox.InboxNewView()
                {
                    IsVisible = inboxView.IsVisible
                };
                // The replacement goes back into cell 0,0 of the grid, where the other views are
                // expected to share the same cell.
                MainGrid.Children.Add(inboxView, 0, 0);
            });
            // Unsubscribing after the first rebuild means a later exception message no longer
            // recreates the view.
            MessagingCenter.Unsubscribe<Object>(Application.Current, "InboxViewOnPropertyChangedException");

           
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so it never pops or closes this
            // root page.
            return true;
        }

        void Overlay_Tapped(object sender, EventArgs e)
        {
            // Tapping the overlay itself dismisses the tutorial without opening questions; the
            // flag keeps OnAppearing from showing it again.
            Settings.TutorialCompleted = true;
            overlayStackLayout.IsVisible = false;
        }
    }
}
