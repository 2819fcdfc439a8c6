/*
 * Opens a sponsor's web page in the device browser when the sponsor view is tapped. The link
 * arrives as the tap gesture's parameter, and empty or non-absolute values are logged and ignored.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ILogger = NLog.ILogger;
using LogManager = NLog.LogManager;

namespace LanneVia.Views.Quiz
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuizRankingSponsorItemTemplate : ContentView
    {
        private readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public QuizRankingSponsorItemTemplate()
        {
            InitializeComponent();
        }
        async void Sponsor_TappedAsync(object sender, EventArgs e)
        {
            Logger.Debug("Show Sponsor");
            // The parameter must be a string or null, because any other type makes this cast
            // throw; a missing parameter reaches the empty check below.
            var uri = (string)((TappedEventArgs)e).Parameter;

            if (String.IsNullOrEmpty(uri))
            {
                Logger.Debug("Could not find SponsorHeaderLink. Nothing to do.");
                return;
            }

            if (!String.IsNullOrEmpty(uri))
            {
                Logger.Debug($"Opening WebPage of current SponsorHeaderLink '{uri}'.");
                // A string that is not an absolute URI cannot be opened.
                if (!Uri.TryCreate(uri, UriKind.Absolute, out var target))
                {
                    Logger.Debug($"SponsorHeaderLink '{uri}' is not an absolute URI. Nothing to do.");
                    return;
                }
                // SystemPreferred lets Xamarin.Essentials pick the platform's preferred browser
                // presentation, which may be in-app, over an external browser.
                await Browser.OpenAsync(target, BrowserLaunchMode.SystemPreferred);
            }
        }
    }
}
