/*
 * Opens a user's profile page modally when a list item is tapped. The user's Guid comes from the
 * tap gesture's parameter. If it matches the stored settings Guid, the current user's own page
 * opens; any other non-empty Guid opens a page for another user.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace LanneVia.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserListItemTemplate : ContentView
    {
        readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();

        public UserListItemTemplate()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Expects the event args to be TappedEventArgs whose Parameter is a boxed Guid.
        /// </summary>
        async void User_TappedAsync(object sender, EventArgs e)
        {
            Logger.Debug("Show User Profile.");

            //grab id param from the tapped event
            var userGuid = (Guid)((Xamarin.Forms.TappedEventArgs)e).Parameter;
            

            // An empty Guid opens no page.
            if (userGuid == Guid.Empty)
            {
                Logger.Info("Could not find user id. Nothing to do.");
            }
            else if (userGuid == Helpers.Settings.UserGUID) 
            {
                Logger.Debug("Opening UserPage of current user '{0}'.", userGuid.ToString());

                // The current user's record is awaited from the database before the page is built,
                // whereas OtherUserPage receives only the Guid.
                Views.UserProfile.UserPage page = new Views.UserProfile.UserPage(await App.dbConnectionManager.GetCurrentUserAsync());
                await Navigation.PushModalAsync(page);
            }
            else
            {
                Logger.Debug("Opening UserPage of other user '{0}'.", userGuid.ToString());

                Views.UserProfile.OtherUserPage page = new Views.UserProfile.OtherUserPage(userGuid);
                await Navigation.PushModalAsync(page);
            }
        }
    }
}
