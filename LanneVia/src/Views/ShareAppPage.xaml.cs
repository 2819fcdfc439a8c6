/*
 * Shows a page with its navigation bar hidden, and on iOS offsets its top edge using the stored
 * safe-area inset. Its button hands off to NavigationService.OpenShareApp, and its header back tap
 * closes the page from the modal or the regular stack.
 */
using LanneVia.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using Xamarin.Essentials;
using LanneVia.ViewModels;
using Plugin.Media;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using Plugin.Media.Abstractions;
using FFImageLoading;
using FFImageLoading.Work;
using Color = Xamarin.Forms.Color;
using NLog;

namespace LanneVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShareAppPage : ContentPage
    {
        private static readonly NLog.ILogger Logger = LogManager.GetCurrentClassLogger();

        private int countOnAppearing = 0;

        public ShareAppPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);


            if(Device.RuntimePlatform == "iOS")
            {
                // A nonzero stored top inset pads the whole grid down by that amount; otherwise
                // only the background image is pulled up 20 units.
                if(Settings.IOSInset.Top != 0)
                {
                    mainGrid.Padding = new Thickness(0, Settings.IOSInset.Top, 0, 0);
                }
                else
                {
                    bgrImage.Margin = new Thickness(0, -20, 0, 0);
                }
            }
        }

        #region --Command Events--

        private async void Button_Clicked(object sender, EventArgs e)
        {
            await NavigationService.OpenShareApp();
        }

        #endregion --Command Events--

        public async void OnHeaderBackImageTapped(object sender, EventArgs e)
        {

            // With an empty navigation stack there is nothing to pop there, so the modal stack is
            // popped instead.
            if (Navigation.NavigationStack.Count == 0)
            {
                await Navigation.PopModalAsync();
            }
            else
            {
                await Navigation.PopAsync();
            }
        }
    }
}
