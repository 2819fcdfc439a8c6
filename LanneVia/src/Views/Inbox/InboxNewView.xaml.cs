/*
 * Shows the inbox header (user picture, profile hint, bell icon) and hands taps and list
 * selections to an InboxViewModel that it creates as its own binding context. Most handlers share
 * the isEnabled flag: each clears it, awaits navigation or view-model work, then sets it again, so
 * a second tap that arrives while one is pending does nothing. ShowHeader runs from the
 * constructor and can be called again to refresh the header. The layout handler records where the
 * top questions block sits for the tutorial and broadcasts a message.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanneVia.ViewModels;
using System;

namespace LanneVia.Views.Inbox
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InboxNewView : ContentView
    {
        readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared busy guard across the tap and selection handlers; true means no handler is
        /// awaiting at the moment.
        /// </summary>
        bool isEnabled = true;

        public InboxNewView()
        {
            InitializeComponent();
            // Handlers below cast BindingContext to InboxViewModel, so a context of another type
            // would make those casts throw.
            BindingContext = new InboxViewModel();
            // Runs after InitializeComponent because it writes to named XAML controls that only
            // exist once the layout is loaded.
            ShowHeader(Helpers.Settings.CurrentUser);
        }

        public void ShowHeader(Data.User u)
        {
            try
            {
                // Both a missing user and an empty Picture fall back to the bundled default icon.
                if (u is null)
                    HeaderUserImage.Source = "fusericon.png";
                else if (string.IsNullOrEmpty(u.Picture))
                    HeaderUserImage.Source = "fusericon.png";
                else
                    HeaderUserImage.Source = u.Picture;

                // The hint appears only if the user has never opened their own profile and this is
                // not the first start: with AppStartCounter 1 it stays hidden, and with 2 it
                // shows.
                HasNotOpenedOwnProfileImage.IsVisible = Helpers.Settings.HasOpenedHisOwnUserProfile == false && Helpers.Settings.AppStartCounter > 1;

                // Called inside the try so a failure while setting the bell is tracked like the
                // other header errors.
                UpdateBell();
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the header may be left partly updated.
                Helpers.General.TrackException("Error showing header", ex);
            }
        }

        public void UpdateBell()
        {
            // Reads the stored file name on each call, so callers refresh the bell after changing
            // the setting.
            bell.Source = Helpers.Settings.BellIconFilename;
        }

        public async void OnHeaderUserImagePressed(object sender, EventArgs e)
        {
            Logger.Debug("OnHeaderUserImagePressed");

            if (isEnabled)
            {
                // Cleared before the await so repeated taps during navigation are dropped, not
                // queued.
                isEnabled = false;
                await Helpers.NavigationService.OnHeaderUserImagePressed(sender, e);
                isEnabled = true;
            }
        }

        async void Bell_Tapped(object sender, System.EventArgs e)
        {
            Logger.Debug("Bell_Tapped");

            if (isEnabled)
            {
                isEnabled = false;
                await Navigation.PushModalAsync(new NewsPage(), true);
                // Runs after the modal push finishes and stores the BellIcon resource as the new
                // bell setting; the "as" cast gives null if that resource is not a string.
                Helpers.Settings.BellIconFilename = Application.Current.Resources["BellIcon"] as string;
                isEnabled = true;
            }
        }

        async void Banner_Tapped(object sender, System.EventArgs e)
        {
            Logger.Debug("Banner_Tapped");

            if (isEnabled)
            {
                isEnabled = false;
                await ((InboxViewModel)BindingContext).OnBannerTapped(sender, e);
                isEnabled = true;
            }
        }

        async void Highlights_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.Debug("Highlights_SelectionChanged");

            if (isEnabled)
            {
                isEnabled = false;
                await ((InboxViewModel)BindingContext).OnHighlightTapped(sender, e);
                isEnabled = true;
            }
        }

        async void Highlight_Tapped(object sender, System.EventArgs e)
        {
            Logger.Debug("Highlights_SelectionChanged");

            if (isEnabled)
            {
                isEnabled = false;
                await ((InboxViewModel)BindingContext).OnHighlightTapped(sender, e);
                isEnabled = true;
            }
        }

        async void Banners_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.Debug("Banners_SelectionChanged");

            if (isEnabled)
            {
                isEnabled = false;
                await ((InboxViewModel)BindingContext).OnBannerTapped(sender, e);
                isEnabled = true;
            }
        }

        async void Quizes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.Debug("Quizes_SelectionChanged");

            if (isEnabled)
            {
                isEnabled = false;
                await ((InboxViewModel)BindingContext).OnBannerTapped(sender, e);
                isEnabled = true;
            }
        }

        async void Quiz_Tapped(object sender, System.EventArgs e)
        {
            Logger.Debug("Quiz_Tapped");

            if (isEnabled)
            {
                isEnabled = false;
                await ((InboxViewModel)BindingContext).OnQuizTapped(sender, e);
                isEnabled = true;
            }
        }

        async void TopQuestions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.Debug("TopQuestions_SelectionChanged");

            if (isEnabled)
            {
                isEnabled = false;
                await ((InboxViewModel)BindingContext).OnTopQuestionTapped(sender, e);
                isEnabled = true;
            }
        }

        async void RestQuestions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.Debug("RestQuestions_SelectionChanged");

            if (isEnabled)
            {
                isEnabled = false;
                await ((InboxViewModel)BindingContext).OnRestQuestionTapped(sender, e);
                isEnabled = true;
            }
        }

        async void CommunityNews_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.Debug("CommunityNews_SelectionChanged");

            if (isEnabled)
            {
                isEnabled = false;
                await ((InboxViewModel)BindingContext).OnCommunityNewsTapped(sender, e);
                isEnabled = true;
            }
        }

        void topQuestionsStackLayout_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only changes to Y matter here, and only until the tutorial is completed.
            if (e.PropertyName == StackLayout.YProperty.PropertyName && Helpers.Settings.TutorialCompleted == false)
            {
                // Adds the top safe-area inset to the layout Y, e.g. Y 120 plus inset 44 stores
                // 164.
                Helpers.Settings.TopQuestionsY = ((StackLayout)sender).Y + Helpers.Settings.IOSInset.Top;
                // The collection argument is null, so the message serves only as a signal that the
                // stored position changed.
                MessagingCenter.Send<object, System.Collections.ObjectModel.ObservableCollection<Data.Questions>>(Application.Current, "TopQuestionsUpdated", null);
            }
        }

        async void Answers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.Debug("Answers_SelectionChanged");

            if (isEnabled)
            {
                isEnabled = false;
                // Answer selections go through OnHighlightTapped, the same view-model path the
                // highlight list uses.
                await ((InboxViewModel)BindingContext).OnHighlightTapped(sender, e);
                isEnabled = true;
            }
        }
    }
}
