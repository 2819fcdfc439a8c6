using LanneVia.Data;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace LanneVia.Views
{
    ///<summary>
    /// Displays the information 
    /// about one update or multiple updates.
    /// For a user presentation after an 
    /// AppStore update.
    ///</summary>
    public partial class VersionUpdateInformationPage : ContentPage
    {
        ///<summary>
        /// Initializes an instance of VersionUpdateInformationPage.
        ///</summary>
        ///<param name="updates">Update description for users.</param>
        public VersionUpdateInformationPage(List<string> updates)
        {
            // InitializeComponent must run first: it creates SingleUpdate, MultiUpdate, list and
            // HeaderUserImage from the XAML, which the lines below use.
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            // The two headings are exclusive by count. With an empty list neither is visible, only
            // the OK button shows.
            SingleUpdate.IsVisible = updates.Count == 1;
            MultiUpdate.IsVisible = updates.Count > 1;

            list.ItemsSource = updates;

            var DBUser = App.dbConnectionManager.GetCurrentUser();
            if (DBUser == null)
            {
                // No stored user and an empty picture both fall back to the bundled default icon.
                HeaderUserImage.Source = "usericon.png";
            }
            else
            {
                if (String.IsNullOrEmpty(DBUser.Picture))
                {
                    HeaderUserImage.Source = "usericon.png";
                }
                else
                {
                    HeaderUserImage.Source = DBUser.Picture;
                }
            }
        }

        private async void OnOKButtonClicked(object sender, EventArgs e)
        {
            // Both close paths pop modally, so this page must have been pushed with
            // PushModalAsync.
            await Navigation.PopModalAsync(true);
        }

        private async void OnHeaderBackImagePressed(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync(true);
        }
    }
}
