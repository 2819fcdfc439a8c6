/*
 * Shows one quiz ranking entry and, when its user is tapped, opens that user's profile as a modal
 * page. The current user gets a page built from their record loaded through the database
 * connection manager, and anyone else gets a page built from the tapped id alone.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using LanneVia.Helpers;
using LanneVia.Views.UserProfile;
using NLog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Quiz
{
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    [SuppressMessage("ReSharper", "UnusedVariable")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuizRankingItemTemplate : ContentView
    {
        private readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public QuizRankingItemTemplate()
        {
            InitializeComponent();
        }

        private async void User_TappedAsync(object sender, EventArgs e)
        {
            Logger.Debug("Show User Profile.");
            // The tap's parameter must be a boxed Guid, or this cast throws.
            Guid userid = (Guid)((TappedEventArgs)e).Parameter;

            // An empty id means no user is bound to the entry, so no page opens.
            if (userid == Guid.Empty)
            {
                Logger.Debug("Could not find user id. Nothing to do.");
                return;
            }

            // Matching the stored id of the signed-in user selects their own profile page.
            if (userid == Settings.UserGUID)
            {
                Logger.Debug($"Opening UserPage of current user '{userid}'.");
                UserPage userprofile = new UserPage(await App.dbConnectionManager.GetCurrentUserAsync());
                await Navigation.PushModalAsync(userprofile);
            }
            else
            {
                Logger.Debug($"Opening UserPage of selected user '{userid}'.");
                OtherUserPage userprofile = new OtherUserPage(userid);
                await Navigation.PushModalAsync(userprofile);
            }
        }
    }
}
