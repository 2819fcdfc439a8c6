/*
 * Builds a page, in code, with a title, a name entry and a confirm button, coloured through
 * dynamic resources. The keyboard's Completed event and the button both run Confirm_Clicked. That
 * handler trims the text and disables the page while NavigationService.ChangePseudonymAsync runs.
 * An empty error ends onboarding through the parent page, and any other error is shown in an alert
 * so the user can try another name. The page must sit directly in an OnboardingCarouselNewPage,
 * because the handler casts Parent to that type.
 */
using System;
using Acr.UserDialogs;
using LanneVia.Helpers;
using NLog;
using Xamarin.Forms;

namespace LanneVia.Views.Onboarding
{
    /// <summary>
    /// Last onboarding step of OnboardingCarouselNewPage: the user types a user name (pseudonym),
    /// which the server checks and saves; then onboarding ends.
    /// </summary>
    public class UserNameInputPage : ContentPage
    {
        private readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        private readonly Entry nameEntry = new Entry { Placeholder = "Dein Name", Margin = new Thickness(50, 0) };

        public UserNameInputPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            SetDynamicResource(BackgroundColorProperty, "AppContentBackgroundColor");

            var title = new Label { Margin = new Thickness(10, 20), FontAttributes = FontAttributes.Bold, FontSize = 20, HorizontalOptions = LayoutOptions.CenterAndExpand, Text = "Wie sollen dich die anderen Fans nennen?" };
            title.SetDynamicResource(Label.TextColorProperty, "AppContentTextColor");
            nameEntry.SetDynamicResource(Entry.TextColorProperty, "AppContentTextColor");
            // Completed fires when the user presses the keyboard's return key, so a typed name can
            // be sent without tapping the button.
            nameEntry.Completed += Confirm_Clicked;
            var confirm = new Button { Margin = new Thickness(50, 20), Text = "Los geht's" };
            confirm.SetDynamicResource(BackgroundColorProperty, "OnboardingButtonEnabledBackground");
            confirm.SetDynamicResource(Button.TextColorProperty, "ButtonSelectedTextColor");
            confirm.Clicked += Confirm_Clicked;

            Content = new ScrollView { Content = new StackLayout { Children = { title, nameEntry, confirm } } };
        }

        private async void Confirm_Clicked(object sender, EventArgs e)
        {
            // If nothing was ever typed, Text is null and this gives an empty string; " Anna " is
            // sent as "Anna".
            string name = nameEntry.Text?.Trim() ?? string.Empty;
            Logger.Debug($"User entered name '{name}'.");
            // Disabling the page blocks a second tap or return press from sending the name again
            // while the request runs; it is enabled again before the alert, so a rejected name can
            // be edited and retried.
            IsEnabled = false;
            string error = await NavigationService.ChangePseudonymAsync(name);
            IsEnabled = true;

            // A null or empty error means the name was saved.
            if (string.IsNullOrEmpty(error))
            {
                General.TrackEvent("User entered name during onboarding.");
                // A parent of another type makes this cast throw.
                await ((OnboardingCarouselNewPage)Parent).FinishedOnboardingAsync();
            }
            else
            {
                await UserDialogs.Instance.AlertAsync(error, "Name nicht verfügbar");
            }
        }
    }
}
