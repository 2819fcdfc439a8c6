/*
 * Shows a results screen with four result pages in a PanCardView carousel and a row of menu labels
 * whose positions match the carousel pages. When a card appears, its selected index picks the menu
 * label to highlight. The same index picks which page is reloaded, after a sort key is stored in
 * Settings. Tapping a label only moves the carousel; highlighting and loading happen in the
 * appearing handler. A header shows the user image, a profile hint marker and a bell that opens a
 * modal news page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NLog;
using PanCardView.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanneVia.Data;
using LanneVia.Helpers;

namespace LanneVia.Views.Results
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResultsView : ContentView
    {
        private readonly NLog.ILogger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Starts at -1 so the first page that appears always counts as a change and gets its label
        /// highlighted.
        /// </summary>
        private int selectedInboxCarouselPageIndex = -1;
        /// <summary>
        /// Guards Bell_Tapped only, and is separate from the inherited IsEnabled property.
        /// </summary>
        private bool isEnabled = true;

        public ResultsView()
        {
            InitializeComponent();

            SetInboxCarouselData();
            ShowHeader(Settings.CurrentUser);
        }

        private void SetInboxCarouselData()
        {
            Logger.Debug("Create ResultsView.");
            // The page order must match the label order in resultsTabsMenu and the switch cases in
            // UpdateCarouselAsync, because the Set*ResultsView methods cast by position and would
            // throw InvalidCastException if the order changed.
            List<View> tabViewPages = new List<View>();
            tabViewPages.Add(new PopularResultsView());
            tabViewPages.Add(new CurrentResultsView());
            tabViewPages.Add(new ClubResultsView());
            tabViewPages.Add(new SearchResultsView());

            // Hiding the label leaves the club page in the carousel, so page and label indices
            // stay aligned.
            if (!Settings.ShowMyTeamTabOnAnswerPage)
            {
                myClubLabel.IsVisible = false;
            }
            else
            {
                myClubLabel.IsVisible = true;
            }

            resultsCarouselView.ItemsSource = tabViewPages;
            Logger.Debug("Added all tabs to ResultsView.");
        }

        private async void ResultsCarousel_ItemAppearing(PanCardView.CardsView view, PanCardView.EventArgs.ItemAppearingEventArgs args)
        {
            // This call is not awaited, so loading runs alongside the restyling below and its
            // exceptions are not observed here.
            UpdateCarouselAsync();

            // A page that appears again without a selection change is still reloaded above, but
            // its label is not restyled.
            if(view.SelectedIndex != selectedInboxCarouselPageIndex)
            {
                selectedInboxCarouselPageIndex = view.SelectedIndex;
                if (selectedInboxCarouselPageIndex >= 0)
                {
                    // Every child of the menu is cast to Label, so the menu must contain only
                    // labels.
                    foreach (Xamarin.Forms.Label resultsChild in resultsTabsMenu.Children)
                    {
                        resultsChild.FontAttributes = FontAttributes.None;
                        resultsChild.TextDecorations = TextDecorations.None;
                    }

                    // For example, SelectedIndex 2 bolds and underlines the third label, while all
                    // other labels were reset just above.
                    Xamarin.Forms.Label label = (Xamarin.Forms.Label)resultsTabsMenu.Children[selectedInboxCarouselPageIndex];
                    label.FontAttributes = FontAttributes.Bold;
                    label.TextDecorations = TextDecorations.Underline;
                }
            }           
        }

        private void ResultsLabel_Tapped(object sender, System.EventArgs e)
        {
            Xamarin.Forms.Label label = (Xamarin.Forms.Label)sender;
            int index = resultsTabsMenu.Children.IndexOf(label);
            // For example, tapping the third label gives index 2, and with four pages 2 < 4, so
            // the carousel moves to that page.
            if (resultsCarouselView.ItemsSource != null && index < CardViewExtensions.Count(resultsCarouselView.ItemsSource))
            {
                resultsCarouselView.SelectedIndex = index;
                Logger.Debug($"Results tab index with {index} tapped.");
            }
        }

        public async Task UpdateCarouselAsync()
        {
            Logger.Debug($"Update tab index in ResultsView with {resultsCarouselView.SelectedIndex}.");
            if (!Settings.ShowMyTeamTabOnAnswerPage)
            {
                myClubLabel.IsVisible = false;
            }
            else
            {
                myClubLabel.IsVisible = true;
            }


            // An index of -1 or above 3 falls to default and loads nothing.
            switch (resultsCarouselView.SelectedIndex)
            {
                case 0:
                    await SetPopularResultsView(0);
                    break;
                case 1:
                    await SetCurrentResultsView(1);
                    break;
                case 2:
                    await SetClubResultsView(2);
                    break;
                case 3:
                    await SetSearchResultsView(3);
                    break;
                default:
                    break;
            }
        }

        private async Task SetCurrentResultsView(int index)
        {
            // The sort key is written before the page's SetAnswers is awaited.
            Settings.SelectedTabResultSort = "current";
            CurrentResultsView currentResultsView = (CurrentResultsView)((List<View>)resultsCarouselView.ItemsSource)[index];
            await currentResultsView.SetAnswers();
        }

        private async Task SetPopularResultsView(int index)
        {
            Settings.SelectedTabResultSort = "popular";
            PopularResultsView popularResultsView = (PopularResultsView)((List<View>)resultsCarouselView.ItemsSource)[index];
            await popularResultsView.SetAnswers();
        }

        private async Task SetClubResultsView(int index)
        {
            Settings.SelectedTabResultSort = "myteam";
            ClubResultsView clubResultsView = (ClubResultsView)((List<View>)resultsCarouselView.ItemsSource)[index];
            await clubResultsView.SetAnswers();
        }

        private async Task SetSearchResultsView(int index)
        {
            Settings.SelectedTabResultSort = "search";
            SearchResultsView searchResultsView = (SearchResultsView)((List<View>)resultsCarouselView.ItemsSource)[index];
            await searchResultsView.SetAnswers();
        }

        public async void OnHeaderUserImagePressed(object sender, EventArgs e)
        {
            // This changes the inherited view property rather than the isEnabled field, and the
            // navigation call between the two lines is not awaited.
            IsEnabled = false;
            NavigationService.OnHeaderUserImagePressed(sender, e);
            IsEnabled = true;
        }

        public void ShowHeader(User u)
        {
            try
            {
                // A missing user or an empty picture both fall back to the bundled fusericon.png.
                if (u == null)
                {
                    HeaderUserImage.Source = "fusericon.png";
                }
                else if (string.IsNullOrEmpty(u.Picture))
                {
                    HeaderUserImage.Source = "fusericon.png";
                }
                else
                {
                    HeaderUserImage.Source = u.Picture;
                }

                // The marker needs both conditions, so it stays hidden on the first start (counter
                // 1) and once the own profile has been opened.
                HasNotOpenedOwnProfileImage.IsVisible = !Settings.HasOpenedHisOwnUserProfile && Settings.AppStartCounter > 1;

                UpdateBell();
            }
            catch (Exception ex)
            {
                // Errors while setting the image or bell are reported instead of thrown, so the
                // constructor still completes.
                General.TrackException("Error showing header", ex);
            }
        }

        public void UpdateBell()
        {
            bell.Source = Settings.BellIconFilename;
        }

        private async void Bell_Tapped(object sender, EventArgs e)
        {
            Logger.Debug("Bell_Tapped");
            if (isEnabled) // button prevent double tap
            {
                isEnabled = false;
                // PushModalAsync completes once the page has been pushed, so the next lines run
                // while the news page is still open.
                await Navigation.PushModalAsync(new NewsPage(), true);
                // This only updates the stored filename; the shown bell image changes when
                // UpdateBell next runs.
                Settings.BellIconFilename = (string)Application.Current.Resources["BellIcon"];
                isEnabled = true;
            }
        }
    }
}
