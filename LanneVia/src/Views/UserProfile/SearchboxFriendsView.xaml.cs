/*
 * Provides a friend search box whose button looks up users by name and lists the matches below the
 * input. A click checks that the entered text has at least 5 characters and then asks
 * App.dbConnectionManager for matching users while a loading overlay is shown. A null reply or an
 * empty list hides the result area and shows an alert. Otherwise the users are turned into views
 * by UserListCreator.SetupFollowerList, and these replace the contents of the result area. A
 * bindable margin property passes its value on to the input grid.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Contacts;
using Acr.UserDialogs;
using LanneVia.Data;
using LanneVia.Helpers;
using LanneVia.Views.Templates;
using NLog;

namespace LanneVia.Views.UserProfile
{
    public partial class SearchboxFriendsView : ContentView
    {
        public SearchboxFriendsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The default Thickness(20, 0) means 20 left and right and 0 top and bottom. The change
        /// callback only copies a value set later onto the grid.
        /// </summary>
        public static readonly BindableProperty SearchBoxGridMarginProperty =
        BindableProperty.Create(propertyName: "SearchBoxGridMargin", returnType: typeof(Thickness), declaringType: typeof(SearchboxFriendsView), defaultValue: new Thickness(20, 0), defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnSearchBoxGridMarginChanged);

        private static void OnSearchBoxGridMarginChanged(BindableObject bindable, object oldValue, object newValue) =>
            ((SearchboxFriendsView)bindable).SearchBoxInputGrid.Margin = (Thickness)newValue;


        public Thickness SearchBoxGridMargin
        {
            get => (Thickness)GetValue(SearchBoxGridMarginProperty);
            set => SetValue(SearchBoxGridMarginProperty, value);
        }

        private async void OnSearchFriends_Clicked(object sender, EventArgs e)
        {
            General.TrackEvent("Searching for a user");

            // An empty or null entry and a short one get the same alert, so "Anna" (4 letters) is
            // rejected and "Annika" (6) is searched.
            if (string.IsNullOrEmpty(SearchFriendsEntry.Text))
            {
                await UserDialogs.Instance.AlertAsync("Bitte gib mindestens 5 Buchstaben ein.", "Name zu kurz");
            }
            else if (SearchFriendsEntry.Text.Length < 5)
            {
                await UserDialogs.Instance.AlertAsync("Bitte gib mindestens 5 Buchstaben ein.", "Name zu kurz");
            }
            else
            {
                UserDialogs.Instance.ShowLoading("Suche Freunde...");

                List<User> userList = await App.dbConnectionManager.RetrieveUserSearchAsync(SearchFriendsEntry.Text);

                // The overlay is hidden before any of the alerts below so that it does not cover
                // them.
                UserDialogs.Instance.HideLoading();

                // A null reply counts as a failed search, which is kept apart from a search that
                // found nobody.
                if (userList == null)
                {
                    SearchFriendsResultStackLayout.IsVisible = false;

                    await UserDialogs.Instance.AlertAsync("Deine Suche konnte leider nicht durchgeführt werden. Bitte probiere es später erneut.", "Suche nicht erfolgreich");
                    return;
                }
                if (userList.Count == 0)
                {
                    SearchFriendsResultStackLayout.IsVisible = false;

                    await UserDialogs.Instance.AlertAsync("Es konnte leider kein Fan mit diesem Namen gefunden werden.", "Nicht gefunden");
                    return;
                }

                List<View> result = UserListCreator.SetupFollowerList(userList);

                // Old results are removed first so that results from repeated searches do not pile
                // up. On the failure paths above, the old children stay but are hidden.
                SearchFriendsResultStackLayout.Children.Clear();

                foreach (Xamarin.Forms.View userView in result)
                {
                    SearchFriendsResultStackLayout.Children.Add(userView);
                }

                SearchFriendsResultStackLayout.IsVisible = true;
            }
        }
    }
}
