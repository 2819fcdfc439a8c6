/*
 * Shows the new user a numbered list of people they can follow, lets each tap toggle a row's
 * follow flag, and will not finish onboarding until at least three are chosen. Either constructor
 * or RefreshDisplayData loads users through SetListViewSource, which builds the shared Proposals
 * collection. User_Tapped, RefreshFooter, CountSelected and Finished_Clicked all read Proposals,
 * so it has to be set before any of them runs. Finished_Clicked saves the state of every row, asks
 * about push notifications, replaces the app's MainPage and clears the onboarding flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using NLog;
using LanneVia.Data;
using static LanneVia.Data.RestClasses;
using LanneVia.Helpers;
using LanneVia.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Onboarding
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectFollowingPage : ContentPage
    {
        // For Logging
        readonly ILogger Logger = NLog.LogManager.GetCurrentClassLogger();

        // Users that can be followed
        ObservableCollection<User> FollowersProposed;

        // List/Collection that is Bound to our display page.
        ObservableCollection<userProposalsClass> Proposals;

        // How many people need to be followed.
        const int minimumToFollow = 3;

        /// <summary>
        /// Builds only the UI and leaves FollowersProposed and Proposals unset, so the list stays
        /// empty until RefreshDisplayData fills it.
        /// </summary>
        public SelectFollowingPage(bool isNewUser)
        {
            InitializeComponent();

            // Set safe area for iPhone X
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
        }

        /// <summary>
        /// SetListViewSource has to run before RefreshFooter, because the footer counts the rows in
        /// Proposals. The header here comes from Settings.CurrentUser and its ImageURL, with no
        /// fallback icon.
        /// </summary>
        public SelectFollowingPage(List<User> FollowersToPropose, bool isNewUser)
        {
            InitializeComponent();

            // Set safe area for iPhone X
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            // Add Users to list.
            FollowersProposed = new ObservableCollection<User>(FollowersToPropose);
            SetListViewSource(FollowersToPropose);

            // Refresh display.
            User CurrentUser = Settings.CurrentUser;
            HeaderUserImage.Source = CurrentUser.ImageURL;
            HeaderUserName.Text = CurrentUser.DisplayName;
            RefreshFooter();

        }

        /// <summary>
        /// Wraps each User in a userProposalsClass that carries a 1-based row number; three users
        /// get rowId 1, 2 and 3, shown as "1.", "2.", "3." through rowDisplay. Each call replaces
        /// Proposals with a new collection. Taps toggle these wrappers, not the User objects.
        /// </summary>
        void SetListViewSource(List<User> proposalUsers)
        {
            // Set the source for displaying list
            if (proposalUsers == null)
            {
                // Technically, there should be no empty list here. If that is the case, we have a problem in app.
                General.TrackEvent("List with proposed followers is empty during onboarding.");
                // A null list only records the event: Proposals and the ItemsSource keep whatever
                // they held before.
                return;
            };

            // Convert "User" to DisplayClass, and add RowId.
            Proposals = new ObservableCollection<userProposalsClass>();
            int rowCounter = 1;
            foreach (User u in proposalUsers)
            {
                Proposals.Add(new userProposalsClass
                {
                    rowId = rowCounter,
                    UserID = u.UserID,
                    Picture = u.Picture,
                    isFollowed = u.isFollowed,
                    DisplayName = u.DisplayName,
                    FollowerProposalReason = u.FollowerProposalReason
                });
                rowCounter += 1;
            }

            Logger.Debug("Added " + Proposals.Count + " users to proposal list.");

            // Set Itemssource
            FollowerProposalListView.ItemsSource = Proposals;
        }

        /// <summary>
        /// Loads the header and the proposals from the database rather than from settings. With no
        /// current user, the header shows the default icon and the fixed name "Fan". The footer
        /// text and button colour are not recalculated here.
        /// </summary>
        public async System.Threading.Tasks.Task RefreshDisplayData()
        {
            User CurrentUser = App.dbConnectionManager.GetCurrentUser();
            if (CurrentUser == null)
            {
                // No current user? Must not standard happen. Still, don't want to crash app, so just display something.
                HeaderUserImage.Source = "usericon.png";
                HeaderUserName.Text = "Fan";
            }
            else
            {
                // We always need user information for display.
                if (String.IsNullOrEmpty(CurrentUser.Picture))
                {
                    // An empty or null Picture falls back to the bundled icon, but the display
                    // name is still shown.
                    HeaderUserImage.Source = "usericon.png";
                    HeaderUserName.Text = CurrentUser.DisplayName;
                }
                else
                {
                    HeaderUserImage.Source = CurrentUser.Picture;
                    HeaderUserName.Text = CurrentUser.DisplayName;
                };
            }

            // Get users from DB
            var FollowerList = await App.dbConnectionManager.RetrieveFollowerProposalsAsync();

            // Add Users to Observable Collection
            FollowersProposed = new ObservableCollection<User>(FollowerList);

            // Add Followers to List as source.
            SetListViewSource(FollowerList);
        }

        /// <summary>
        /// The event args are cast to ItemTappedEventArgs and the item to userProposalsClass, so
        /// this handler only fits the proposal list's tap event.
        /// </summary>
        void User_Tapped(object sender, EventArgs e)
        {
            Logger.Debug("Process tapped user.");

            // Get User ID of clicked row
            Guid clickedUser = ((userProposalsClass)((ItemTappedEventArgs)e).Item).UserID;

            // Deselect Item
            FollowerProposalListView.SelectedItem = null;

            // Find user in List
            if (clickedUser == Guid.Empty)
            {
                // A Guid.Empty id counts as no user: nothing is toggled and the footer is left as
                // it is.
                Logger.Debug("Could not find user id. Nothing to do.");
                return;
            };

            // Find user in ObservableCollection with List, and flip follower bit
            bool found = false;
            // The loop does not stop at the first match, so every row with the tapped id flips;
            // duplicate ids would all change together.
            foreach (userProposalsClass u in Proposals)
            {
                if (u.UserID == clickedUser)
                {
                    // Toggle.
                    u.isFollowed = !u.isFollowed;
                    Logger.Debug("Updated following status of '" + u.DisplayName + "' to '" + u.isFollowed + "'.");
                    found = true;
                };
            }

            if (found == false)
            {
                Logger.Debug("Could not find user id '" + clickedUser.ToString() + " in internal list....?");
            }

            // Update Footer.
            RefreshFooter();
        }

        /// <summary>
        /// Works out the count once, then sets the button colour and the footer text from it. Cases
        /// 0–2 are fixed wording that assumes a minimum of three. From three upward, the text
        /// depends on whether every row is chosen: with 5 rows and 4 chosen the default branch
        /// gives the number message, and with 5 of 5 it gives the "all" message. With only two
        /// rows, both chosen, case 2 matches first, so the "all" text is never reached.
        /// </summary>
        void RefreshFooter()
        {
            int selected = CountSelected();

            // Set Button
            SetButton(selected);

            // Set Text
            switch (selected)
            {
                case 0:
                    FollowerSummaryFooter.Text = "Wähle mindestens drei Personen aus, denen du folgen möchtest.";
                    break;
                case 1:
                    FollowerSummaryFooter.Text = "Wähle noch zwei weitere Personen aus, denen du folgen möchtest.";
                    break;
                case 2:
                    FollowerSummaryFooter.Text = "Wähle noch eine weitere Person, der du folgen möchtest.";
                    break;
                default:
                    if (selected == Proposals.Count)
                    {
                        FollowerSummaryFooter.Text = "Du hast alle Personen ausgewählt :-)";
                    }
                    else
                    {
                        FollowerSummaryFooter.Text = "Du hast " + General.NumberToText(selected) + " Personen ausgewält, kannst aber natürlich noch mehr hinzufügen.";
                    }
                    break;
            }
        }

        /// <summary>
        /// Walks all of Proposals on every call. Finished_Clicked may call it up to three times.
        /// </summary>
        int CountSelected()
        {
            int retValue = 0;

            foreach (userProposalsClass u in Proposals)
            {
                if (u.isFollowed) retValue += 1;
            }

            return retValue;
        }


        /// <summary>
        /// Only changes the colour from the app's resource dictionary; the button stays clickable,
        /// which is why Finished_Clicked checks the minimum again.
        /// </summary>
        void SetButton(int selected)
        {
            Finished.BackgroundColor = selected >= minimumToFollow ? (Color)Application.Current.Resources["OnboardingButtonEnabledBackground"] : (Color)Application.Current.Resources["OnboardingButtonDisabledBackground"];
        }

        async void Finished_Clicked(object sender, EventArgs e)
        {
            // Blocks finishing below minimumToFollow and shows a dialog that names how many
            // follows are still needed.
            if (CountSelected() < minimumToFollow)
            {
                Logger.Debug("Currently following " + CountSelected() + " users but minimum is " + minimumToFollow + " users. Do not continue.");

                // Show Popup
                int remaining = minimumToFollow - CountSelected();
                // Since fewer than three are chosen, remaining can only be 1, 2 or 3. With 0
                // chosen it is 3 and matches the case minimumToFollow, which works because that
                // field is const. With 1 chosen it is 2 and takes the default branch.
                switch (remaining)
                {
                    case 1:
                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Bitte folge noch einem weiteren Fan. Du kannst deine Auswahl später jederzeit wieder ändern.", "Fans hinzufügen");
                        break;
                    case minimumToFollow:
                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Bitte folge mindestens " + General.NumberToText(minimumToFollow) + " anderen Fans. Du kannst deine Auswahl später jederzeit wieder ändern.", "Fans hinzufügen");
                        break;
                    default:
                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Bitte folge noch " + General.NumberToText(remaining) + " weiteren Fans. Du kannst deine Auswahl später jederzeit wieder ändern.", "Fans hinzufügen");
                        break;
                }


            }
            else
            {
                // Show loading
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Deine Auswahl wird gespeichert....");

                Logger.Debug("Saving following status for " + Proposals.Count + " proposed followers.");
                // Holds one entry per row, including rows left unfollowed, so deselections are
                // sent with SetFollowing false.
                FollowUserClass[] FollowingInfo = new FollowUserClass[Proposals.Count];

                // Enumerate Proposals to update follow status.
                for (int i = 0; i < Proposals.Count; i++)
                {
                    FollowingInfo[i] = new FollowUserClass
                    {
                        FollowUser = Proposals[i].UserID,
                        SetFollowing = Proposals[i].isFollowed,
                    };
                };

                // Wait for the Storage to finish
                await App.dbConnectionManager.UpdateUserFollowStatusAsync(FollowingInfo);

                // Track Event
                General.TrackEvent("Onboarding completed.");

                // Firebase Analytics
                var AnalyticsImplementation = DependencyService.Get<IFirebaseAnalyticsService>();
                // The null-conditional skips logging when no IFirebaseAnalyticsService
                // implementation is registered.
                AnalyticsImplementation?.LogEvent("lannevia_onboarding_completed");

                // The loading overlay is hidden before the confirm dialog so it does not cover the
                // question.
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();

                // Confirm Notifications
                bool sendPush = !await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync("Wir würden dich gerne informieren, sobald dir jemand antwortet etc.. Ist das für dich in Ordnung? Du kannst dies natürlich später jederzeit wieder ändern.",
                                                           "Benachrichtigungen erhalten", "Nein", "Ja bitte!");
                // ConfirmAsync returns true for its OK button, which is labelled "Nein" here, so
                // the negation makes sendPush true only when "Ja bitte!" is chosen.
                Logger.Debug("Send push: " + sendPush + ".");
                if (sendPush)
                {
                    General.TrackEvent("New user wants to get push during onboarding.");
                    // Registration with the notification hub happens only after the user agrees.
                    App.dbConnectionManager.RegisterAtNotificationHub();
                }
                else
                {
                    General.TrackEvent("New user does not want to get push during onboarding.");
                }


                // Switch "MainPage" back to default navigation root, TabbedPage
                Logger.Debug("Switch to default Rootpage.");
                // Replacing MainPage discards the whole onboarding navigation stack, so back
                // navigation cannot return to these pages. The onboarding flag is cleared only
                // after this switch.
                Application.Current.MainPage = new NavigationPage(new RootPage()) { BarTextColor = Color.White };

                // Remember that we finished the onboarding
                Settings.IsInOnboardingProcess = false;

                // FINALLY! After onboarding, and so display of questions page, show informational message
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Hier siehst du immer deine offenen Fragen. Klicke auf eine Frage und du kannst sie beantworten.","Willkommen bei LanneVia!");

            }
        }

        /// <summary>
        /// Display wrapper bound to each list row. Only isFollowed raises change events, so edits
        /// to the other properties after binding do not refresh the row. rowId is a plain field
        /// that bindings cannot read, which is why rowDisplay exposes it.
        /// </summary>
        public class userProposalsClass : INotifyPropertyChanged
        {
            public int rowId;
            bool isfollowed;

            public Guid UserID { get; set; }
            public string Picture { get; set; }

            public bool isFollowed
            {
                get { return isfollowed; }
                set
                {
                    // Setting the same value returns early and raises no event.
                    if (isfollowed == value) return;
                    isfollowed = value;
                    OnPropertyChanged(nameof(isFollowed));
                    // isNotFollowed is computed from the same field, so it needs its own
                    // notification or bindings to it would go stale.
                    OnPropertyChanged(nameof(isNotFollowed));
                }
            }

            public bool isNotFollowed
            {
                get { return !isfollowed; }
            }

            public string DisplayName { get; set; }
            public string FollowerProposalReason { get; set; }
            public string rowDisplay
            {
                get { return $"{rowId}."; }
            }

            // Standard Event Handling
            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// CallerMemberName fills in the caller's name when none is passed; the setter above
            /// passes names explicitly because it also announces isNotFollowed.
            /// </summary>
            protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
