using System;
using LanneVia.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NLog;

namespace LanneVia.Views.Static
{    
	public partial class ImpressumPage : ContentPage
	{
        private readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public ImpressumPage ()
		{
			InitializeComponent ();
            // With the navigation bar hidden, no bar back button shows, so the header image
            // handler below closes the page.
            NavigationPage.SetHasNavigationBar(this, false);

            General.TrackEvent("Show Impressum");
		}
        
        public async void OnHeaderBackImagePressed(object sender, EventArgs e)
		{
			Logger.Debug($"Close Impressum");
            // Pops the modal stack, so the page expects to have been opened with PushModalAsync.
            await Navigation.PopModalAsync();
        }
	}
}
