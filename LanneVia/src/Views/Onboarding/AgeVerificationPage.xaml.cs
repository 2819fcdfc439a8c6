using System;
using System.ComponentModel;
using Acr.UserDialogs;
using LanneVia.Helpers;
using LanneVia.Interfaces;
using LanneVia.Views.Static;
using NLog;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Page = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace LanneVia.Views.Onboarding
{
    public partial class AgeVerificationPage : ContentPage
    {
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <inheritdoc />
        public AgeVerificationPage()
        {
            this.InitializeComponent();

            // On iOS, keeps the page content inside the safe area so it is not drawn under the
            // notch or status bar.
            Page.SetUseSafeArea(this.On<iOS>(), true);
            // Both switches start in the stored confirmation state, so a user who already
            // confirmed sees them on.
            this.AgeConfirmed.IsToggled = Settings.HasConfirmedAgeVerification;
            this.PoliciesConfirmed.IsToggled = Settings.HasConfirmedAgeVerification;

            // Once confirmation is stored, the switches are locked so consent cannot be withdrawn
            // from this page.
            this.AgeConfirmed.IsEnabled = !Settings.HasConfirmedAgeVerification;
            this.PoliciesConfirmed.IsEnabled = !Settings.HasConfirmedAgeVerification;
        }

        private async void TermsOfServices_Tapped(object sender, EventArgs e)
        {
            General.TrackEvent("Show TermsOfServices before confirmation during onboarding.");
            await this.Navigation.PushModalAsync(new TermsOfServicePage());
        }

        private async void PrivacyPolicy_Tapped(object sender, EventArgs e)
        {
            General.TrackEvent("Show PrivacyPolicy before confirmation during onboarding.");
            await this.Navigation.PushModalAsync(new PrivacyPolicyPage());
        }

        /// <summary>
        /// An empty UserGUID is treated as being offline: the offline page is shown and nothing is
        /// saved or advanced.
        /// </summary>
        private async void Confirm_Clicked(object sender, EventArgs e)
        {
            if (Settings.UserGUID == Guid.Empty)
            {
                this._logger.Debug("UserGUID is empty open offline page");
                await this.Navigation.PushModalAsync(new OfflinePage());
                return;
            }

            if (this.HasConfirmedAgeAndPolicies())
            {
                General.TrackEvent("User confirmed Age and Policies during onboarding.");
                DependencyService.Get<IFirebaseAnalyticsService>()?.LogEvent(
                    "lannevia_onboarding_age_policies");

                // The flag is saved and the switches are locked before the carousel advances. The
                // cast that follows needs this page to be the direct child of an
                // OnboardingCarouselNewPage, or it throws.
                Settings.HasConfirmedAgeVerification = true;
                this.AgeConfirmed.IsEnabled = false;
                this.PoliciesConfirmed.IsEnabled = false;

                ((OnboardingCarouselNewPage)this.Parent).SwipeToNextPage();
            }
            else
            {
                // The button is never disabled, so a tap without both switches on reaches this
                // branch and only shows an alert.
                General.TrackEvent("User clicked ok without confirming Age and Policies during onboarding. Show Info.");
                await UserDialogs.Instance.AlertAsync(
                    "Du musst der Datenschutzerklärung und den Nutzungsbedingungen zustimmen wenn Du die App benutzen möchtest.",
                    "Zustimmung erforderlich");
            }
        }

        /// <summary>
        /// This fires on any property change of the switch, not only IsToggled, so the button color
        /// is recomputed more often than needed.
        /// </summary>
        private void PolicyConfirmation_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.SetButton();
        }

        private void AgeConfirmation_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.SetButton();
        }

        private bool HasConfirmedAgeAndPolicies()
        {
            return this.PoliciesConfirmed.IsToggled && this.AgeConfirmed.IsToggled;
        }

        /// <summary>
        /// Only the background color changes, to signal readiness. Both resource keys must exist
        /// and hold a Color, or the lookup or cast throws.
        /// </summary>
        private void SetButton()
        {
            if (this.HasConfirmedAgeAndPolicies())
            {
                this.Confirm.BackgroundColor =
                    (Color)Application.Current.Resources["OnboardingButtonEnabledBackground"];
            }
            else
            {
                this.Confirm.BackgroundColor =
                    (Color)Application.Current.Resources["OnboardingButtonDisabledBackground"];
            }
        }

        /// <summary>
        /// Returning true consumes the hardware back press, so back cannot leave onboarding from
        /// this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
