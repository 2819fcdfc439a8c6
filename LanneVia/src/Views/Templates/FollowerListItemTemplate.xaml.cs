/*
 * A list item view for a follower entry that responds to two gestures: a button press that follows
 * the user whose id is the button's command parameter, and a tap that opens a profile page
 * modally. Following goes through ChangeFollow, which checks connectivity, calls
 * App.dbConnectionManager, rebinds the view to the refreshed user and then reloads rankings and
 * question answers. Failures and being offline are reported with alert dialogs.
 */
using Acr.UserDialogs;
using LanneVia.Helpers;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NLog;
using LanneVia.Data;

namespace LanneVia.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FollowerListItemTemplate : ContentView
    {
        private readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public FollowerListItemTemplate()
        {
            InitializeComponent();
        }

        private async void FollowUser_Clicked(object sender, EventArgs e)
        {
            Logger.Debug("Following User...");
            // The parameter is read through its string form, so it may be a Guid or its text; text
            // that does not parse as a Guid makes the constructor throw.
            Guid userToFollow = new Guid(((Button)sender).CommandParameter.ToString());
            Logger.Debug($"User to follow: '{userToFollow}'.");
            // This handler only follows; passing false to ChangeFollow takes the unfollow path
            // instead.
            await ChangeFollow(userToFollow, true);
        }

        private async void User_TappedAsync(object sender, EventArgs e)
        {
            Logger.Debug("Show User Profile.");
            // The tap parameter must be a boxed Guid, otherwise this cast throws.
            Guid selectedUser = (Guid)((TappedEventArgs)e).Parameter;

            // An empty id means no user id was bound, so the tap is only logged.
            if (selectedUser == Guid.Empty)
            {
                Logger.Warn("Could not find user id. Nothing to do.");
            }
            else if (selectedUser == Settings.UserGUID)
            {
                Logger.Debug($"Opening UserPage of current user '{selectedUser}'.");
                // The signed-in user gets their own profile page, built from the current user that
                // the manager loads, while any other id opens OtherUserPage with just the id.
                var page = new UserProfile.UserPage(await App.dbConnectionManager.GetCurrentUserAsync());
                await Navigation.PushModalAsync(page);
            }
            else
            {
                Logger.Debug($"Opening UserPage of selected user '{selectedUser}'.");
                var page = new UserProfile.OtherUserPage(selectedUser);
                await Navigation.PushModalAsync(page);
            }
        }


        private async Task ChangeFollow(Guid userId, bool followUser)
        {
            Logger.Debug($"User: '{userId}'. Follow: {followUser}.");

            if (await ConnectivityCheck.CheckIfOnline())
            {
                // The loading indicator is shown only on the online path, and each branch below
                // hides it before doing anything else visible.
                UserDialogs.Instance.ShowLoading("Aktualisierung wird durchgeführt...");

                bool success;
                if (followUser)
                {
                    success = await App.dbConnectionManager.FollowUserAsync(userId);
                }
                else
                {
                    success = await App.dbConnectionManager.UnfollowUserAsync(userId);
                }

                if (success)
                {
                    Logger.Debug("Action was successfull.");
                    User user = await App.dbConnectionManager.GetUserAsync(userId, true);
                    // Assigning a new BindingContext makes every binding in the template re-read
                    // its value, so the labels show the new follow state.
                    BindingContext = user; //reload binding context to update labels.
                    Logger.Debug($"New follow status: {user.isFollowed}.");
                    // The indicator is hidden before the two refresh calls, so they run without
                    // it.
                    UserDialogs.Instance.HideLoading();

                    //Update rankings where new follower might have influence.
                    await App.dbConnectionManager.RetrieveRankingAsync();
                    await App.dbConnectionManager.RetrieveAllQuestionAnswersAsync();
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    Logger.Debug("Follow is NOT successfull.");
                    // The alert text depends on whether a follow or an unfollow failed.
                    if (followUser)
                    {
                        await UserDialogs.Instance.AlertAsync("Leider ist beim Abonnieren des Benutzers ein Fehler aufgetreten. Bitte prüfe deine Netzverbindung und probiere es später erneut.", "Fehler", "OK");
                    }
                    else
                    {
                        await UserDialogs.Instance.AlertAsync("Leider ist beim Beenden des Abonnierens des Benutzers ein Fehler aufgetreten. Bitte prüfe deine Netzverbindung und probiere es später erneut.", "Fehler", "OK");
                    }
                }
            }
            else
            {
                Logger.Debug("Show Infobox Server nicht erreichbar");
                // The offline case records a tracking event and never shows the loading indicator.
                General.TrackEvent("server not available");
                await UserDialogs.Instance.AlertAsync("Da Du momentan nicht online bist, kannst Du zur Zeit keine Aktualisierung durchgeführt werden!", "Server nicht erreichbar", "OK");
            }
        }
    }
}
