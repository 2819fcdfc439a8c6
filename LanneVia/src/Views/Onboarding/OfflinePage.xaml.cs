/*
 * Lets the user retry a network check and leaves this page once the device is connected, while the
 * back button is blocked. A retry disables the page and shows a loading dialog during the check.
 * On success it either swaps the main page for registration during onboarding or pops the modal
 * stack. On failure it shows an alert.
 */
using Acr.UserDialogs;
using LanneVia.Data;
using LanneVia.Helpers;
using NLog;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Onboarding
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OfflinePage : ContentPage
	{
		private readonly ILogger Logger = LogManager.GetCurrentClassLogger();

		public OfflinePage()
		{
			this.InitializeComponent();

			Logger.Debug("Init offline page");
		}

		protected override bool OnBackButtonPressed()
		{
			// Returning true consumes the back press, so only a successful check leaves the page.
			return true;
		}

		private async void CheckNetwork_ClickedAsync(object sender, EventArgs e)
		{
			Logger.Debug("Check network clicked");
			await CheckNetworkConnectivity(true);
		}

		private async System.Threading.Tasks.Task<bool> CheckNetworkConnectivity(bool showMessage)
		{
			Logger.Debug("Check network -> Start");

			this.IsBusy = true;
			// Disabled while awaiting so repeated taps cannot start overlapping checks.
			this.IsEnabled = false;

			if (showMessage)
            {
				UserDialogs.Instance.ShowLoading("Netzwerkverbindung wird geprüft...");
			}

			var isConnected = await ConnectivityCheck.IsConnectedAsync(true, false);

			Logger.Debug("Is Connected: " + isConnected + ".");

			this.IsBusy = false;
			this.IsEnabled = true;

			if (showMessage)
            {
				UserDialogs.Instance.HideLoading();
			}

			// The result is returned either way, but a failure reaches the user only when
			// showMessage is true.
			if (isConnected)
            {
				Logger.Debug(string.Format("Is onboarding: {0}", Settings.IsInOnboardingProcess));

				if (Settings.IsInOnboardingProcess)
				{
					// During onboarding this page replaces MainPage outright rather than being
					// popped.
					Application.Current.MainPage = new RegistrationPage();
				}
				else
				{
					await Application.Current.MainPage.Navigation.PopModalAsync(true);
				}
			}
			else if (showMessage)
			{
				Logger.Debug("Showing alert: Kein Netzwerk");
				await UserDialogs.Instance.AlertAsync("Leider besteht weiterhin keine Netzwerkverbindung.", "Kein Netzwerk");
			}

			Logger.Debug("Check network -> End");
			return isConnected;
		}

		private async void FeedbackButton_Clicked(object sender, EventArgs e)
        {
			Logger.Debug("Feedback clicked");

			await General.SendFeedbackAsync("Problem beim Login in Onboarding Carousel Page");
		}
	}
}
