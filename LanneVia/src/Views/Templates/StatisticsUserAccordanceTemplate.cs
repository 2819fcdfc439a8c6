namespace LanneVia.Views.Templates
{
    using System;
    using NLog;
    using UserProfile;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Xamarin.Forms.Xaml.Diagnostics;

    /// <summary>
    /// Statistics user accordance template.
    /// </summary>
    public partial class StatisticsUserAccordanceTemplate : ContentView
    {
        /// <summary>
        /// Logger for this instance.
        /// </summary>
        #region Logger

        private readonly ILogger Logger = LogManager.GetCurrentClassLogger ();

        #endregion Logger

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="StatisticsUserAccordanceTemplate"/> class.
        /// </summary>
        public StatisticsUserAccordanceTemplate ()
        {
            // Must run first so the tap recognizer declared in XAML is wired to User_TappedAsync.
            InitializeComponent ();
        }

        /// <summary>
        /// Open User selected with his full data View.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private async void User_TappedAsync (object sender, EventArgs e)
        {
            Logger.Debug ("Show User Profile.");
            // User id passed as command parameter>
            Guid userID = (Guid)((TappedEventArgs)e).Parameter;
            // No user was found>
            if ( userID == Guid.Empty )
            {
                // Guid.Empty marks a row with no user; the tap is ignored.
                Logger.Info ("Could not find user id. Nothing to do.");
                return;
            }
            // Comparing against the stored signed-in user's GUID decides the page type: the own
            // profile opens UserPage with the full current-user record, while everyone else gets
            // OtherUserPage built from the id alone.
            if ( userID == Helpers.Settings.UserGUID )
            {
                Logger.Debug ($"Opening UserPage of current user '{userID}'.");
                // The current user is loaded from the database before the page is built, so the
                // modal appears only after that query completes.
                UserPage usersPage = new UserPage (await App.dbConnectionManager.GetCurrentUserAsync ());
                await Navigation.PushModalAsync (usersPage);
                return;
            }
            Logger.Debug ($"Opening UserPage of selected user '{userID}'.");
            OtherUserPage otherUserPage = new OtherUserPage (userID);
            await Navigation.PushModalAsync (otherUserPage);
        }
    }
}
