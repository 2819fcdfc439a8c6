/*
 * Shows each name the server proposes as a button in namesStackLayout. The constructor fills it
 * from the list it is given, and both the "Andere Namen vorschlagen" button and a rejected choice
 * refill it through LoadNewPseudonymNamesAsync. Tapping a name sends it through
 * NavigationService.ChangePseudonymAsync while the page is disabled. On success, the parent
 * OnboardingCarouselPage rebuilds its page list and slides to the next page. On an error, the
 * error is shown in an alert and a fresh set of proposals is requested. The page must sit directly
 * in an OnboardingCarouselPage, because Name_Clicked casts Parent to that type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using LanneVia.Data;
using LanneVia.Helpers;
using NLog;
using Xamarin.Forms;

namespace LanneVia.Views.Onboarding
{
    /// <summary>
    /// Onboarding step of OnboardingCarouselPage: the user picks a user name (pseudonym) out of the
    /// unused names the server proposes, or asks for new proposals.
    /// </summary>
    public class UserNameSelectionPage : ContentPage
    {
        private readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        private readonly StackLayout namesStackLayout = new StackLayout { Margin = new Thickness(50, 0) };

        public UserNameSelectionPage(List<PseudonymNames> names)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            SetDynamicResource(BackgroundColorProperty, "AppContentBackgroundColor");

            var title = new Label { Margin = new Thickness(10, 20), FontAttributes = FontAttributes.Bold, FontSize = 20, HorizontalOptions = LayoutOptions.CenterAndExpand, Text = "Wähle deinen Namen" };
            title.SetDynamicResource(Label.TextColorProperty, "AppContentTextColor");
            var info = new Label { Margin = new Thickness(50, 0, 10, 20), FontSize = 14, Text = "Unter diesem Namen sehen dich die anderen Fans. Du kannst ihn später in deinem Profil ändern." };
            info.SetDynamicResource(Label.TextColorProperty, "AppContentTextColor");
            var moreNames = new Button { Margin = new Thickness(50, 20), Text = "Andere Namen vorschlagen" };
            moreNames.SetDynamicResource(Button.TextColorProperty, "LinkColor");
            // The bool result is dropped here: when no proposals come back, the buttons already
            // shown stay unchanged.
            moreNames.Clicked += async (s, e) => await LoadNewPseudonymNamesAsync();

            Content = new ScrollView { Content = new StackLayout { Children = { title, info, namesStackLayout, moreNames } } };
            // The constructor's list may be null; ShowNames then shows no name buttons.
            ShowNames(names);
        }

        /// <summary>
        /// Fetches new proposals from the server and shows them; false when there are none, e.g.
        /// offline.
        /// </summary>
        public async Task<bool> LoadNewPseudonymNamesAsync()
        {
            List<PseudonymNames> names = await App.dbConnectionManager.RetrievePseudonymNamesAsync();
            // Returning before ShowNames keeps the current buttons, instead of clearing them to
            // nothing when the server gives no names.
            if (names == null || names.Count == 0)
            {
                Logger.Debug("No pseudonym names to propose.");
                return false;
            }

            ShowNames(names);
            return true;
        }

        private void ShowNames(List<PseudonymNames> names)
        {
            // Clearing first makes each new set replace the old one rather than being appended
            // below it.
            namesStackLayout.Children.Clear();
            // A null list is treated like an empty one, leaving the layout without buttons.
            foreach (PseudonymNames name in names ?? new List<PseudonymNames>())
            {
                // The name is stored in CommandParameter as well as Text, and Name_Clicked reads
                // it back from there.
                var nameButton = new Button { Text = name.Name, CommandParameter = name.Name };
                nameButton.SetDynamicResource(BackgroundColorProperty, "OnboardingButtonEnabledBackground");
                nameButton.SetDynamicResource(Button.TextColorProperty, "ButtonSelectedTextColor");
                nameButton.Clicked += Name_Clicked;
                namesStackLayout.Children.Add(nameButton);
            }
        }

        private async void Name_Clicked(object sender, EventArgs e)
        {
            string name = (string)((Button)sender).CommandParameter;
            Logger.Debug($"User selected name '{name}'.");
            // Disabling the whole page stops a second name or the proposal button from being
            // tapped while the request runs.
            IsEnabled = false;
            string error = await NavigationService.ChangePseudonymAsync(name);
            IsEnabled = true;

            if (string.IsNullOrEmpty(error))
            {
                General.TrackEvent("User selected name during onboarding.");
                // With slideToNextPage true, the carousel moves on to the step after this one once
                // its pages are rebuilt.
                await ((OnboardingCarouselPage)Parent).RefreshCarouselPagesList(slideToNextPage: true);
            }
            else
            {
                await UserDialogs.Instance.AlertAsync(error, "Name nicht verfügbar");
                // After the alert a new set replaces the buttons; if none comes back, the rejected
                // name's button stays on screen.
                await LoadNewPseudonymNamesAsync();
            }
        }
    }
}
