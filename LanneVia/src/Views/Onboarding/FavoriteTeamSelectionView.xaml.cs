/*
 * Lets the user pick a favorite club from clubs grouped by league, using three tab labels, a "no
 * club" option and a free-text search. Each tab tap calls SetDataAsync with flags that pick
 * OptionCategorySort ranges, and the grouped list is rebuilt from the local database after the
 * options table is refreshed whenever Settings.isUpdateNecessary asks for it. The search filters a
 * cached flat list that GetAllClubs loads once per view instance. The current choice goes into
 * Settings.SelectedTeam, and subscribers learn through the "Club-Changed" message whether a usable
 * choice exists. Two busy flags make overlapping async loads wait for each other.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

using NLog;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Acr.UserDialogs;

using LanneVia.Data;
using LanneVia.Helpers;
using LanneVia.Interfaces;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Plugin.DeviceInfo;
using System.Globalization;

namespace LanneVia.Views.Onboarding
{
    public partial class FavoriteTeamSelectionView : ContentView
    {
        /// <summary>
        /// True while SetDataAsync(bool, bool, bool) rebuilds the grouped list; other calls to it
        /// poll until the flag is cleared.
        /// </summary>
        private bool dataSetting = false;
        /// <summary>
        /// True while GetAllClubs fills allClubs; concurrent callers wait on it instead of starting
        /// a second fill.
        /// </summary>
        private bool allClubsAreBusy = false;

        #region Instance Fields
        private readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Flat cache of every club in every league, in league order. An empty list means it has
        /// not been loaded yet, so an empty database makes each search try again.
        /// </summary>
        private List<UserOptions> allClubs = new List<UserOptions>();
        #endregion

        #region Constructors
        public FavoriteTeamSelectionView()
        {
            // Creates the XAML-named elements (tab labels, clubsCollectionView, noClubStackLayout
            // and so on) that every handler below uses, so it must run before any of them.
            InitializeComponent();
        }
        #endregion

        #region Change Tabs
        // Eigener Code zur Steuerung der Tabs, sobald ein Favorit gespeichert ist
        public void SetFirtstTab()
        {
            // The pro tab's bold state is cleared first because ShowProLeagues_Clicked does
            // nothing while that label is already bold; this forces a fresh load of the pro
            // leagues.
            ShowProLeagues.FontAttributes = FontAttributes.None;
            ShowProLeagues.TextDecorations = TextDecorations.None;
            ShowProLeagues_Clicked(null, null);
        }

        // Methode, die eine Selektion der Liga "Profiligen" vornimmt.
        private void OptionsUpdated(Object obj)
        {
            // Same forced reload of the pro tab as SetFirtstTab; obj is ignored.
            ShowProLeagues.FontAttributes = FontAttributes.None;
            ShowProLeagues.TextDecorations = TextDecorations.None;

            ShowProLeagues_Clicked(null, null);
        }
        #endregion

        #region Manage Data

        /// <summary>
        /// Chooses which league group to show from the stored favorite team, then loads it through
        /// the overload below. Only the list content is set here, and the tab labels' bold state is
        /// left as it is.
        /// </summary>
        public async Task SetDataAsync()
        {
            User currentUser = Settings.CurrentUser;

            bool showProLeagues = false;
            bool showAmateurLeagues = false;
            bool showEuropeanLeagues = false;


            // A missing user, a missing team and a team not found in the database all fall back to
            // the pro leagues.
            if (currentUser == null)
            {
                _logger.Debug("Current user is not set yet. Probably it's the first start of onboarding.");
                showProLeagues = true;
            }
            else if (string.IsNullOrWhiteSpace(currentUser.MyTeam))
            {
                _logger.Debug("Current user has no favorite team yet. Showing german pro leagues by default.");
                showProLeagues = true;
            }
            else
            {
                // User already has a favorite team.
                _logger.Debug("Current user already has a favorite team: " + currentUser.MyTeam + ". Searching league.");

                // The lookup uses the team name stored on the user, not an ID.
                UserOptions favoriteTeamOption = await App.dbConnectionManager.GetFavoriteTeamAsync(currentUser.MyTeam);
                if (favoriteTeamOption == null)
                {
                    _logger.Debug("Did not find favorite team '" + currentUser.MyTeam + "' in database. Showing german pro leagues by default.");
                    showProLeagues = true;
                }
                else
                {
                    // The branches below map the category sort onto a group: up to 3 is pro, 4 to
                    // 8 is amateur, 9 to 16 is European, exactly 17 is amateur again, and anything
                    // above 17 is pro. For example, sort 12 sets only showEuropeanLeagues, and
                    // sort 0 or a negative sort counts as pro.
                    _logger.Debug("Found favorite team '" + currentUser.MyTeam + "' in database.");

                    // Show the tab with the correct league only
                    if (favoriteTeamOption.OptionCategorySort <= 3)
                    {
                        showProLeagues = true;
                    }
                    else if (favoriteTeamOption.OptionCategorySort <= 8)
                    {
                        showAmateurLeagues = true;
                    }
                    else if (favoriteTeamOption.OptionCategorySort <= 16)
                    {
                        showEuropeanLeagues = true;
                    }
                    else if (favoriteTeamOption.OptionCategorySort == 17)
                    {
                        showAmateurLeagues = true;
                    }
                    else
                    {
                        showProLeagues = true;
                    }

                    _logger.Debug("Show Pro Leagues: " + showProLeagues + ". Show Amateur Leagues: " + showAmateurLeagues + ". Show European Leagues: " + showEuropeanLeagues + ".");
                }
            }

            // Exactly one of the three flags is true at this point, so a single league group is
            // loaded.
            await SetDataAsync(showProLeagues, showAmateurLeagues, showEuropeanLeagues);
        }

        /// <summary>
        /// Returns every club of every league as one flat list, filled from one database query per
        /// league. The list is cached for the view's lifetime and only grows stale once the view is
        /// recreated.
        /// </summary>
        private async Task<List<UserOptions>> GetAllClubs()
        {
            // allClubs is filled only once per view instance. While a first fill is running, a
            // second caller waits for it, so a search never runs on a partly built list.
            while (allClubsAreBusy)
            {
                // Polls every 100 ms until the running fill finishes. After the wait, the count
                // check below sees the filled list.
                await Task.Delay(100);
            }
            // Loads only while the cache is empty. A fill that throws leaves it empty, so the next
            // search tries again.
            if (allClubs.Count == 0)
            {
                // Set before the first await so that a second search started during the loads
                // waits instead of loading too.
                allClubsAreBusy = true;
                try
                {
                    // Update complete leagues/clubs table to have latest information (no user information, just all possible leagues/clubs)
                    if (Settings.isUpdateNecessary(Settings.LastRetrievalUserOptions, 60 * 24))
                    {
                        // Update table
                        _logger.Debug("Updating List of all available options...");
                        // Uses the same refresh call and the same Settings timestamp check as
                        // SetDataAsync, so either path can trigger the update.
                        await General.updateTableAsync(General.UpdateRequests.UserOptions, false, true, false);

                        int numberOfFavoriteTeamsAfterUpdate = await App.dbConnectionManager.CountAllFavoriteTeams();
                        _logger.Debug("Now " + numberOfFavoriteTeamsAfterUpdate + " favorite teams are available.");
                    }
                    else
                    {
                        _logger.Debug("No need to refresh List of Favorite Teams because last update was on " + Settings.LastRetrievalUserOptions.ToString(CultureInfo.CurrentCulture) + ".");
                    }

                    // Get all available leagues
                    List<UserOptions> leagues = await App.dbConnectionManager.GetAllFavoriteTeamsLeaguesAsync();

                    List<UserOptions> clubs = new List<UserOptions>();
                    foreach (UserOptions currentLeague in leagues)
                    {
                        // Get every team from the current league and add it to clubs
                        _logger.Debug("Processing League " + currentLeague.OptionCategorySort + ": '" + currentLeague.OptionCategory + "'.");
                        // Clubs are fetched by league name (OptionCategory). The results are
                        // appended in league order, which is the order searches show them in.
                        List<UserOptions> clubsInLeague = await App.dbConnectionManager.GetAllFavoriteTeamsAsync(currentLeague.OptionCategory);
                        _logger.Debug("Found " + clubsInLeague.Count + " teams for league '" + currentLeague.OptionCategory + "'.");

                        // Merge Lists
                        clubs = clubs.Concat(clubsInLeague).ToList();
                    }
                    // Only a complete list is kept, so a failed fill is tried again by the next search.
                    allClubs = clubs;
                }
                finally
                {
                    // Cleared in finally so that a failed load cannot leave every later search
                    // polling forever.
                    allClubsAreBusy = false;
                }
            }
            // Returns the shared cached list itself; callers only filter it with LINQ and never
            // change it.
            return allClubs;
        }

        /// <summary>
        /// Rebuilds the grouped club list for the chosen ranges; the flags can be combined. For
        /// example, (true, true, true) from clubEntry_Completed shows every league with sort 17 or
        /// lower. A league with sort above 17 is never shown by any combination.
        /// </summary>
        private async Task SetDataAsync(bool showProLeagues, bool showAmateurLeagues, bool showEuropeanLeagues)
        {
            _logger.Debug("Start Setting Data.");
            // Waits in 500 ms steps while another load runs, so two overlapping tab taps never
            // fill the list at the same time. The flag is cleared also when a load throws.
            while (dataSetting)
            {
                // Waits in 500 ms steps. The flag is set only after the loop, right before the
                // load begins.
                await Task.Delay(500);
            }
            // Claims the load before the first await, so any call that comes in during this load
            // waits in the loop above.
            dataSetting = true;
            try
            {
                // Shows the tabs again, since a search hides them.
                this.tabsStackLayout.IsVisible = true;
                ObservableCollection<UserOptionsGrouped> clubsGrouped = new ObservableCollection<UserOptionsGrouped>();

                // Empties the list right away so groups from the previous tab don't stay visible
                // during the database awaits. Because the visible selection is gone, subscribers
                // are told that no club is chosen.
                this.clubsCollectionView.ItemsSource = new ObservableCollection<UserOptionsGrouped>();
                MessagingCenter.Send<FavoriteTeamSelectionView, bool>(this, "Club-Changed", false);

                // Update complete leagues/clubs table to have latest information (no user information, just all possible leagues/clubs)
                if (Settings.isUpdateNecessary(Settings.LastRetrievalUserOptions, 60 * 24))
                {
                    // Update table
                    _logger.Debug("Updating List of all available options...");
                    // Refreshes the options table only when the Settings timestamp check calls for
                    // it; otherwise the local table is used as it is.
                    await General.updateTableAsync(General.UpdateRequests.UserOptions, false, true, false);

                    int numberOfFavoriteTeamsAfterUpdate = await App.dbConnectionManager.CountAllFavoriteTeams();
                    _logger.Debug("Now " + numberOfFavoriteTeamsAfterUpdate + " favorite teams are available.");
                }
                else
                {
                    _logger.Debug("No need to refresh List of Favorite Teams because last update was on " + Settings.LastRetrievalUserOptions.ToString(CultureInfo.CurrentCulture) + ".");
                }

                // Get all available leagues
                List<UserOptions> leagues = await App.dbConnectionManager.GetAllFavoriteTeamsLeaguesAsync();
                // The league list also decides the order of the groups shown.
                _logger.Debug("" + leagues.Count() + " leagues are available. Show Pro Leagues: " + showProLeagues + ". Show Amateur Leagues: " + showAmateurLeagues + ". Show European Leagues: " + showEuropeanLeagues + ".");


                // Log current user's favorite team
                User currentUser = Settings.CurrentUser;
                // This block only logs the user's state and has no effect on which leagues are
                // loaded.
                if (currentUser == null)
                {
                    _logger.Debug("Current user is not set yet (onboarding) so there is no favorite team for user yet.");
                }
                else if (string.IsNullOrWhiteSpace(currentUser.MyTeam))
                {
                    _logger.Debug("Current user has no favorite team yet.");
                }
                else
                {
                    _logger.Debug("Current user already has a favorite team: " + currentUser.MyTeam + ".");
                }

                // The condition repeats the range mapping of SetDataAsync(); && binds tighter than
                // ||, so each line is its own clause. For example, a league with sort 17 passes
                // only when showAmateurLeagues is true, and one with sort 10 only when
                // showEuropeanLeagues is true.
                foreach (UserOptions currentLeague in leagues)
                {
                    // Get every team from the current league and add it to clubsGrouped
                    if (showProLeagues == true && currentLeague.OptionCategorySort <= 3 ||
                        showAmateurLeagues == true && currentLeague.OptionCategorySort >= 4 && currentLeague.OptionCategorySort <= 8 ||
                        showEuropeanLeagues == true && currentLeague.OptionCategorySort >= 9 && currentLeague.OptionCategorySort <= 16 ||
                        showAmateurLeagues == true && currentLeague.OptionCategorySort == 17)
                    {
                        _logger.Debug("Processing League " + currentLeague.OptionCategorySort + ": '" + currentLeague.OptionCategory + "'.");
                        List<UserOptions> clubsInLeague = await App.dbConnectionManager.GetAllFavoriteTeamsAsync(currentLeague.OptionCategory);
                        _logger.Debug("Found " + clubsInLeague.Count + " teams for league '" + currentLeague.OptionCategory + "'.");
                        // Each group is keyed by the league name, which the grouped CollectionView
                        // can use as its header.
                        UserOptionsGrouped clubsInLeagueGrouped = new UserOptionsGrouped(currentLeague.OptionCategory, clubsInLeague);

                        clubsGrouped.Add(clubsInLeagueGrouped);
                    }
                    else
                    {
                        _logger.Debug("Skipping League " + currentLeague.OptionCategorySort + ": '" + currentLeague.OptionCategory + "'.");
                    }
                }

                // Bound only after every chosen league is loaded, so a half-built group list is
                // never shown. If a query throws, the empty collection set above stays bound.
                this.clubsCollectionView.ItemsSource = clubsGrouped;
            }
            finally
            {
                // Cleared in finally, so a failed load does not block later tab taps forever.
                dataSetting = false;
            }
            _logger.Debug("Finished Setting Data.");
        }

        /// <summary>
        /// Stores the tapped club in Settings.SelectedTeam without writing it to the database, and
        /// reports a valid choice. A deselection only logs and sends no message. The cast assumes
        /// the sender is a CollectionView of UserOptions.
        /// </summary>
        private async void FavoritTeamSelected(object sender, SelectionChangedEventArgs e)
        {
            var selectedTeam = (UserOptions)((CollectionView)sender).SelectedItem;

            if (selectedTeam != null)
            {
                _logger.Debug("Club selected");
                Settings.SelectedTeam = selectedTeam;
                MessagingCenter.Send<FavoriteTeamSelectionView, bool>(this, "Club-Changed", true);
            }
            else
            {
                _logger.Debug("Club deselected");
            }
        }

        /// <summary>
        /// Saves the team as the user's favorite in the database, records analytics, and then
        /// either closes the popup or stays in the onboarding carousel. Every path ends with a
        /// "Club-Changed" message telling whether the team is now set.
        /// </summary>
        private async Task StoreFavoriteTeam(UserOptions selectedTeam)
        {
            _logger.Debug("Selected Team '" + selectedTeam.OptionName + "' (" + selectedTeam.OptionID + ") as favorite team.");

            bool favoriteTeamIsSet = false;

            // Check if user already has selected team as their favorite team, no need to save it in database again
            if (Settings.CurrentUser != null && Settings.CurrentUser.MyTeam == selectedTeam.OptionName)
            {
                _logger.Debug("Selected Team '" + Settings.CurrentUser.MyTeam + "' is already favorite team of current user. No need to save.");
                favoriteTeamIsSet = true;
            }
            else
            {
                // First change UserOption in database
                bool result = false;
                // An empty OptionID takes the clearing path instead of adding an option to the
                // user.
                if (selectedTeam.OptionID != Guid.Empty)
                {
                    result = await App.dbConnectionManager.AddOptionToUserAsync(selectedTeam.OptionID, true, false);
                }
                else
                {
                    result = await App.dbConnectionManager.AddOptionToUserAsync("ClearFavoriteTeam");
                }

                // Second save selected team in local settings
                if (result)
                {
                    _logger.Debug("Successfully saved Team '" + selectedTeam.OptionName + "' (" + selectedTeam.OptionID + ") as favorite team.");

                    // The same view serves both onboarding and the user profile, and each context
                    // is tracked under a different event name.
                    if (Settings.IsInOnboardingProcess)
                    {
                        General.TrackEvent("User selected favorite team during registration.");

                        IFirebaseAnalyticsService firebaseAnalytics = DependencyService.Get<IFirebaseAnalyticsService>();
                        // The null-conditional call skips the event when no analytics service is
                        // registered on the platform.
                        firebaseAnalytics?.LogEvent("lannevia_onboarding_team_selected");
                    }
                    else
                    {
                        General.TrackEvent("User selected favorite team from userprofile.");
                    }

                    // The config value is read again after the favorite changes, and the result is
                    // stored in Settings.
                    Settings.ShowMyTeamTabOnAnswerPage = await ConfigValues.ShowMyTeamTabOnAnswerPageAsync();

                    // Success, log it and finish
                    favoriteTeamIsSet = true;
                }
                else
                {
                    // Error, log it
                    _logger.Debug("Error saving selected Team '" + selectedTeam.OptionName + "' (" + selectedTeam.OptionID + ") as favorite team.");
                    General.TrackEvent("Club can't be saved during registration.");

                    // Inform user
                    await UserDialogs.Instance.AlertAsync(selectedTeam.OptionName + " konnte leider nicht als Lieblingsteam gespeichert werden. Bitte probiere es später erneut.", "Fehler beim Speichern");
                    // Clears the selection so the team that failed to save is no longer shown as
                    // chosen. Then the offline page is pushed modally.
                    this.clubsCollectionView.SelectedItem = null;

                    // Redirect to offline page.
                    await Navigation.PushModalAsync(new OfflinePage());
                }
            }


            // Reached with true both when the team was already the favorite and when the save
            // succeeded.
            if (favoriteTeamIsSet == true)
            {
                // Outside onboarding the view sits in a modal popup, so it has to be popped here.
                if (Settings.IsInOnboardingProcess == false) // This page is opened from OnboardingUserSettingsView as popup from user profile, we do not have a carousel so we have to close this popup now
                {
                    // Close this page
                    _logger.Debug("Favorite Team Selection Page is opened as popup so close popup now.");
                    await Navigation.PopModalAsync();
                }
                else // We are during onboarding so simply locking to Next button is ok and we can go with the carousel
                {
                    _logger.Debug("Favorite Team Selection Page is part of Onboarding Carousel so switch to next page.");
                }
                // The true message goes out in both contexts, after the popup is closed or while
                // staying in the carousel.
                MessagingCenter.Send<FavoriteTeamSelectionView, bool>(this, "Club-Changed", true);
            }
            else
            {
                // Reports that no team is set after the failed save.
                MessagingCenter.Send<FavoriteTeamSelectionView, bool>(this, "Club-Changed", false);
            }

        }
        #endregion

        #region Tab Events
        /// <summary>
        /// A tab that is already bold counts as active, so a repeated tap does nothing and no
        /// reload happens. Otherwise the handler marks this tab, unmarks the others, and loads the
        /// amateur ranges 4 to 8 and 17.
        /// </summary>
        private async void ShowAmateurLeagues_Clicked(object sender, EventArgs e)
        {
            _logger.Debug("ShowAmateurLeagues tab tapped");

            if (this.ShowAmateurLeagues.FontAttributes != FontAttributes.Bold)
            {
                // Hide No-Club Warning
                this.noClubStackLayout.IsVisible = false;

                // Select Tab
                this.ShowProLeagues.FontAttributes = FontAttributes.None;
                this.ShowProLeagues.TextDecorations = TextDecorations.None;

                this.ShowEuropeanLeagues.FontAttributes = FontAttributes.None;
                this.ShowEuropeanLeagues.TextDecorations = TextDecorations.None;

                this.ShowAmateurLeagues.FontAttributes = FontAttributes.Bold;
                this.ShowAmateurLeagues.TextDecorations = TextDecorations.Underline;

                this.noClubLabel.FontAttributes = FontAttributes.None;
                this.noClubLabel.TextDecorations = TextDecorations.None;

                // Set Data
                await SetDataAsync(false, true, false);
                // The list is shown again after loading, since the no-club option hides it.
                this.clubsCollectionView.IsVisible = true;
            }
        }

        /// <summary>
        /// Same pattern as the amateur tab, loading only the European ranges 9 to 16.
        /// </summary>
        private async void ShowEuropeanLeagues_Clicked(object sender, EventArgs e)
        {
            _logger.Debug("ShowEuropeanLeagues tab tapped");

            if (this.ShowEuropeanLeagues.FontAttributes != FontAttributes.Bold)
            {
                // Hide No-Club Warning
                this.noClubStackLayout.IsVisible = false;

                // Select Tab
                this.ShowProLeagues.FontAttributes = FontAttributes.None;
                this.ShowProLeagues.TextDecorations = TextDecorations.None;

                this.ShowEuropeanLeagues.FontAttributes = FontAttributes.Bold;
                this.ShowEuropeanLeagues.TextDecorations = TextDecorations.Underline;

                this.ShowAmateurLeagues.FontAttributes = FontAttributes.None;
                this.ShowAmateurLeagues.TextDecorations = TextDecorations.None;

                this.noClubLabel.FontAttributes = FontAttributes.None;
                this.noClubLabel.TextDecorations = TextDecorations.None;

                // Set Data
                await SetDataAsync(false, false, true);
                this.clubsCollectionView.IsVisible = true;
            }
        }

        /// <summary>
        /// Public because other code (SetFirtstTab, OptionsUpdated, the cleared search) calls it
        /// with null arguments to force the pro tab. It loads ranges up to 3.
        /// </summary>
        public async void ShowProLeagues_Clicked(object sender, EventArgs e)
        {
            _logger.Debug("ShowProLeagues tab tapped");

            if (this.ShowProLeagues.FontAttributes != FontAttributes.Bold)
            {
                // Hide No-Club Warning
                this.noClubStackLayout.IsVisible = false;

                // Select Tab
                this.ShowProLeagues.FontAttributes = FontAttributes.Bold;
                this.ShowProLeagues.TextDecorations = TextDecorations.Underline;

                this.ShowAmateurLeagues.FontAttributes = FontAttributes.None;
                this.ShowAmateurLeagues.TextDecorations = TextDecorations.None;

                this.ShowEuropeanLeagues.FontAttributes = FontAttributes.None;
                this.ShowEuropeanLeagues.TextDecorations = TextDecorations.None;

                this.noClubLabel.FontAttributes = FontAttributes.None;
                this.noClubLabel.TextDecorations = TextDecorations.None;

                // Set Data
                await SetDataAsync(true, false, false);
                this.clubsCollectionView.IsVisible = true;
            }
        }
        /// <summary>
        /// Switches to the "no club" option: hides the club list, unmarks all league tabs, and
        /// shows the warning with its checkbox.
        /// </summary>
        public void NoFavoriteTeam_Clicked(object sender, EventArgs e)
        {
            _logger.Debug("noClubLabel tab tapped");
            if (this.noClubLabel.FontAttributes != FontAttributes.Bold)
            {
                // Hide Other Items
                this.clubsCollectionView.IsVisible = false;

                // Select Tab
                this.ShowProLeagues.FontAttributes = FontAttributes.None;
                this.ShowProLeagues.TextDecorations = TextDecorations.None;

                this.ShowAmateurLeagues.FontAttributes = FontAttributes.None;
                this.ShowAmateurLeagues.TextDecorations = TextDecorations.None;

                this.ShowEuropeanLeagues.FontAttributes = FontAttributes.None;
                this.ShowEuropeanLeagues.TextDecorations = TextDecorations.None;

                this.noClubLabel.FontAttributes = FontAttributes.Bold;
                this.noClubLabel.TextDecorations = TextDecorations.Underline;

                // Set No-Club Warning
                this.noClubCheckBox.IsChecked = false;
                // Until the checkbox is ticked, no usable choice exists.
                MessagingCenter.Send<FavoriteTeamSelectionView, bool>(this, "Club-Changed", false);
                this.noClubStackLayout.IsVisible = true;
            }
        }

        #endregion
        #region Page Control
        /// <summary>
        /// Pops the modal page on the back header, which only applies when this view is shown
        /// inside a modal popup.
        /// </summary>
        public async void OnHeaderBackImagePressed(object sender, EventArgs e)
        {
            _logger.Debug("Close Favorite Team Selection Page.");

            // Close this page
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Whitespace-only or empty text returns to the pro tab. Any other text filters all clubs
        /// by name, ignoring case by lowering both sides. For example, typing "VER" matches an
        /// OptionName "Alter Verein". Each keystroke runs a new filter.
        /// </summary>
        private async void clubEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            string enteredText = e.NewTextValue;

            if (String.IsNullOrWhiteSpace(enteredText))
            {
                _logger.Debug("Search is '" + enteredText + "', load leagues.");
                // Clears the pro tab's bold state so ShowProLeagues_Clicked does not skip the
                // reload.
                this.ShowProLeagues.FontAttributes = FontAttributes.None;
                this.ShowProLeagues.TextDecorations = TextDecorations.None;

                ShowProLeagues_Clicked(null, null);
            }
            else
            {
                _logger.Debug("Search club with '" + enteredText + "'");

                // Deselect possible favorite team
                MessagingCenter.Send<FavoriteTeamSelectionView, bool>(this, "Club-Changed", false);

                this.clubsCollectionView.IsVisible = true;

                // Hide Other Items
                this.noClubStackLayout.IsVisible = false;
                // The tabs are hidden during a search; SetDataAsync shows them again.
                this.tabsStackLayout.IsVisible = false;

                // allClubs is lazy and gets filled at the first search.
                List<UserOptions> foundClubs = (await GetAllClubs()).Where(t => t.OptionName.ToLower().Contains(enteredText.ToLower())).ToList();

                // All matches go into one group with an empty key, so no league headers appear,
                // and they keep the league order of allClubs.
                UserOptionsGrouped clubsGrouped = new UserOptionsGrouped(String.Empty, foundClubs);
                // A new list is bound on each keystroke, replacing the previous results.
                this.clubsCollectionView.ItemsSource = new List<UserOptionsGrouped>() { clubsGrouped };
            }
        }

        private void inputFrame_Tapped(object sender, EventArgs e)
        {
            // Tapping anywhere on the input frame moves focus to the search entry.
            this.clubEntry.Focus();
        }

        private async void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Ticking the checkbox stores a new, empty UserOptions as the selection, which stands
            // for "no club", and reports a valid choice. Unticking only reports that none exists.
            if (e.Value == true)
            {
                _logger.Debug("No club checkbox is checked");
                Settings.SelectedTeam = new UserOptions();
                MessagingCenter.Send<FavoriteTeamSelectionView, bool>(this, "Club-Changed", true);
            }
            else
            {
                _logger.Debug("No club checkbox is unchecked");
                MessagingCenter.Send<FavoriteTeamSelectionView, bool>(this, "Club-Changed", false);
            }
        }

        private async void clubEntry_Completed(object sender, EventArgs e)
        {
            // Confirming the search entry shows every league group with sort 17 or lower at once.
            // The tab labels' bold state is left as it is.
            await SetDataAsync(true, true, true);
        }
        #endregion
    }
}
