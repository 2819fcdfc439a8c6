/*
 * Handles a tap on an interest in a profile view. When online, it reads the interest's Guid from
 * the tap parameter, toggles it locally through App.dbConnectionManager, rebinds the view to the
 * returned interest, sends it on with UpdateInterestAsync, and backdates the questions retrieval
 * time. When offline it logs, tracks an event and shows an alert instead.
 */
using System;

using Xamarin.Forms;

namespace LanneVia.Views.Templates
{
    public partial class UserProfileInterestsListItemTemplate : ContentView
    {
        public UserProfileInterestsListItemTemplate()
        {
            InitializeComponent();
        }

        private readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();

        async void Interest_TappedAsync(object sender, EventArgs e)
        {
            Logger.Debug("Interest tapped.");

            if (await Data.ConnectivityCheck.CheckIfOnline())
            {
                // The tap gesture must pass a Guid as its parameter, since both casts assume this
                // type.
                TappedEventArgs args = (TappedEventArgs)e;
                Guid InterestID = (Guid)args.Parameter;

                // Guid.Empty means no interest id was bound, so nothing is toggled.
                if (InterestID == Guid.Empty)
                {
                    Logger.Info("Could not find interest id. Nothing to do.");
                    return;
                }

                Logger.Debug($"Processing Interest ID '{ InterestID }'.");

                var updatedInterest =
                    await App.dbConnectionManager.ToggleInternalInterestAsync(InterestID);

                // A null result leaves the view bound to the old interest and skips the server
                // update.
                if (updatedInterest == null)
                {
                    Logger.Debug($"No interest returned. Is InterestID '{ InterestID }' valid?");
                    return;
                }

                Logger.Debug($"Interest '{ InterestID }' is now selected: { updatedInterest.Selected }.");

                //Update BindingContext to the changed interest so the correct interest image is displayed
                BindingContext = updatedInterest;

                // Update interest on cloud database
                bool dbUpdateSuccessful =
                    await App.dbConnectionManager.UpdateInterestAsync(updatedInterest);

                // Refresh questions on profile page, so questions are shown, if interest was selected
                Helpers.Settings.LastRetrievalQuestions = DateTime.Now.AddMonths(-1);

                // The server result is only logged, and a failed update does not undo the local
                // toggle or the rebinding.
                Logger.Info($"Interest updated on server: { dbUpdateSuccessful }.");
            }
            else
            {
                Logger.Debug("Show Infobox Server nicht erreichbar");
                Helpers.General.TrackEvent("server not available");

                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Da Du momentan nicht online bist, kannst Du zur Zeit keine Aktualisierung der Interessen durchgeführt werden!", "Server nicht erreichbar", "OK");
            }
        }
    }
}
