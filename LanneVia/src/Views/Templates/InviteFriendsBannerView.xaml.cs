/*
 * Shows a banner whose tap logs an event, awaits an invitation link, builds a German invitation
 * text naming the current user, and opens the system share sheet with that text and link.
 */
using LanneVia.Data;
using LanneVia.Helpers;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace LanneVia.Views.Templates
{
    public partial class InviteFriendsBannerView : ContentView
    {
        public InviteFriendsBannerView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens the share dialog for the invitation of friends
        /// </summary>
        async void OnInviteFriendsTapped(System.Object sender, System.EventArgs e)
        {
            General.TrackEvent("Invitation via WhatsApp started");
            // The link is awaited before the sheet opens, so the sheet only appears once the link
            // has been obtained.
            string inviteLink = await ConfigValues.DownloadLink();
            var userName = Settings.CurrentUser.DisplayName;
            // The link is passed separately as Uri, not inside this text; the user's display name
            // appears in single quotes.
            string inviteMessage = "Hallo," + Environment.NewLine +
                              "schau dir doch mal die kostenlose LanneVia Fußball-App an. Würde mich freuen dich dort zu treffen! " + $"Ich bin dort als '{userName}' angemeldet.";
            // On iOS tablets the sheet is anchored to a zero-size rectangle at (0, 20); every
            // other platform or idiom passes Rectangle.Empty.
            await Xamarin.Essentials.Share.RequestAsync(new ShareTextRequest
            {
                Title = "LanneVia Voting App",
                Text = inviteMessage,
                Uri = inviteLink,
                PresentationSourceBounds = Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Tablet
                                               ? new System.Drawing.Rectangle(0, 20, 0, 0)
                                               : System.Drawing.Rectangle.Empty
            });
        }
    }
}
