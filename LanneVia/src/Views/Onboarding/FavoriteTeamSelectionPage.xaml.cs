/*
 * Builds a scrollable grid of team tiles grouped under league headers and lets the user pick or
 * clear a favorite team. The public SetDataAsync picks one league group from the stored favorite
 * team's OptionCategorySort. The private overload then refreshes the option table if it is stale,
 * clears and rebuilds TeamsGrid, and marks the current favorite with a checkmark. Tapping a tile
 * saves the team, reloads data that depends on it, then either closes the modal or moves the
 * onboarding carousel forward. Settings.IsInOnboardingProcess decides the footer, the back icon,
 * the loading dialog and how the page is left.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using LanneVia.Data;
using LanneVia.Helpers;
using LanneVia.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FavoriteTeamSelectionPage : ContentPage
    {
        #region Properties

        private NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Sets the tile columns per grid row, the column span of each league header, and the
        /// divisor for the row height.
        /// </summary>
        private const int ColumnsPerRow = 4;
        #endregion

        #region constructor

        /// <summary>
        /// Builds the XAML controls, then applies per-mode visibility; the back icon is set later
        /// in the private SetDataAsync overload.
        /// </summary>
        public FavoriteTeamSelectionPage()
        {
            InitializeComponent();
            // On iOS, keeps content inside the safe area so it does not sit under the notch or the
            // home indicator.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            // Only show page footer in Onboarding
            PageFooterCounter.IsVisible = Settings.IsInOnboardingProcess ? true : false;
        }

        /// <summary>
        /// Sets exactly one of the three group flags from the user's stored favorite team, then
        /// builds the grid. With no user, no team name, or no matching database row, the German pro
        /// leagues are shown.
        /// </summary>
        public async Task SetDataAsync()
        {
            var user = LanneVia.Helpers.Settings.CurrentUser;

            var showProLeagues = false;
            var showAmateurLeagues = false;
            var showEuropeanLeagues = false;

            if (user == null)
            {
                _logger.Debug($"Current user is not set yet. Probably it's the first start of onboarding.");
                showProLeagues = true;
            }
            else if (String.IsNullOrWhiteSpace(user.MyTeam))
            {
                _logger.Debug($"Current user has no favorite team yet. Showing german pro leagues by default.");
                showProLeagues = true;
            }
            else
            {
                _logger.Debug($"Current user already has a favorite team: {user.MyTeam}. Searching league.");

                // Get details of favorite team
                var favoriteTeam = await App.dbConnectionManager.GetFavoriteTeamAsync(user.MyTeam);

                if (favoriteTeam == null)
                {
                    _logger.Debug($"Did not find favorite team '{user.MyTeam}' in database. Showing german pro leagues by default.");
                    showProLeagues = true;
                }
                else
                {
                    _logger.Debug($"Found favorite team '{user.MyTeam}' in database.");

                    // Sort ranges: 3 or less is pro, 4 to 8 is amateur, 9 to 16 is European, 17
                    // joins the amateur group, and anything higher falls back to pro. For example,
                    // a team with sort 12 shows only the European group. The same ranges filter
                    // the leagues in the private overload, so both places must change together.
                    if (favoriteTeam.OptionCategorySort <= 3)
                    {
                        // Favorite team is in german pro leagues.
                        showProLeagues = true;
                    }
                    else if (favoriteTeam.OptionCategorySort <= 8)
                    {
                        // Favorite team is in german amateur leagues
                        showAmateurLeagues = true;
                    }
                    else if (favoriteTeam.OptionCategorySort <= 16)
                    {
                        // Favorite team is in foreign pro leagues
                        showEuropeanLeagues = true;
                    }
                    else if (favoriteTeam.OptionCategorySort == 17)
                    {
                        // Special event: World cup
                        showAmateurLeagues = true;
                    }
                    else
                    {
                        // Fallback
                        showProLeagues = true;
                    }
                    _logger.Debug($"Show Pro Leagues: {showProLeagues}. Show Amateur Leagues: {showAmateurLeagues}. Show European Leagues: {showEuropeanLeagues}.");
                }
            }

            // Hands the chosen flags to the overload that rebuilds the grid.
            await SetDataAsync(showProLeagues, showAmateurLeagues, showEuropeanLeagues);
        }

        /// <summary>
        /// Rebuilds TeamsGrid for the leagues whose sort matches an enabled flag. The league
        /// buttons and the click handlers call this directly with one flag set.
        /// </summary>
        private async Task SetDataAsync(bool showProLeagues, bool showAmateurLeagues, bool showEuropeanLeagues)
        {
            BackIcon.IsVisible = Settings.IsInOnboardingProcess ? false : true;
            // Stays empty when no loading dialog is shown; the end of this method checks it to
            // decide whether HideLoading is needed.
            var showMessage = string.Empty;

            // Prepare message and show only once.
            if (!Settings.IsInOnboardingProcess || (Settings.IsInOnboardingProcess && TeamsGrid.Children.Count > 0))
            {
                // The dialog appears whenever the page is used outside onboarding, but during
                // onboarding only when the grid already has children, which skips the first build.
                // The first true flag, in the order checked, picks the message.
                if (showProLeagues && showAmateurLeagues && showEuropeanLeagues) showMessage = "Deutsche und Internationale Ligen werden angezeigt...";
                else if (showProLeagues) showMessage = "Deutsche Profiligen werden angezeigt...";
                else if (showAmateurLeagues) showMessage = "Deutsche Regionalligen werden angezeigt...";
                else if (showEuropeanLeagues) showMessage = "Europäische Ligen werden angezeigt...";
                else showMessage = "Teams werden geladen...";
                UserDialogs.Instance.ShowLoading(showMessage);
            }

            // Update if necessary
            if (Settings.isUpdateNecessary(Settings.LastRetrievalUserOptions, 1440))
            {
                _logger.Debug($"Updating List of all available options...");
                // Runs only when Settings.isUpdateNecessary reports the last option retrieval as
                // older than the threshold 1440 passed here; the count afterwards is only logged.
                await General.updateTableAsync(General.UpdateRequests.UserOptions, false, false);
                var favoriteTeamCount = await App.dbConnectionManager.CountAllFavoriteTeams();
                _logger.Debug($"Now {favoriteTeamCount} favorite teams are available.");
            }
            // Don't update
            else
            {
                _logger.Debug($"No need to refresh List of Favorite Teams because last update was on {Settings.LastRetrievalUserOptions.ToString(CultureInfo.CurrentCulture)}.");
            }

            // Get all TeamLeagues
            var allLeagues = await App.dbConnectionManager.GetAllFavoriteTeamsLeaguesAsync();
            _logger.Debug($"{allLeagues.Count.ToString()} leagues are available. Show Pro Leagues: {showProLeagues}. Show Amateur Leagues: {showAmateurLeagues}. Show European Leagues: {showEuropeanLeagues}.");

            // Get current users favorite team to mark it.
            var currentUser = LanneVia.Helpers.Settings.CurrentUser;
            // Later compared with each team's OptionName to decide where the checkmark goes while
            // tiles are built.
            string currentUserFavoriteTeam;

            if (currentUser == null)
            {
                _logger.Debug($"Current user is not set yet (onboarding) so there is no favorite team for user yet.");
                currentUserFavoriteTeam = string.Empty;
            }
            else if (String.IsNullOrWhiteSpace(currentUser.MyTeam))
            {
                _logger.Debug($"Current user has no favorite team yet.");
                currentUserFavoriteTeam = string.Empty;
            }
            else
            {
                _logger.Debug($"Current user already has a favorite team: {currentUser.MyTeam}.");
                currentUserFavoriteTeam = currentUser.MyTeam;
            }

            // Set initial values for row and column so that 
            // the header label of a league is shown in a row of its own and
            // the teams of the league are shown starting at the first column of the following row. 
            var col = 0;
            // Cursor into TeamsGrid. col runs from 0 to ColumnsPerRow minus 1, and row only grows
            // as headers and tile rows are appended.
            var row = 0;

            // The width is cast to int before the integer division, with 130 as the minimum. A
            // 390-wide screen gives 97, which is raised to 130; a 600-wide screen gives 150.
            var rowHeight = (int)App.DisplayScreenWidth / ColumnsPerRow;
            if (rowHeight < 130)
                rowHeight = 130;

            // Remove elements in TeamsGrid if data needs to be reset because last used page was not this page
            if (TeamsGrid.Children.Count > 0)
            {
                // Row definitions are only ever appended while building, so both the children and
                // the rows must be cleared. Otherwise a rebuild would stack new rows below the old
                // ones.
                TeamsGrid.Children.Clear();
                TeamsGrid.RowDefinitions.Clear();
                // Scrolls back to the top so the newly chosen group starts in view.
                await TeamsScrollView.ScrollToAsync(TeamsGrid, ScrollToPosition.Start, true);
            }

            // Loop through all TeamLeagues
            foreach (var currentLeague in allLeagues)
            {
                // Check if current favorite team option is visible.
                if ((showProLeagues && currentLeague.OptionCategorySort <= 3)
                    || (showAmateurLeagues && currentLeague.OptionCategorySort >= 4 && currentLeague.OptionCategorySort <= 8)
                    || (showEuropeanLeagues && currentLeague.OptionCategorySort >= 9 && currentLeague.OptionCategorySort <= 16)
                    || (showAmateurLeagues && currentLeague.OptionCategorySort == 17))
                {
                    // Only reached when the league's sort lies in a range enabled by the flags;
                    // every other league goes to the skip branch below.
                    _logger.Debug($"Processing League {currentLeague.OptionCategorySort.ToString()}: '{currentLeague.OptionCategory}'.");

                    // Make sure label starts in a new row
                    if (col > 0)
                    {
                        // The previous league ended mid-row. For example, 6 teams leave col at 2,
                        // so the header moves to the next row instead of sharing one.
                        col = 0;
                        row += 1;
                    }

                    // Add Header Label
                    var headerLabel = new Label
                    {
                        Text = currentLeague.OptionCategory,
                        FontSize = 18,
                        FontAttributes = FontAttributes.Bold,
                        Margin = new Thickness(30, 10),
                        VerticalOptions = LayoutOptions.EndAndExpand,
                        TextColor = (Color)Application.Current.Resources["AppContentTextColor"]
                    };
                    // The header gets its own fixed 50-high row. Children.Add with left 0 and
                    // right ColumnsPerRow spans all four columns of that row.
                    TeamsGrid.RowDefinitions.Add(new RowDefinition { Height = 50 });
                    TeamsGrid.Children.Add(headerLabel, 0, ColumnsPerRow, row, row + 1);
                    // Teams start in the row right below the header, at column 0.
                    row += 1;
                    col = 0;

                    // Get all team options for current team league
                    var allTeams = await App.dbConnectionManager.GetAllFavoriteTeamsAsync(currentLeague.OptionCategory);
                    _logger.Debug($"Found {allTeams.Count.ToString()} teams for league '{currentLeague.OptionCategory}'.");

                    // Loop through all teams
                    foreach (var currentTeam in allTeams)
                    {
                        // Add new row to Grid if necessary
                        if (col == 0)
                            TeamsGrid.RowDefinitions.Add(new RowDefinition { Height = rowHeight });

                        // Add team
                        Grid content = new Grid();
                        // Each tile is a two-row grid with equal star heights: the logo on top and
                        // the team name below.
                        content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                        content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                        var imageLocal = new Image { Source = currentTeam.ImageUrlLocal, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Aspect = Aspect.AspectFit, Margin = new Thickness(1) };
                        content.Children.Add(imageLocal, 0, 0);

                        StackLayout stackLayout = new StackLayout { Padding = 1 };
                        var label = new Label
                        {
                            Text = currentTeam.OptionName,
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            FontSize = 12,
                            TextColor = (Color)Application.Current.Resources["AppContentTextColor"]
                        };
                        stackLayout.Children.Add(label);
                        content.Children.Add(stackLayout, 0, 1);

                        TapGestureRecognizer imageGestureRecognizer = new TapGestureRecognizer();
                        // The foreach variable is scoped to each iteration, so each tile's handler
                        // saves its own team rather than the last one in the loop.
                        imageGestureRecognizer.Tapped += async (object sender, EventArgs e) =>
                        {
                            await StoreFavoriteTeam(currentTeam);
                        };
                        content.GestureRecognizers.Add(imageGestureRecognizer);
                        // The tile is added directly to TeamsGrid as a Grid.
                        // MarkFavoriteTeamInGrid relies on tiles being the only Grid children,
                        // with the logo as their first child.
                        TeamsGrid.Children.Add(content, col, row);

                        // Make current team visible
                        if (currentTeam.OptionName == currentUserFavoriteTeam)
                        {
                            // The checkmark is a separate child in the same cell, drawn over the
                            // tile, so it can be removed later without touching the tile.
                            TeamsGrid.Children.Add(CreateCheckMark(), col, row);
                        }

                        // Update col and new value if we have reached end of row
                        col += 1;
                        // Wraps after the fourth tile. If a league has 8 teams, col ends at 0
                        // after the last row, and the next header needs no extra row step.
                        if (col == ColumnsPerRow)
                        {
                            col = 0;
                            row += 1;
                        }
                    }
                }
                else
                {
                    _logger.Debug($"Skipping League {currentLeague.OptionCategorySort.ToString()}: '{currentLeague.OptionCategory}'.");
                }
            }
            // Disables the button of the group just shown. Every caller sets one flag, so exactly
            // one button is disabled and the other two can switch groups.
            ShowProLeagues.IsEnabled = showProLeagues ? false : true;
            ShowAmateurLeagues.IsEnabled = showAmateurLeagues ? false : true;
            ShowEuropeanLeagues.IsEnabled = showEuropeanLeagues ? false : true;

            // Hide loading message
            if (!string.IsNullOrWhiteSpace(showMessage))
            {
                // Hides the dialog only if this call opened it.
                UserDialogs.Instance.HideLoading();
            }

            _logger.Debug($"Finished Setting Data.");
        }

        /// <summary>
        /// Saves the tapped team unless it is already the user's favorite by name. On success it
        /// refreshes user, theme, questions, news and config data before leaving the page. On
        /// failure the page stays open and an offline page is pushed on top.
        /// </summary>
        private async Task StoreFavoriteTeam(UserOptions selectedTeam)
        {
            _logger.Debug($"Selected Team '{selectedTeam.OptionName}' ({selectedTeam.OptionID.ToString()}) as favorite team.");
            bool favoriteTeamIsSet = false;

            if (Settings.CurrentUser?.MyTeam == selectedTeam.OptionName)
            {
                _logger.Debug($"Selected Team '{Settings.CurrentUser.MyTeam}' is already favorite team of current user. No need to save.");
                favoriteTeamIsSet = true;
            }
            else
            {
                UserDialogs.Instance.ShowLoading($"{selectedTeam.OptionName} wird gespeichert...");

                // A false result takes the error branch below; the two flags are passed through
                // unchanged to the database manager.
                if (await App.dbConnectionManager.AddOptionToUserAsync(selectedTeam.OptionID, true, false))
                {
                    _logger.Debug($"Successfully saved Team '{selectedTeam.OptionName}' ({selectedTeam.OptionID.ToString()}) as favorite team.");
                    if (Settings.IsInOnboardingProcess)
                    {
                        // Both the app tracker and Firebase log this event during onboarding;
                        // outside onboarding only the tracker logs it.
                        General.TrackEvent("User selected favorite team during onboarding.");

                        // Firebase - only during Onboarding process
                        DependencyService.Get<IFirebaseAnalyticsService>()?.LogEvent("lannevia_onboarding_team_selected");
                    }
                    else
                    {
                        General.TrackEvent("User selected favorite team from userprofile.");
                    }
                    // The user list is reloaded before the theme is set and before the grid is
                    // marked, so both can read the newly saved team.
                    await App.dbConnectionManager.RetrieveAllFriendsAndUserAsync();
                    _logger.Debug($"Refreshed User list");

                    General.SetTheme();

                    // Refresh data that depends on the favorite team
                    UserDialogs.Instance.HideLoading();
                    // Swaps the save message for a refresh message, so only one loading dialog is
                    // open at a time.
                    UserDialogs.Instance.ShowLoading($"Daten werden für {selectedTeam.OptionName} aktualisiert...");
                    await App.dbConnectionManager.RetrieveAllQuestionsAsync();
                    await App.dbConnectionManager.RetrieveAllQuestionOptionsAsync();
                    await App.dbConnectionManager.RetrieveAllQuestionConditionsAsync();
                    _logger.Debug($"Refreshed Question Conditions.");
                    await App.dbConnectionManager.RetrieveAllNewsAsync();
                    await App.dbConnectionManager.RetrieveAllConfigValuesAsync();
                    // Must follow RetrieveAllConfigValuesAsync so the setting is read from the
                    // config values just loaded.
                    Settings.ShowMyTeamTabOnAnswerPage = await ConfigValues.ShowMyTeamTabOnAnswerPageAsync();
                    favoriteTeamIsSet = true;
                    UserDialogs.Instance.HideLoading();
                }
                else
                {
                    _logger.Debug($"Error saving selected Team '{selectedTeam.OptionName}' ({selectedTeam.OptionID.ToString()}) as favorite team.");
                    UserDialogs.Instance.HideLoading();
                    // favoriteTeamIsSet stays false here, so the code below neither closes the
                    // page nor advances the carousel.
                    await UserDialogs.Instance.AlertAsync($"{selectedTeam.OptionName} konnte leider nicht als Lieblingsteam gespeichert werden. Bitte probiere es später erneut.", "Fehler beim Speichern", null);
                    await Navigation.PushModalAsync(new OfflinePage());
                }
            }

            // Both the already-set case and a successful save reach this exit path.
            if (favoriteTeamIsSet)
            {
                if (!Settings.IsInOnboardingProcess)
                {
                    _logger.Debug($"Favorite Team Selection Page is opened as popup so close popup now.");
                    // Outside onboarding the page is shown modally, so it closes itself.
                    await Navigation.PopModalAsync();
                }
                else
                {
                    _logger.Debug($"Favorite Team Selection Page is part of Onboarding Carousel so switch to next page.");

                    // Make sure that my team is marked in the overview
                    MarkFavoriteTeamInGrid();

                    // During onboarding the page's parent is expected to be the carousel. The cast
                    // throws if the parent is any other type.
                    var onboardingCarouselNewPage = (OnboardingCarouselNewPage)Parent;
                    onboardingCarouselNewPage.SwipeToNextPage();
                }
            }
        }

        /// <summary>
        /// Moves the checkmark to the current favorite. It first removes the first checkmark image
        /// it finds, then adds a new one over the first tile whose logo source contains the user's
        /// MyTeamImageUrlLocal. Tiles are matched by image path here, not by name.
        /// </summary>
        private void MarkFavoriteTeamInGrid()
        {
            var currentUser = LanneVia.Helpers.Settings.CurrentUser;

            if (String.IsNullOrWhiteSpace(currentUser.MyTeam))
            {
                _logger.Debug($"Current user has no favorite team yet. No need to mark any team.");
                return;
            }

            _logger.Debug($"Current user has a favorite team: {currentUser.MyTeam}.");

            // Remove old favorite team if it exists
            for (int x = 0; x < TeamsGrid.Children.Count; x++)
            {
                if (TeamsGrid.Children[x] is Image)
                {
                    var img = (Image)TeamsGrid.Children[x];
                    // Checkmarks are told apart from other images only by their source string,
                    // which CreateCheckMark sets.
                    if (img.Source.ToString().Contains("checkmarktransparent.png"))
                    {
                        TeamsGrid.Children.Remove(img);
                        break;
                    }
                }
            }

            // Add new favorite team
            for (int x = 0; x < TeamsGrid.Children.Count; x++)
            {
                if (TeamsGrid.Children[x] is Grid)
                {
                    Grid grid = (Grid)TeamsGrid.Children[x];
                    // Child 0 is the logo, because the tile building in SetDataAsync adds the
                    // image before the name stack.
                    var img = (Image)grid.Children[0];
                    if (img.Source.ToString().Contains(currentUser.MyTeamImageUrlLocal))
                    {
                        // Reads the tile's cell so the checkmark covers that same tile.
                        var column = Grid.GetColumn(TeamsGrid.Children[x]);
                        var row = Grid.GetRow(TeamsGrid.Children[x]);
                        TeamsGrid.Children.Add(CreateCheckMark(), column, row);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a 50 by 50 image aligned to the bottom right of its cell. Its file name is what
        /// MarkFavoriteTeamInGrid searches for when removing it.
        /// </summary>
        private Image CreateCheckMark()
        {
            var image = new Image { Source = "checkmarktransparent.png" };
            image.HeightRequest = 50;
            image.WidthRequest = 50;
            image.HorizontalOptions = LayoutOptions.EndAndExpand;
            image.VerticalOptions = LayoutOptions.End;
            return image;
        }
#endregion

        #region Events

        /// <summary>
        /// Each league button rebuilds the grid with only its own group, which also disables that
        /// button again.
        /// </summary>
        private async void ShowAmateurLeagues_Clicked(object sender, EventArgs e)
        {
            await SetDataAsync(false, true, false);
        }

        private async void ShowEuropeanLeagues_Clicked(object sender, EventArgs e)
        {
            await SetDataAsync(false, false, true);
        }

        private async void ShowProLeagues_Clicked(object sender, EventArgs e)
        {
            await SetDataAsync(true, false, false);
        }

        /// <summary>
        /// Clears the favorite team on the server. After success it refreshes fewer sets than
        /// StoreFavoriteTeam: no questions, question options, config values or theme. It then
        /// leaves the page the same way.
        /// </summary>
        private async void NoFavoriteTeam_Clicked(object sender, EventArgs e)
        {
            // Clear Favorite team
            _logger.Debug($"User selected to store no favorite team.");
            var FavoriteTeamIsSet = false;

            UserDialogs.Instance.ShowLoading($"Deine Auswahl wird gespeichert...");

            // Uses the string overload with a fixed action name instead of an option id.
            if (await App.dbConnectionManager.AddOptionToUserAsync("ClearFavoriteTeam"))
            {
                _logger.Debug($"Successfully cleared favorite team.");
                if (Settings.IsInOnboardingProcess)
                    General.TrackEvent("User selected no favorite team during onboarding.");
                else
                    General.TrackEvent("User selected no favorite team from userprofile.");
                await App.dbConnectionManager.RetrieveAllFriendsAndUserAsync();
                _logger.Debug($"Refreshed User list");

                await App.dbConnectionManager.RetrieveAllQuestionConditionsAsync();
                _logger.Debug($"Refreshed Question Conditions.");

                await App.dbConnectionManager.RetrieveAllNewsAsync();
                FavoriteTeamIsSet = true;
                UserDialogs.Instance.HideLoading();
            }
            else
            {
                _logger.Debug($"Error clearing favorite team.");
                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync("Deine Auswahl konnte leider nicht gespeichert werden. Bitte probiere es später erneut.", "Fehler beim Speichern", null);
                // As in StoreFavoriteTeam, a failure leaves the flag false and shows the offline
                // page over this one.
                await Navigation.PushModalAsync(new OfflinePage());
            }

            if (FavoriteTeamIsSet)
            {
                if (!Settings.IsInOnboardingProcess)
                {
                    _logger.Debug($"Favorite Team Selection Page is opened as popup so close popup now.");
                    await Navigation.PopModalAsync();
                }
                else
                {
                    _logger.Debug($"Favorite Team Selection Page is part of Onboarding Carousel so switch to next page.");
                    // Called the same way as after a team save; it returns early when the
                    // refreshed user has no team name.
                    MarkFavoriteTeamInGrid();

                    var onboardingCarouselNewPage = (OnboardingCarouselNewPage)Parent;
                    onboardingCarouselNewPage.SwipeToNextPage();
                }
            }
        }

        /// <summary>
        /// Wired to the back icon, which the private SetDataAsync overload only shows outside
        /// onboarding, when the page is modal.
        /// </summary>
        public async void OnHeaderBackImagePressed(object sender, EventArgs e)
        {
            _logger.Debug($"Close Favorite Team Selection Page.");
            await Navigation.PopModalAsync();
        }
        #endregion
    }
}
