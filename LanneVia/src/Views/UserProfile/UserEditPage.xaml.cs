/*
 * Code-behind for a modal page where the current user edits profile details: birthday, free-text
 * fields bound through BindingContext, postcode with a city picker, and links to photo, team and
 * email pages. The constructor fills the controls from the given user through SetValues.
 * OnAppearing reloads the user from the database on every appearance after the first, so returning
 * from a page pushed on top shows fresh data. A five-digit postcode triggers a geodata lookup that
 * fills the City picker. OnSaveTapped later turns the picker selection into a geodata ID and city
 * name for UpdateUserDetailsAsync.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using LanneVia.Data;
using LanneVia.Helpers;
using LanneVia.Views.Onboarding;
using NLog;
using Xamarin.Forms;

namespace LanneVia.Views.UserProfile
{
    public partial class UserEditPage : ContentPage
    {
        private readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Stays true until the first run of PostCode_TextChangedAsync finishes. While it is true,
        /// a successful lookup selects the user's stored city instead of focusing the picker.
        /// </summary>
        private bool isInitializing = true;
        /// <summary>
        /// Birthday to save; null means no birthday and is passed to the update as null.
        /// </summary>
        private DateTime? SelectedBirthDate;
        /// <summary>
        /// Last five-digit postcode whose lookup returned no cities, kept so the same number is not
        /// queried again; 0 means none. Leading zeros are lost in the int, so "01234" is stored as
        /// 1234, but comparisons also use the parsed number.
        /// </summary>
        private int invalidPostCode;
        /// <summary>
        /// Result of the last lookup that found cities. Its order matches the City picker items
        /// because the same list is used as ItemsSource.
        /// </summary>
        private List<GeoData> geoDatas;
        private User user;
        /// <summary>
        /// False only until the first OnAppearing, because the constructor has already loaded the
        /// values.
        /// </summary>
        private bool refreshOnAppearing;
        /// <summary>
        /// Guards against opening the email page twice from repeated taps.
        /// </summary>
        private bool emailTapped;

        public UserEditPage(User currentUser)
        {
            InitializeComponent();
            SetValues(currentUser);
        }
        
        protected override async void OnAppearing()
        {
            Logger.Debug("OnAppearing UserEditPage -> Start.");
            base.OnAppearing();
            if (refreshOnAppearing)
            {
                Logger.Debug("Refresh User Details on Appearing.");
                // Replaces user and BindingContext with the database copy, which also resets the
                // birthday entry and postcode.
                SetValues(await App.dbConnectionManager.GetCurrentUserAsync());
            }
            else
            {
                refreshOnAppearing = true;
            }

            Logger.Debug("OnAppearing UserEditPage -> End.");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            this.title.Focus();
        }

        /// <summary>
        /// The postcode assignment below raises the text-changed handler. That handler runs the
        /// city lookup and, while isInitializing is set, selects user.City.
        /// </summary>
        private void SetValues(User currentUser)
        {
            user = currentUser;
            BindingContext = currentUser;
            this.SelectedBirthDate = currentUser.BirthDay;
            // ResetBirthday is only made visible here, never hidden, so it shows exactly when a
            // birthday exists.
            if (this.SelectedBirthDate.HasValue) {
                this.BirthdayEntry.Text = General.FormatGermanDate((DateTime)this.SelectedBirthDate, "dd. MMMM yyyy");
                this.ResetBirthday.IsVisible = true;
            }

            if (currentUser.Postcode != null) { this.PostCode.Text = currentUser.Postcode; }
            else {
                // Without a postcode there is nothing to choose from, so the city controls stay
                // hidden until a lookup succeeds.
                this.CityLabel.IsVisible = false;
                this.City.IsVisible = false;
            }

            this.email.Text = currentUser.Email;
        }

        /// <summary>
        /// Linear search by name; the first match wins, and if no city matches, the picker
        /// selection is left unchanged.
        /// </summary>
        private void SetSelectedCity(string cityName)
        {
            this.Logger.Debug($"Search for city '{cityName}' in {this.geoDatas?.Count} cities.");
            for (int i = 0; i < geoDatas.Count; i++) {
                if (this.geoDatas[i].City == cityName) {
                    this.Logger.Debug($"Found city '{cityName}' at {i} position.");
                    this.City.SelectedIndex = i;
                    return;
                }
            }
        }

        public async void OnHeaderBackImagePressed(object sender, EventArgs e)
        {
            this.Logger.Debug("Close UserPage.");
            await this.Navigation.PopModalAsync();
        }

        public async void OnSaveTapped(object sender, EventArgs e)
        {
            this.Logger.Debug("Saving user details...");
            UserDialogs.Instance.ShowLoading("Eingabe wird gespeichert...");
            int? geoDataID;
            string cityName;
            // SelectedIndex is -1 when no city is chosen. In that case an empty city name and a
            // null ID are saved, clearing the stored location.
            if (this.City.SelectedIndex < 0) {
                cityName = string.Empty;
                geoDataID = null;
            }
            else {
                cityName = this.City.Items[this.City.SelectedIndex];
                geoDataID = this.SelectedGeoDataID();
            }
            
            bool updateWasSuccessfull = await App.dbConnectionManager.UpdateUserDetailsAsync(
                                            this.SelectedBirthDate,
                                            AboutMe.Text,
                                            BestMoment.Text,
                                            MyIdol.Text,
                                            geoDataID,
                                            cityName);           
            // The loading dialog is hidden before either outcome, so the error alert is not
            // covered by it.
            UserDialogs.Instance.HideLoading();
            if (updateWasSuccessfull) {
                General.TrackEvent("User updated his profile.");
                await this.Navigation.PopModalAsync();
            }
            else {
                await UserDialogs.Instance.AlertAsync(
                    "Deine Eingaben konnten leider nicht gespeichert werden. Bitte prüfe deine Verbindung und versuche es erneut.",
                    "Speichern nicht möglich");
            }
        }

        private async void OnChangeProfileImage_Clicked(object sender, EventArgs e)
        {
            Logger.Debug("Edit User Image.");
            await this.Navigation.PushModalAsync(new UserPhotoSelectionPage());
        }
        
      
        private async void SelectFavoriteTeamTapped(object sender, EventArgs e)
        {
            this.Logger.Debug("Selecting Favorite Team now.");
            FavoriteTeamSelectionPage teamPage = new FavoriteTeamSelectionPage();
            await teamPage.SetDataAsync();
            await this.Navigation.PushModalAsync(teamPage);
        }

        /// <summary>
        /// The entry only displays the formatted date. Focus is moved to the date picker instead,
        /// and BeginInvokeOnMainThread defers this until the current focus event has finished.
        /// </summary>
        private void BirthdayEntry_OnFocused(object sender, FocusEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                this.BirthdayEntry.Unfocus();
                this.BirthdayPicker.Focus();
            });
        }

        /// <summary>
        /// The sender is the date picker, not the entry. Its chosen date is validated here when it
        /// loses focus.
        /// </summary>
        private async void BirthdayEntry_Unfocused(object sender, FocusEventArgs e)
        {
            Logger.Debug("BirthdayEntry Unfocused -> Start."); 
            DatePicker picker = (DatePicker)e.VisualElement;
            Logger.Debug($"Picked date is {picker.Date}.");
            // The date must be at least 16 years before today. A date exactly 16 years ago is not
            // greater and is accepted; one 15 years ago is rejected. On rejection,
            // SelectedBirthDate and the entry keep their previous values.
            if (picker.Date > DateTime.Today.AddYears(-16)) {
                Logger.Debug($"Picked Date {picker.Date} is not allowed because user is less than 16 years old then.");
                await UserDialogs.Instance.AlertAsync(
                    "Das gewählte Geburtsdatum ist ungültig. Bitte wähle Dein richtiges Geburtsdatum aus.",
                    "Du musst mindestens 16 Jahre sein");
            }
            else {
                Logger.Debug($"Picked Date {picker.Date} is allowed.");
                this.SelectedBirthDate = picker.Date;
                this.BirthdayEntry.Text = General.FormatGermanDate(picker.Date, "dd. MMMM yyyy");
                this.ResetBirthday.IsVisible = true;
            }
            Logger.Debug("BirthdayEntry Unfocused -> End."); 
        }

        private void ResetBirthday_OnTapped(object sender, EventArgs e)
        {
            this.SelectedBirthDate = null;
            this.BirthdayEntry.Text = string.Empty;
            this.ResetBirthday.IsVisible = false;
        }

        /// <summary>
        /// Enforces digits only with at most five characters by restoring the old text. Five digits
        /// query geodata; fewer digits clear the city list and the remembered invalid postcode. For
        /// example, typing "1234" does nothing, then "12345" queries. If no cities are found, 12345
        /// is remembered, and deleting back to "1234" resets it to 0.
        /// </summary>
        private async void PostCode_TextChangedAsync(object sender, TextChangedEventArgs e)
        {
            
            if (!string.IsNullOrEmpty(e.NewTextValue)) {
                var newValue = e.NewTextValue;
                if (int.TryParse(newValue, out int number)) {
                    if (newValue.Length > 5) { ((Entry)sender).Text = e.OldTextValue; } //Max lenths for PostCode is 5
                    else if (newValue.Length == 5) {
                        if (number != this.invalidPostCode) {
                            this.Logger.Debug($"User entered 5 digits - Retrieving cities for postcode '{newValue}'....");
                            UserDialogs.Instance.ShowLoading($"Orte für Postleitzahl {newValue} werden geladen...");
                            List<GeoData> geodata = await App.dbConnectionManager.RetrieveGeoDataAsync(newValue);
                            this.Logger.Debug($"Returned cities for postcode '{newValue}': {geodata.Count}.");
                            UserDialogs.Instance.HideLoading();
                            if (geodata.Count == 0) {
                                this.invalidPostCode = number;
                                await UserDialogs.Instance.AlertAsync(
                                                          "Dies ist keine gültige deutsche Postleitzahl. Bitte korrigiere deine Eingabe.",
                                                          "Postleitzahl falsch");
                            }
                            else {
                                geoDatas = geodata;
                                this.CityLabel.IsVisible = true;
                                this.City.IsVisible = true;
                                this.City.ItemsSource = geodata;
                                // During the initial fill the stored city is preselected; on user
                                // input the picker is focused so a city can be chosen.
                                if (isInitializing) { SetSelectedCity(user.City); }
                                else {
                                    City.Focus();
                                }
                            }
                        }
                        else { this.Logger.Debug($"Postcode '{number}' is already checked. It's invalid so do not check again."); }
                    }
                    else {
                        if (this.City.ItemsSource != null) {
                            this.Logger.Debug("Clear cities.");
                            this.City.ItemsSource = null;
                            this.City.IsVisible = false;
                            this.CityLabel.IsVisible = false;
                        }
                        if (this.invalidPostCode > 0) {
                            this.Logger.Debug($"Clear last invalid postcode '{this.invalidPostCode}'.");
                            this.invalidPostCode = 0;
                        }
                    }
                }    
                else {
                    ((Entry)sender).Text = e.OldTextValue;
                }
            }

            // Also cleared when the text is empty, so only the first text change can count as
            // initialization.
            this.isInitializing = false;
        }

        /// <summary>
        /// Returns the ID of the first geodata entry whose City equals the picker's selected text.
        /// It returns null when no list has been loaded, the postcode is not five characters,
        /// nothing is selected, or no entry matches.
        /// </summary>
        private int? SelectedGeoDataID()
        {
            int? geoDataID = null;
            if (this.geoDatas == null) { this.Logger.Debug("No Geodatas available. Nothing selected by user."); }
            else if (this.PostCode.Text.Length != 5) { this.Logger.Debug($"Entered Postcode is invalid ({this.PostCode.Text.Length} characters. Nothing selected by user."); }
            else if (this.City.SelectedIndex < 0) { this.Logger.Debug("No city selected."); }
            else {
                string selectedCity = this.City.Items[City.SelectedIndex];
                this.Logger.Debug($"User selected city '{selectedCity}' for entered postcode '{this.PostCode.Text}'.");
                foreach (GeoData geoData in this.geoDatas) {
                    if (geoData.City == selectedCity) {
                        this.Logger.Debug($"Geodata ID for city '{selectedCity}' is '{geoData.id}'.");
                        geoDataID = geoData.id;
                        break;
                    }
                }

                if (!geoDataID.HasValue) { Logger.Debug($"Selected City '{selectedCity}' not found in local geodata for Postcode '{this.PostCode.Text}' ... ?");}

            }
            return geoDataID;
        }

        /// <summary>
        /// PushModalAsync is not awaited, so emailTapped is reset right after navigation starts.
        /// The loading dialog is always disposed, even if building the page throws.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Logger.Debug("Email focused.");
            if (!emailTapped) {
                var progress = UserDialogs.Instance.Loading("Wird geladen");
                try {
                    Logger.Debug("Open EmailPage.");
                    emailTapped = true;
                    var navPage = new NavigationPage(new EmailPage(email.Text));
                    navPage.BarTextColor = Color.White;
                    Navigation.PushModalAsync(navPage);
                    email.Unfocus();
                    emailTapped = false;
                }
                finally {
                    progress?.Dispose();
                }
            }
        }
    }
}
