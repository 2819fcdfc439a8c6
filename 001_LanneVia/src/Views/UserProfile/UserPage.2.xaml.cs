using Xamarin.Forms;
using System;
using Plugin.Settings.Abstractions;
using Plugin.Settings;
using LanneVia.Helpers;
using LanneVia.Data;
using Xamarin.Essentials;
using Acr.UserDialogs;
using LanneVia.Views.Quiz;
using ModernHttpClient;
using Plugin.DeviceInfo;
using Newtonsoft.Json;
using Plugin.Contacts;
using Plugin.Contacts.Abstractions;
using Plugin.StoreReview;
using FFImageLoading;
using FFImageLoading.Forms;

namespace LanneVia.Views.UserProfile
{
    public partial class UserPage : ContentPage
    {
        /// <summary>
        /// Async void because it is an event handler; exceptions from the link fetch or share are
        /// not caught here.
        /// </summary>
        private async void InviteViaWhatsappButton_Clicked(object sender, EventArgs e)
        {
            // Logged before the share opens, so it counts started invitations, not completed ones.
            General.TrackEvent("Invitation via WhatsApp started");

            string downloadLink = await ConfigValues.DownloadLink();
            // On iPad the share sheet is a popover and needs an anchor; a zero-size rectangle at
            // (0, 20) places it near the top edge. Other platforms and phones pass
            // Rectangle.Empty, so no anchor is used.
            await Share.RequestAsync(new ShareTextRequest
            {
                Title = "LanneVia Voting App",
                Text = "Hallo," + Environment.NewLine + "schau dir doch mal die kostenlose LanneVia Fußball-App an. Würde mich freuen dich dort zu treffen!",
                Uri = downloadLink,
                PresentationSourceBounds = Device.RuntimePlatform == "iOS" && Device.Idiom == TargetIdiom.Tablet ? new System.Drawing.Rectangle(0, 20, 0, 0) : System.Drawing.Rectangle.Empty
            });
        }
    }
}
