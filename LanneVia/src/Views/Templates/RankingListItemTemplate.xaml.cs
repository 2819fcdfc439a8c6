/*
 * Code-behind for a ranking list row with two handlers. Tapping a user opens a modal profile page:
 * the current user's own page when the tapped GUID matches the stored settings GUID, otherwise a
 * page for that other user. The follow button takes the row's UserRanking binding context and
 * checks connectivity. It then asks the database connection manager to follow that user, reloads
 * the ranking, rebinds the row to the refreshed entry and reloads all question answers. A failed
 * follow, or being offline, shows an alert instead.
 */
using Acr.UserDialogs;
using LanneVia.Data;
using LanneVia.Views.Templates;
using LanneVia.Views.UserProfile;
using NLog;
using System;
using System.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RankingListItemTemplate : ContentView
    {
        private readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public RankingListItemTemplate()
        {
            InitializeComponent();
        }

        private async void User_TappedAsync(object sender, EventArgs e)
        {
            Logger.Debug("Show User Profile.");

            // The tap parameter must be a boxed Guid; the unboxing cast throws if it is null or of
            // another type.
            var guid = (Guid)((TappedEventArgs)e).Parameter;

            // An empty GUID means the row carries no user id, so no page is opened.
            if (guid == Guid.Empty)
            {
                Logger.Info("Could not find user id. Nothing to do.");
                return;
            }

            if (guid == Helpers.Settings.UserGUID)
            {
                Logger.Debug($"Opening {nameof(UserPage)} of current user '{guid}'.");                
                // The current user's page is built from a user object loaded from the database,
                // not from the GUID.
                var page = new UserPage(await App.dbConnectionManager.GetCurrentUserAsync());
                await Navigation.PushModalAsync(page);
            }
            else
            {
                Logger.Debug($"Opening {nameof(UserPage)} of selected user '{guid}'.");
                var page = new OtherUserPage(guid);
                await Navigation.PushModalAsync(page);
            }
        }

        private async void FollowUser_Clicked(object sender, EventArgs e)
        {
            Logger.Debug("FollowUser_Clicked -> Start.");

            // Assumes the row is bound to a UserRanking; any other binding context makes this cast
            // throw.
            UserRanking user = (Data.UserRanking)BindingContext;

            if (await ConnectivityCheck.CheckIfOnline())
            {
                Logger.Debug($"User to follow: '{user.DisplayName}' ({user.UserID}).");

                UserDialogs.Instance.ShowLoading("Aktualisierung wird durchgeführt...");

                if (await App.dbConnectionManager.FollowUserAsync(user.UserID))
                {
                    Logger.Debug($"Follow is successfull.");

                    // The ranking must be reloaded first so that the following lookup returns the
                    // updated entry.
                    await App.dbConnectionManager.RetrieveRankingAsync();

                    user = await App.dbConnectionManager.GetRankingUserAsync(user.UserID);
                    // Replacing the BindingContext makes the row's bindings show the refreshed
                    // entry.
                    BindingContext = user;

                    UserDialogs.Instance.HideLoading();

                    // Daten neu laden, da sich Länder-Rundenantworten verändern können
                    await App.dbConnectionManager.RetrieveAllQuestionAnswersAsync();
                }
                else
                {
                    // The loading overlay is hidden before the alert so it does not cover the
                    // dialog.
                    UserDialogs.Instance.HideLoading();
                    Logger.Debug($"Follow is NOT successfull.");
                    await UserDialogs.Instance.AlertAsync(
                        "Leider ist beim Abonnieren des Benutzers ein Fehler aufgetreten. Bitte prüfe deine Netzverbindung und probiere es später erneut.",
                        "Fehler",
                        "OK");
                }
            }
            else
            {
                Logger.Debug("Show Infobox Server nicht erreichbar");
                Helpers.General.TrackEvent("server not available");
                await UserDialogs.Instance.AlertAsync("Da Du momentan nicht online bist, kannst Du zur Zeit keinen anderen Benutzer abonnieren!", "Server nicht erreichbar", "OK");
            }

            Logger.Debug("FollowUser -> End.");

        }
    }
}
