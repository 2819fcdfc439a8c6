/*
 * Code-behind for a list item showing a followed user: tapping the user opens a profile page, and
 * tapping the unfollow control asks the shared database manager to unfollow, then rebinds the view
 * to the reloaded user. Both tap handlers read the user's Guid from the tap gesture's parameter,
 * so the XAML must supply a Guid there. ChangeFollow checks connectivity first, shows a loading
 * dialog around the server call, and hides it before an error alert or the follow-up refreshes.
 */
using System;
using Acr.UserDialogs;
using LanneVia.Data;
using LanneVia.Helpers;
using LanneVia.Views.UserProfile;
using NLog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FollowingListItemTemplate : ContentView
    {
        private readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public FollowingListItemTemplate()
        {
            InitializeComponent();
        }

        private async void OnUnfollowingTapped(object sender, EventArgs e)
        {
            Logger.Debug("Unfollowing User...");

            // An unboxing cast: the parameter must be a boxed Guid, otherwise this throws inside
            // an async void handler.
            var guid = (Guid)((TappedEventArgs)e).Parameter;

            // Passing false routes ChangeFollow to UnfollowUserAsync.
            await ChangeFollow(guid, false);
        }

        private async void User_TappedAsync(object sender, EventArgs e)
        {
            Logger.Debug("Show User Profile.");

            var guid = (Guid)((TappedEventArgs)e).Parameter;

            // An empty Guid is treated as a missing id; only a warning is logged and no page
            // opens.
            if (guid == Guid.Empty)
            {
                Logger.Warn("Could not find user id. Nothing to do.");
            }
            else
            {
                // The signed-in user's own profile gets UserPage built from the full current-user
                // record, while anyone else gets OtherUserPage built from the id alone.
                if (guid == Settings.UserGUID)
                {
                    Logger.Debug($"Opening UserPage of current user '{guid}'.");
                    var page = new UserPage(await App.dbConnectionManager.GetCurrentUserAsync());
                    await Navigation.PushModalAsync(page);
                }
                else
                {
                    Logger.Debug($"Opening UserPage of selected user '{guid}'.");
                    var page = new OtherUserPage(guid);
                    await Navigation.PushModalAsync(page);
                }
            }
        }

        private async System.Threading.Tasks.Task ChangeFollow(Guid userId, bool followUser)
        {
            Logger.Debug($"User: '{userId}'. Follow: {followUser}.");

            // When offline, the server is not contacted at all; the else branch only tracks the
            // event and shows an alert.
            bool isOnline = await ConnectivityCheck.CheckIfOnline();

            if (isOnline == true)
            {
                //show pending dialog
                UserDialogs.Instance.ShowLoading("Aktualisierung wird durchgeführt...");

                bool followSucceed = false;

                if (followUser == true)
                {
                    followSucceed = await App.dbConnectionManager.FollowUserAsync(userId);
                }
                else
                {
                    followSucceed = await App.dbConnectionManager.UnfollowUserAsync(userId);
                }

                if (followSucceed == true)
                {
                    Logger.Debug("Action was successfull.");
                    // The user is fetched again and set as BindingContext so the template rebinds,
                    // for example showing isFollowed as false after an unfollow.
                    User user = await App.dbConnectionManager.GetUserAsync(userId, true);
                    BindingContext = user;

                    Logger.Debug($"New follow status: {user.isFollowed}.");

                    //hide pending dialog
                    UserDialogs.Instance.HideLoading();

                    // The loading dialog is already closed here, so these two refreshes run
                    // without it.
                    await App.dbConnectionManager.RetrieveAllQuestionAnswersAsync();
                    await App.dbConnectionManager.RetrieveRankingAsync();
                }
                else
                {
                    //hide pending dialog
                    UserDialogs.Instance.HideLoading();

                    // The dialog is hidden before the alert so the alert is not covered; the
                    // message text depends on followUser.
                    Logger.Debug("Follow is NOT successfull.");

                    if (followUser == true)
                    {
                        await UserDialogs.Instance.AlertAsync(
                                "Leider ist beim Abonnieren des Benutzers ein Fehler aufgetreten. " +
                                "Bitte prüfe deine Netzverbindung und probiere es später erneut.", 
                                "Fehler", 
                                "OK");
                    }
                    else
                    {
                        await UserDialogs.Instance.AlertAsync(
                                "Leider ist beim Beenden des Abonnierens des Benutzers ein Fehler aufgetreten. " +
                                "Bitte prüfe deine Netzverbindung und probiere es später erneut.", 
                                "Fehler", 
                                "OK");
                    }
                }
            }
            else
            {
                Logger.Debug("Show Infobox Server nicht erreichbar");
                General.TrackEvent("server not available");
                await UserDialogs.Instance.AlertAsync(
                    "Da Du momentan nicht online bist, kannst Du zur Zeit keine Aktualisierung durchgeführt werden!", "Server nicht erreichbar", "OK");
            }
        }
    }
}
