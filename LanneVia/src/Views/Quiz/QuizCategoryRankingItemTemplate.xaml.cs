/*
 * Shows one ranking entry and opens a profile page when its user element is tapped. It reads the
 * user id from the tap parameter and does nothing for an empty id. It opens the signed-in user's
 * own page when the id matches the stored settings id, and another user's page otherwise.
 */
using System;

using NLog;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Quiz
{
    public partial class QuizCategoryRankingItemTemplate : ContentView
    {
        private readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public QuizCategoryRankingItemTemplate()
        {
            InitializeComponent();
        }

        private async void User_TappedAsync(object sender, EventArgs e)
        {
            Logger.Debug("Show User Profile.");

            // The tap's parameter must be a boxed Guid, or this cast throws.
            Guid user_id = (Guid)((TappedEventArgs)e).Parameter;

            if (user_id == Guid.Empty)
            {
                Logger.Debug("Could not find user id. Nothing to do.");
            }
            else if (user_id == Helpers.Settings.UserGUID)
            {
                Logger.Debug($"Opening UserPage of current user '{user_id}'.");

                // The own-profile page is built from the full current-user record fetched from the
                // database.
                var user = await App.dbConnectionManager.GetCurrentUserAsync();
                var user_page = new UserProfile.UserPage(user);

                await this.Navigation.PushModalAsync(user_page);
            }
            else
            {
                Logger.Debug($"Opening UserPage of selected user '{user_id}'.");

                var user_page = new UserProfile.OtherUserPage(user_id);

                await this.Navigation.PushModalAsync(user_page);
            }
        }
    }
}
