/*
 * Shows the latest-news view and keeps it current: it reloads and stamps the last-opened time in
 * Settings both on appearing and whenever a message named from UpdateRequests.News plus "-Updated"
 * arrives. On iOS it moves content below the top safe-area inset. Closing, from the header image
 * or the hardware back button, unsubscribes and pops the modal, and on disappearing a RootPage
 * left alone on the main navigation stack is asked to refresh.
 */
using LanneVia.Helpers;
using static LanneVia.Helpers.General;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NLog;
using Application = Xamarin.Forms.Application;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace LanneVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsPage : ContentPage
    {
        private readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set on the first close request so repeated taps cannot pop the modal twice.
        /// </summary>
        private bool backButtonClicked = false;

        public NewsPage()
        {
            InitializeComponent();
            SetInset();

            // This subscription stays active until OnHeaderBackImagePressed removes it with the
            // same message key.
            MessagingCenter.Subscribe<object>(this, UpdateRequests.News.ToString() + "-Updated", ItemsUpdated);
        }

        private void ItemsUpdated(object obj)
        {
            latestNewsView.UpdateDataAsync(false);
            Settings.NewsLastOpenedNewsPage = DateTime.UtcNow;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            latestNewsView.UpdateDataAsync(false);
            Settings.NewsLastOpenedNewsPage = DateTime.UtcNow;
            SetInset();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (Application.Current.MainPage is NavigationPage navPage && navPage.Navigation.NavigationStack.Count == 1)
            {
                // New Page opened from this navigation page is no longer on the stack
                // it is safe to refresh the current navigation page
                if (navPage.Navigation.NavigationStack[0] is RootPage rootPage)
                {
                    rootPage.RefreshOnAppearing();
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            OnHeaderBackImagePressed(this, null);
            // Returning true consumes the hardware back press, so closing goes through the same
            // unsubscribe-and-pop path as the header image.
            return true;
        }

        private void SetInset()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // The inset is cached in Settings and read from the page only while its top is
                // still zero.
                if (Settings.IOSInset.Top == 0)
                {
                    Settings.IOSInset = this.On<iOS>().SafeAreaInsets();
                }

                // With no top inset the background image is pulled up 20 units; otherwise the grid
                // is padded by the inset, e.g. a top of 44 gives 44 units of top padding.
                if (Settings.IOSInset.Top == 0)
                {
                    bgrImage.Margin = new Thickness(0, -20, 0, 0);
                }
                else
                {
                    mainGrid.Padding = new Thickness(0, Settings.IOSInset.Top, 0, 0);
                }
            }
        }

        public async void OnHeaderBackImagePressed(object sender, EventArgs e)
        {
            if (!backButtonClicked)
            {
                backButtonClicked = true;
                Logger.Debug("Close NewsPage.");
                // Unsubscribe from notifications while this view is closed
                MessagingCenter.Unsubscribe<object>(this, UpdateRequests.News.ToString() + "-Updated");
                // The flag is never reset, so this page instance closes only once.
                await Navigation.PopModalAsync();
            }
        }
    }
}
