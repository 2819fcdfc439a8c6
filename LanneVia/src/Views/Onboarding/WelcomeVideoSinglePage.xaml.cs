/*
 * Plays an onboarding video and moves the parent carousel on when it ends, by polling the video's
 * status every 100 ms instead of reacting to an event. The constructor and SetVideoStatus(true)
 * both start the poll through StartTimer, whose flag stops a second timer from running beside the
 * first. The poll keeps going until playback has begun and then stopped. It slides to the next
 * page only if under 200 ms remain. The skip tap pauses the video and asks the carousel to refresh
 * and slide.
 */
using System;
using LanneVia.Helpers;
using FormsVideoLibrary;
using NLog;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace LanneVia.Views.Onboarding
{
    public partial class WelcomeVideoSinglePage : ContentPage
    {
        /// <summary>
        /// Set to true on the first poll that sees Playing and never reset, so a later stop can be
        /// told apart from a video that has not begun.
        /// </summary>
        bool videoHasStarted;
        readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set when a timer is scheduled and cleared on each path where the callback returns false,
        /// so StartTimer can schedule a new one afterwards.
        /// </summary>
        bool timerIsRunning;

        public WelcomeVideoSinglePage()
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            StartTimer();
            General.TrackEvent("Welcome Video Initialized during onboarding.");
        }

        void StartTimer()
        {
            if (!timerIsRunning)
            {
                Logger.Debug("Starting Timer on Welcome Video Page");
                // Device.StartTimer calls the callback again each interval for as long as it
                // returns true.
                Device.StartTimer(TimeSpan.FromMilliseconds(100), CheckWhetherVideoIsFinished);
                timerIsRunning = true;
            }
            else
            {
                Logger.Debug("Timer on Welcome Video Page is already running. Do not activate twice.");
            }
        }

        bool CheckWhetherVideoIsFinished()
        {
            Logger.Debug($"{DateTime.Now.ToString("o")} : Videostatus: {WelcomeVideo.Status}. Time to end: {WelcomeVideo.TimeToEnd}.");
            if (WelcomeVideo.Status == VideoStatus.Playing)
            {
                if (!videoHasStarted)
                {
                    videoHasStarted = true;
                    Logger.Debug("Video has started.");
                    General.TrackEvent("Welcome Video started playing during onboarding.");
                }

                return true; // Start timer again.
            }
            else // video has stopped playing or could not start playing.
            {
                if (videoHasStarted) // video has started. We can now navigate to next page if it is finished.
                {
                    // Example: a video that stopped with 150 ms left counts as finished, while one
                    // paused with 5 s left falls through and ends polling below.
                    if (WelcomeVideo.TimeToEnd.TotalMilliseconds < 200) // close enough to the end
                    {
                        Logger.Debug($"Video is finished. Show next page. [{DateTime.Now.ToString("O")}]");
                        WelcomeVideo.Stop();
                        General.TrackEvent("Finished Video during onboarding. Move to next page.");
                        timerIsRunning = false;
                        ((OnboardingCarouselPage)Parent).SlideToNextPage();
                        return false; // do not start timer again
                    }
                }
                                
                if (!videoHasStarted) // we have not started playback yet since app started with this page.
                {
                    Logger.Debug("Video did not start yet.");
                    return true; // Start timer again.
                }
                else // We have started the video and the condition to show the next page has not been met. We might be stopped.
                {
                    // Polling ends here after a pause, and SetVideoStatus(true) later restarts it
                    // through StartTimer.
                    timerIsRunning = false;
                    return false;
                }
            }
        }

        public void SetVideoStatus(bool playVideo)
        {
            if (playVideo)
            {
                // Returning early skips a second Play call and leaves the timer state as it is.
                if (IsVideoPlaying())
                {
                    Logger.Debug("Video is already playing, no need to update video status.");
                    return;
                }

                Logger.Debug($"Set video status to playing.");
                WelcomeVideo.Play();
                StartTimer();
            }
            else
            {
                Logger.Debug($"Pausing Welcome Video.");
                WelcomeVideo.Pause();
            }
        }

        public bool IsVideoPlaying()
        {
            return WelcomeVideo.Status == VideoStatus.Playing;
        }

        async void SkipVideo_TappedAsync(object sender, EventArgs e)
        {
            Logger.Debug("Skip Video.");
            General.TrackEvent("Video skiped by button before finished playing during onboarding.");
            SetVideoStatus(false);
            // Parent must be the OnboardingCarouselPage hosting this page, or the cast throws.
            await ((OnboardingCarouselPage)Parent).RefreshCarouselPagesList(slideToNextPage: true);
        }
    }
}
