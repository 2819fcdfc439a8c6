/*
 * Shows the onboarding profile step: the user's picture and name, their favourite team, and an
 * optional promo code field whose visibility and texts come from config values. ShowData reads the
 * current user from App.dbConnectionManager, fills the header, then hands off to
 * UpdateFavoriteTeam. Pressing OK sends any entered code through CheckPromoCode, which adds the
 * option to the user, reloads the options list and, depending on the option's category, reloads
 * quiz rounds or config values. The carousel only moves on when the code was accepted or the field
 * was blank.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using LanneVia.Data;
using LanneVia.Helpers;
using FFImageLoading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

using NLog;

namespace LanneVia.Views.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserProfilePage : ContentPage
    {
        private readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public UserProfilePage()
        {
            InitializeComponent();

            On<iOS>().SetUseSafeArea(true);

            // The promo section's title and text are only filled when the section is shown, so a
            // hidden section keeps its XAML defaults.
            PromocodeStackLayout.IsVisible = ConfigValues.OnboardingShowPromocodeInput();
            if (ConfigValues.OnboardingShowPromocodeInput())
            {
                PromocodeInfoTitle.Text = ConfigValues.OnboardingPromocodeInputTitle();
                PromocodeInfoText.Text = ConfigValues.OnboardingPromocodeInputText();
            }
        }

        /// <summary>
        /// The page is already visible while the ranking update is awaited, so the UI can show
        /// before that data arrives.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            await General.updateTableAsync(General.UpdateRequests.Ranking, true, false, false);
        }

        public void ShowData()
        {
            User currentUser = App.dbConnectionManager.GetCurrentUser();
            // A missing user gets the default icon and the name "Fan", and the team update is
            // skipped because UpdateFavoriteTeam reads members of the user without a null check.
            if (currentUser == null)
            {
                HeaderUserImage.Source = "usericon.png";
                HeaderUserName.Text = "Fan";
                return;
            }

            if (string.IsNullOrEmpty(currentUser.Picture))
            {
                HeaderUserImage.Source = "usericon.png";
                HeaderUserName.Text = currentUser.DisplayName;
            }
            else
            {
                HeaderUserImage.Source = currentUser.Picture;
                HeaderUserName.Text = currentUser.DisplayName;
            }

            UpdateFavoriteTeam(currentUser);
        }

        public void UpdateUserProfilePhoto(string url)
        {
            HeaderUserImage.Source = url;
        }

        /// <summary>
        /// Expects a non-null user. An empty MyTeam shows "---" and hides the team image; otherwise
        /// the image comes from the local image path. MyTeamName is only ever set visible here,
        /// never hidden.
        /// </summary>
        public void UpdateFavoriteTeam(User currentUser)
        {
            if (string.IsNullOrEmpty(currentUser.MyTeam))
            {
                MyTeamName.Text = "---";
                MyTeamImageUrl.IsVisible = false;
            }
            else
            {
                MyTeamImageUrl.Source = currentUser.MyTeamImageUrlLocal;
                MyTeamName.Text = currentUser.MyTeam;

                MyTeamImageUrl.IsVisible = true;
                MyTeamName.IsVisible = true;
            }

            // This overwrites the image chosen in ShowData only when a Picture is set, so the
            // usericon fallback is kept for an empty Picture.
            if (!string.IsNullOrEmpty(currentUser.Picture))
            {
                HeaderUserImage.Source = currentUser.Picture;
            }
        }

        private async void OK_Clicked(System.Object sender, System.EventArgs e)
        {
            Logger.Debug("UserProfile OK -> Start.");
           
            bool isAdded;
            // Whitespace-only input counts as no code, so the user moves on without a server
            // check.
            if (!string.IsNullOrWhiteSpace(Promocode.Text))
            {
                isAdded = await CheckPromoCode(Promocode.Text);
            }
            else
            {
                // no promocode entered, continue
                isAdded = true;
            }

            // When the code is rejected, the user stays on this page and can correct it.
            if (isAdded)
            {
                // The cast assumes this page's direct parent is an OnboardingCarouselPage; any
                // other parent throws InvalidCastException.
                await ((OnboardingCarouselPage)Parent).RefreshCarouselPagesList(true);

                Logger.Debug("UserProfile OK -> End.");
            }
        }

        /// <summary>
        /// Returns true only when AddOptionToUserAsync reports success. On every path that shows
        /// the loading indicator, it is hidden before an alert appears, so the two never overlap.
        /// </summary>
        private async Task<bool> CheckPromoCode(string enteredPromoCode)
        {
            bool isAdded = false;

            Logger.Debug("Check entered promocode: '" + enteredPromoCode + "'.");
            if (string.IsNullOrEmpty(enteredPromoCode))
            {
                await UserDialogs.Instance.AlertAsync("Bitte gib den Promocode ein oder lass das Feld einfach leer.", "Keinen Promocode eingegeben");
            }
            else
            {
                UserDialogs.Instance.ShowLoading("Promocode wird überprüft...");

                isAdded = await App.dbConnectionManager.AddOptionToUserAsync(enteredPromoCode);
                Logger.Debug(string.Format("Added user to group '{0}': {1}.", enteredPromoCode, isAdded));
                if (isAdded)
                {
                    // The options list is reloaded first, so the lookup below can find the option
                    // that was just added and read its category.
                    await App.dbConnectionManager.RetrieveAllUserOptionsAsync();
                    UserOptions option = await App.dbConnectionManager.GetUserOptionAsync(Promocode.Text);
                    if (option == null)
                    {
                        Logger.Debug("No user option with optiontext '" + enteredPromoCode + "' found in options list .... ???");
                        UserDialogs.Instance.HideLoading();
                        await UserDialogs.Instance.AlertAsync("Du wurdest erfolgreich zur Gruppe '" + enteredPromoCode + "' hinzugefügt. Viel Spaß!", "Willkommen!");
                    }
                    else
                    {
                        Logger.Debug("Category of option '" + option.OptionName + "' is '" + option.OptionCategory + "'.");
                        // "BlockQuiz" reloads quiz rounds and "BlockAdverts" reloads config
                        // values, so the blocked content drops out of the cached data. Any other
                        // category, or an option that can't be found, gets the generic welcome
                        // alert.
                        if (option.OptionCategory == "BlockQuiz")
                        {
                            await App.dbConnectionManager.RetrieveAllQuizroundsAsync();
                            UserDialogs.Instance.HideLoading();
                            await UserDialogs.Instance.AlertAsync("Dir werden nun keine Quizrunden mehr angezeigt. Du kannst das aber hier im Profil jederzeit wieder aktivieren.", "Quiz ausgeblendet");
                        }
                        else if (option.OptionCategory == "BlockAdverts")
                        {
                            await App.dbConnectionManager.RetrieveAllConfigValuesAsync();
                            UserDialogs.Instance.HideLoading();
                            await UserDialogs.Instance.AlertAsync("Dir wird nun keine Werbung mehr angezeigt.", "Werbung abgeschaltet");
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            await UserDialogs.Instance.AlertAsync("Du wurdest erfolgreich zur Gruppe '" + enteredPromoCode + "' hinzugefügt. Viel Spaß!", "Willkommen!");
                        }
                    }
                }
                else
                {
                    // A failed add leaves isAdded false, so OK_Clicked won't advance the carousel.
                    UserDialogs.Instance.HideLoading();
                    await UserDialogs.Instance.AlertAsync("Du konntest leider nicht zu dieser Gruppe hinzugefügt werden. Hast du den Code richtig geschrieben?", "Nicht erfolgreich");
                }
            }

            return isAdded;
        }
    }
}
