/*
 * Shows one media news item on a modal page with the navigation bar hidden, and closes that page
 * from a back image in its header. The constructor builds the grid rows and binds the item, or
 * closes the page when there is no item. The back handler closes the page only on its first tap.
 */
using LanneVia.Data;
using System;
using NLog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Inbox
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MediaNewsPage : ContentPage
    {
        private readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set on the first back tap and never cleared, so later taps skip the second PopModalAsync
        /// call.
        /// </summary>
        private bool backButtonClicked;

        public MediaNewsPage(MediaNews item)
        {
            this.InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // The top row matches the app-wide inbox tile height, and the second row grows to fit
            // its content.
            mediaNewsGrid.RowDefinitions.Add(new RowDefinition { Height = App.InboxTileHeight });
            mediaNewsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            if (item != null)
            {
                this.BindingContext = item;
                Logger.Debug("MediaNewsPage opened");
            }
            else
            {
                Logger.Debug("MediaNews item is null then close MediaNewsPage");
                // With no item there is nothing to bind, so the page asks to be removed from the
                // modal stack.
                Navigation.PopModalAsync();
            }
        }

        public async void OnHeaderBackImagePressed(object sender, EventArgs e)
        {
            Logger.Debug("Back button in header tapped");
            if (backButtonClicked == false)
            {
                Logger.Debug("Close MediaNewsPage");
                backButtonClicked = true;                
                await Navigation.PopModalAsync();
            }
        }
    }
}
