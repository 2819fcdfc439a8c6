/*
 * Shows a static terms-of-service page without a navigation bar, logs and tracks its display on
 * construction, and dismisses itself from the modal stack when the header back image is pressed.
 */
using System;
using NLog;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using LanneVia.Helpers;

namespace LanneVia.Views.Static
{

    public partial class TermsOfServicePage : ContentPage
    {
        #region Local variables
        readonly ILogger Logger = NLog.LogManager.GetCurrentClassLogger();
        #endregion

        #region Constructor
        /// <summary>
        /// Main constructor.
        /// </summary>
		public TermsOfServicePage()
        {
            InitializeComponent();
            // Back navigation instead goes through OnHeaderBackImagePressed.
            NavigationPage.SetHasNavigationBar(this, false);

            General.TrackEvent("Show Terms of Service");
            Logger.Debug("Show Terms of Service");
        }
        #endregion

        #region Common methods
        /// <summary>
        /// Go back to previous page
        /// </summary>
        public async void OnHeaderBackImagePressed(object sender, EventArgs e)
        {
            Logger.Debug("Close Terms of Services.");
            // Pops the top of the modal stack, so this page must have been shown modally.
            await Navigation.PopModalAsync();
        }
        #endregion
    }
}
