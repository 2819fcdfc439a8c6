/*
 * Shows the user's settings as collapsible sections and keeps the interest selection in step with
 * the server. A constructor can open one section at start, and after that each header tap flips a
 * section's visibility and its arrow icon. The first appearance of each page instance refreshes
 * the interests from the server. Every appearance reloads interests and blocked users from the
 * local database and stores the interests as a snapshot in currentInterests. When the page
 * disappears, SaveInterests compares that snapshot with the database and sends only the interests
 * that differ, while the remaining handlers open legal, help, feedback, error report and debug
 * pages or log the user out.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LanneVia.Data;
using LanneVia.Helpers;
using LanneVia.Views.Static;
using LanneVia.Views.Templates;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static LanneVia.Helpers.General;
using Settings = LanneVia.Helpers.Settings;

namespace LanneVia.Views.UserProfile
{
    public partial class UserSettingsPage : ContentPage
    {
        private readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Interest rows as last read by SetValuesAsync. SaveInterests compares the database
        /// against this baseline, and it is replaced on every appearance.
        /// </summary>
        private List<Interests> currentInterests;
        /// <summary>
        /// Set after the first server refresh in OnAppearing, so later appearances of the same
        /// instance only reload from the local database. A new page instance starts with false and
        /// refreshes again.
        /// </summary>
        bool HasUpdatedInterests;

        /// <summary>
        /// Guards ReportError_Clicked against a second tap while the error report page is still
        /// being pushed.
        /// </summary>
        bool ReportErrorClicked;

        public UserSettingsPage()
        {
            InitializeComponent();
            SetValues();
        }

        /// <summary>
        /// Opens the section named by openThisSection by making its layout visible and turning its
        /// header icon to IconDown. Any other string, null included, matches no case and leaves
        /// every section as the XAML defines it. No data is loaded here; that happens in
        /// OnAppearing.
        /// </summary>
        public UserSettingsPage(string openThisSection)
        {
            InitializeComponent();
            SetValues();

            switch (openThisSection)
            {
                case "Interests":
                    InterestsStackLayout.IsVisible = true;
                    ShowInterestsHeader.Source = (string)Application.Current.Resources["IconDown"];
                    break;
                case "PushNotifications":
                    PushNotificationsSettings.IsVisible = true;
                    ShowPushNotificationsHeader.Source = (string)Application.Current.Resources["IconDown"];
                    break;
                case "Questions":
                    QuestionsAndCommentsSettings.IsVisible = true;
                    ShowQuestionsAndCommentsHeader.Source = (string)Application.Current.Resources["IconDown"];
                    break;
                case "BlockedUsers":
                    BlockedUsersOverviewStackLayout.IsVisible = true;
                    ShowBlockedUsersIcon.Source = (string)Application.Current.Resources["IconDown"];
                    break;
                case "Legal":
                    LegalStackLayout.IsVisible = true;
                    LegalHeader.Source = (string)Application.Current.Resources["IconDown"];
                    break;
                case "Rules":
                    LegalStackLayout.IsVisible = true;
                    rulesHeader.Source = (string)Application.Current.Resources["IconDown"];
                    break;
            }
        }

        /// <summary>
        /// The server refresh is awaited before SetValuesAsync, so the interests are read from the
        /// database only after the refresh has finished.
        /// </summary>
        protected override async void OnAppearing()
        {
            Logger.Debug("OnAppearing UserPage -> Start.");

            base.OnAppearing();

            if (!HasUpdatedInterests)
            {
                Logger.Debug("Reloading Interests.");
                await General.updateTableAsync(UpdateRequests.Interests, true, true, false);
                HasUpdatedInterests = true;
            }

            await SetValuesAsync();
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            // Sends the interests whose selection changed since the page appeared, also those
            // whose single update after a tap did not reach the server.
            await SaveInterests();
        }

        /// <summary>
        /// Runs synchronously from both constructors, so it only reads Settings and needs no
        /// database access. Settings.CurrentUser must already be set when the page is built.
        /// </summary>
        public void SetValues()
        {
            Logger.Debug("Current App Version is " + Settings.CurrentAppVersion + ".");
            CurrentAppVersion.Text = Settings.CurrentAppVersion;

            // only users with verified accounts can log out
            logoutButton.IsVisible = !String.IsNullOrEmpty(Settings.CurrentUser.Verified);
        }

        /// <summary>
        /// Rebuilds both lists from scratch. Each child collection is cleared before rows are
        /// added, so repeated appearances do not duplicate rows. Example: with 5 interests in the
        /// database, InterestsStackLayout holds 5 template views afterwards, each bound to one
        /// Interests object.
        /// </summary>
        public async Task SetValuesAsync()
        {
            var allInterests = await App.dbConnectionManager.GetAllInterestsAsync();
            // This assignment resets the baseline for SaveInterests, so selection changes stored
            // before this point no longer count as changes.
            currentInterests = allInterests;
            var interestsList = SetupInterestList(allInterests);

            InterestsStackLayout.Children.Clear();
            foreach(var interest in interestsList)
            {
                InterestsStackLayout.Children.Add(interest);
            }

            var blockedUsers = await App.dbConnectionManager.GetAllBlockedUsersAsync();
            Logger.Debug($"User has {blockedUsers.Count} blocked users.");
            BlockedUserListStackLayout.Children.Clear();
            // With zero blocked users the whole section is hidden, even when the constructor
            // opened it for "BlockedUsers".
            if (blockedUsers.Count == 0)
            {
                BlockedUsersOverviewStackLayout.IsVisible = false;
            }
            else
            {
                // UserListCreator builds the row views. They go into the inner
                // BlockedUserListStackLayout, while the outer overview layout keeps its current
                // visibility.
                var blockedUserList = UserListCreator.SetupUserList(blockedUsers);
                foreach (var user in blockedUserList)
                {
                    BlockedUserListStackLayout.Children.Add(user);
                }
            }
        }

        /// <summary>
        /// Popping this modal makes the page disappear, which runs OnDisappearing and with it
        /// SaveInterests.
        /// </summary>
        public async void OnHeaderBackImagePressed(object sender, EventArgs e)
        {
            Logger.Debug("Close UserSettingsPage.");
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// compares selected Interest values with the ones in the database
        /// and if there are differences, the new values are saved now
        /// </summary>
        async Task SaveInterests()
        {
            // Only interests present in the new read are checked, so rows that appear only in the
            // old snapshot are ignored. Example: old {1: off, 2: on} and new {1: on, 2: on, 3:
            // off} give changedInterests [1, 3]. Interest 1 changed its selection, and interest 3
            // is new.
            var changedInterests = new List<Interests>();
            var newInterests = await App.dbConnectionManager.GetAllInterestsAsync();

            foreach(Interests newInterest in newInterests)
            {
                // Matching is by InterestID because the two lists come from separate database
                // reads.
                var oldInterest = currentInterests.Find(obj => obj.InterestID == newInterest.InterestID);
                if(oldInterest == null)
                {
                    // this interest has not been in the old list, so for sure we have to update it on the server
                    Logger.Debug($"Did not find interest '{newInterest.Interest}' ({newInterest.InterestID}) in old list so send to server.");
                    changedInterests.Add(newInterest);
                }
                else
                {
                    // check if the selection state has changed
                    if(oldInterest.Selected != newInterest.Selected)
                    {
                        // this interest has changed so we have to update it on the server
                        Logger.Debug($"Selection of interest '{newInterest.Interest}' ({newInterest.InterestID}) changed from {oldInterest.Selected} to {newInterest.Selected}. Send to server.");
                        changedInterests.Add(newInterest);
                    }
                }
            }

            Logger.Debug($"{changedInterests.Count} interests have been updated.");

            // With no differences, UpdateInterestsAsync is not called at all.
            if(changedInterests.Count > 0)
            {
                var updated = await App.dbConnectionManager.UpdateInterestsAsync(changedInterests);
                Logger.Debug($"Updated interest selection on server: {updated}.");
            }
        }

        /// <summary>
        /// Each section handler follows the same pattern: flip IsVisible, then set the header icon
        /// from the new state, IconDown when open and IconNext when closed. The resource values are
        /// cast to string, so these keys must hold strings in the application resources.
        /// </summary>
        void OnShowInterestsTapped(object sender, EventArgs e)
        {
            Logger.Debug("OnShowInterestsTapped -> Start.");

            // update interest frames
            Logger.Debug("Interests List is currently visible: {0}.", InterestsStackLayout.IsVisible);
            InterestsStackLayout.IsVisible = !InterestsStackLayout.IsVisible;

            // change the icons that indicate that the visibility can be changed when tapped
            if (InterestsStackLayout.IsVisible)
            {
                ShowInterestsHeader.Source = (string)Application.Current.Resources["IconDown"];
            }
            else
            {
                ShowInterestsHeader.Source = (string)Application.Current.Resources["IconNext"];
            }

            Logger.Debug("OnShowInterestsTapped -> End.");
        }

        /// <summary>
        /// Same toggle pattern for the push notification section and its header icon.
        /// </summary>
        void OnShowPushNotificationsTapped(object sender, EventArgs e)
        {
            Logger.Debug("OnShowPushNotificationsTapped -> Start.");

            // update push notifications frames
            Logger.Debug("Push Notification Settings is currently visible: {0}.", PushNotificationsSettings.IsVisible);
            PushNotificationsSettings.IsVisible = !PushNotificationsSettings.IsVisible;

            // change the icons that indicate that the visibility can be changed when tapped
            if (PushNotificationsSettings.IsVisible)
            {
                ShowPushNotificationsHeader.Source = (string)Application.Current.Resources["IconDown"];
            }
            else
            {
                ShowPushNotificationsHeader.Source = (string)Application.Current.Resources["IconNext"];
            }

            Logger.Debug("OnShowPushNotificationsTapped -> End.");
        }

        /// <summary>
        /// Same toggle pattern for the questions and comments section.
        /// </summary>
        void OnShowQuestionsAndCommentsTapped(object sender, EventArgs e)
        {
            Logger.Debug("OnShowQuestionsAndCommentsTapped -> Start.");

            // update questions frames
            Logger.Debug("Questions and Comments Settings is currently visible: {0}.", QuestionsAndCommentsSettings.IsVisible);
            QuestionsAndCommentsSettings.IsVisible = !QuestionsAndCommentsSettings.IsVisible;

            // change the icons that indicate that the visibility can be changed when tapped
            if (QuestionsAndCommentsSettings.IsVisible)
            {
                ShowQuestionsAndCommentsHeader.Source = (string)Application.Current.Resources["IconDown"];
            }
            else
            {
                ShowQuestionsAndCommentsHeader.Source = (string)Application.Current.Resources["IconNext"];
            }

            Logger.Debug("OnShowQuestionsAndCommentsTapped -> End.");
        }

        /// <summary>
        /// Same toggle pattern for the blocked users overview, which SetValuesAsync may have
        /// hidden.
        /// </summary>
        void OnShowBlockedUsersTapped(object sender, EventArgs e)
        {
            Logger.Debug("OnShowBlockedUsersTapped -> Start.");

            // update blocked users frames
            Logger.Debug("Blocked Users List is currently visible: {0}.", BlockedUsersOverviewStackLayout.IsVisible);
            // The toggle can show this section even when SetValuesAsync hid it for an empty
            // blocked list. In that case the list inside is empty.
            BlockedUsersOverviewStackLayout.IsVisible = !BlockedUsersOverviewStackLayout.IsVisible;

            // change the icons that indicate that the visibility can be changed when tapped
            if (BlockedUsersOverviewStackLayout.IsVisible)
            {
                ShowBlockedUsersIcon.Source = (string)Application.Current.Resources["IconDown"];
            }
            else
            {
                ShowBlockedUsersIcon.Source = (string)Application.Current.Resources["IconNext"];
            }

            Logger.Debug("OnShowBlockedUsersTapped -> End.");
        }

        /// <summary>
        /// Same toggle pattern for the legal section, using LegalStackLayout and LegalHeader.
        /// </summary>
        void OnShowLegalTapped(object sender, EventArgs e)
        {
            Logger.Debug("OnShowLegalTapped -> Start.");

            // update legal frames
            Logger.Debug("Legal is currently visible: {0}.", LegalStackLayout.IsVisible);
            LegalStackLayout.IsVisible = !LegalStackLayout.IsVisible;

            // change the icons that indicate that the visibility can be changed when tapped
            if (LegalStackLayout.IsVisible)
            {
                LegalHeader.Source = (string)Application.Current.Resources["IconDown"];
            }
            else
            {
                LegalHeader.Source = (string)Application.Current.Resources["IconNext"];
            }

            Logger.Debug("OnShowLegalTapped -> End.");
        }

        /// <summary>
        /// Same toggle pattern for the rules section, using rulesStackLayout and rulesHeader.
        /// </summary>
        void OnShowRulesTapped(object sender, EventArgs e)
        {
            Logger.Debug("OnShowRulesTapped -> Start.");

            // update Rules frames
            Logger.Debug("Rules is currently visible: {0}.", rulesStackLayout.IsVisible);
            rulesStackLayout.IsVisible = !rulesStackLayout.IsVisible;

            // change the icons that indicate that the visibility can be changed when tapped
            if (rulesStackLayout.IsVisible)
            {
                rulesHeader.Source = (string)Application.Current.Resources["IconDown"];
            }
            else
            {
                rulesHeader.Source = (string)Application.Current.Resources["IconNext"];
            }

            Logger.Debug("OnShowRulesTapped -> End.");
        }

        /// <summary>
        /// The legal pages and the two web links below each open as a modal on top of this page.
        /// The web links pass a German title and a fixed address to WebSiteModalPage.
        /// </summary>
        async void Impressum_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new ImpressumPage());
        }

        async void PrivacyPolicy_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new PrivacyPolicyPage());
        }
        async void TermsOfService_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new TermsOfServicePage());
        }

        async void faqs_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new WebSiteModalPage("FAQs", new Uri("https://app.example/faq/")));
        }
        async void community_rules_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new WebSiteModalPage("Community-Richtlinien", new Uri("https://app.example/community-richtlinien/")));
        }
        async void Feedback_Clicked(object sender, EventArgs e)
        {
            await General.SendFeedbackAsync();
        }

        /// <summary>
        /// PushModalAsync completes once the page has been pushed, not when it is closed. The flag
        /// therefore blocks repeat taps only while the push is running.
        /// </summary>
        async void ReportError_Clicked(object sender, EventArgs e)
        {
            if (!ReportErrorClicked)
            {
                ReportErrorClicked = true;
                await Navigation.PushModalAsync(new ErrorReportPage());
                ReportErrorClicked = false;
            }
        }

        /// <summary>
        /// Users for whom IsLanneViaMember returns false get the onboarding logoff page instead of
        /// the debug page.
        /// </summary>
        async void OnAppVersion_Tapped(object sender, EventArgs e)
        {
            Logger.Debug("OnAppVersion_Tapped -> Start.");

            // only internal LanneVia staff can see debug information and start testing things
            if (ConfigValues.IsLanneViaMember())
            {
                await Navigation.PushModalAsync(new DebugPage());
            }
            else
            {
                Logger.Debug("For test of onboarding we show the logoff page now.");
                await Navigation.PushModalAsync(new Onboarding.LogoffPage());
            }

            Logger.Debug("OnAppVersion_Tapped -> End.");
        }

        /// <summary>
        /// Static and independent of page state, so it can be called without a page instance. It
        /// wraps each Interests object in its own template view, with that object as binding
        /// context, and keeps the input order. An empty input gives an empty list.
        /// </summary>
        public static List<View> SetupInterestList(List<Interests> allInterests)
        {
            var interestsList = new List<View>();

            foreach (Interests interest in allInterests)
            {
                var listitem = new UserProfileInterestsListItemTemplate();
                listitem.BindingContext = interest;
                interestsList.Add(listitem);
            }

            return interestsList;
        }

        /// <summary>
        /// Opens the web widget address as a modal inside WebSiteModalPage with the title
        /// Web-Widget.
        /// </summary>
        void webwidget_Clicked(object sender, EventArgs e)
        {
            Navigation.PushModalAsync(new WebSiteModalPage("Web-Widget", new Uri("https://widget.app.example/lannevia/build/frame.htm?wid=testnick3")));
        }

        /// <summary>
        /// Nothing happens if the user answers Nein. On Ja, the logout is awaited before MainPage
        /// is set, so the registration page appears only after LogOut has finished. Setting
        /// MainPage puts the registration page in place of the current root page.
        /// </summary>
        async void Logout_Clicked(object sender, EventArgs e)
        {
            Logger.Debug("Logout clicked");

            if (await this.DisplayAlert(
                "Abmeldung", "Bist du sicher, dass du dich abmelden willst? " +
                "Danach musst du dich wieder neu anmelden, um LanneVia wieder nutzen zu können.", 
                "Ja", "Nein"))
            {
                Logger.Debug("Logout accepted");

                await App.dbConnectionManager.LogOut();

                Logger.Debug("Go to RegistrationPage");

                Application.Current.MainPage = new RegistrationPage();
            }
        }
    }
}
