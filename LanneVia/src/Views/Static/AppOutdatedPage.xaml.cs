/*
 * Shows an outdated-version notice whose text and store link depend on whether the user is a beta
 * tester and which platform the app runs on. The constructor picks the message, stores one URL in
 * urlStore and shows at most one of the two store buttons. Both store button handlers open that
 * same stored URL, so which button is visible only changes the label the user sees, not where it
 * leads.
 */
using LanneVia.Data;
using LanneVia.Helpers;
using NLog;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Static {

    /// <summary>
    /// App is out-of-date.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppOutdatedPage : ContentPage {

        /// <summary>
        /// Set once in the constructor and read by both store click handlers; an empty string means
        /// no store link is known for this platform.
        /// </summary>
        private string urlStore;
        private readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Initializes xaml components and elements.
        /// </summary>
        public AppOutdatedPage() {

            InitializeComponent();

            Logger.Debug("Show AppOutdatedPage.");

            // Beta testers return early, so the regular text, URL and button visibility set
            // further down never apply to them.
            if (ConfigValues.IsBetaTester()) {

                if (Device.RuntimePlatform == "iOS") {

                    InfoLabel.Text = "Du benutzt eine veraltete BETA-Version (" + Settings.CurrentAppVersion + ") der LanneVia-App. Bitte aktualisiere Deine Version über Apple Testflight.";
                    urlStore = "https://apps.apple.com/us/app/testflight/id899247664";

                } else {

                    // Any platform other than iOS lands here for beta testers, including platforms
                    // with no Play Store.
                    InfoLabel.Text = "Du benutzt eine veraltete BETA-Version (" + Settings.CurrentAppVersion + ") der LanneVia-App. Bitte aktualisiere Deine Version im Google BETA Playstore.";
                    urlStore = "https://play.google.com/apps/testing/com.example.app";
                }

                GoToAppStore.IsVisible = false;
                GoToBetaAppStore.IsVisible = true;
                return;
            }

            if (Device.RuntimePlatform == "iOS") {

                urlStore = "https://itunes.apple.com/app/idAPP_STORE_ID";

            } else if (Device.RuntimePlatform == "Android") {

                urlStore = "https://play.google.com/store/apps/details?id=com.example.app";

            } else {

                // Only reached outside iOS and Android; the empty value hides the store button
                // below.
                urlStore = string.Empty;
            }

            InfoLabel.Text = "Du benutzt eine veraltete Version (" + Settings.CurrentAppVersion + ") der LanneVia-App. Bitte aktualisiere die App, damit du alle Funktionen benutzen kannst. Vielen Dank!";
            // Hiding the button when there is no URL keeps the user from tapping a link that does
            // nothing.
            GoToAppStore.IsVisible = !string.IsNullOrWhiteSpace(urlStore);
            GoToBetaAppStore.IsVisible = false;
        }

        /// <summary>
        /// Disables the Android hardware back key.
        /// </summary>
        /// <returns>Returns <see langword="false"/>.</returns>
        protected override bool OnBackButtonPressed() {

            return false;
        }

        /// <summary>
        /// Go to the app store.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event information.</param>
        private async void GoToAppStore_Clicked(object sender, EventArgs e) {

            // Without this check an empty URL would reach the Uri constructor, which throws on an
            // empty string.
            if (!string.IsNullOrWhiteSpace(urlStore)) {

                await Launcher.OpenAsync(new System.Uri(urlStore));
                Logger.Debug(urlStore + " clicked.");
            }
        }

        /// <summary>
        /// Go to the beta app store.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event information.</param>
        private async void GoToBetaAppStore_Clicked(object sender, EventArgs e) {

            if (!string.IsNullOrWhiteSpace(urlStore)) {

                await Launcher.OpenAsync(new System.Uri(urlStore));
                Logger.Debug(urlStore + " clicked.");
            }
        }

        /// <summary>
        /// Send feedback.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event information.</param>
        private async void GiveFeedback_Clicked(object sender, EventArgs e) {

            // The text passed here identifies why the feedback was sent.
            await General.SendFeedbackAsync("Version abgelaufen");
            Logger.Debug("SendFeedbackAsync clicked.");
        }
    }
}
