using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PushPage : ContentPage
    {
        private bool isFirstAppearing = true; // Define a field to track the initial appearance

        public PushPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

           
        }

        protected override void OnAppearing()
        {
            // Only later appearances reset navigation; the first showing leaves the stacks
            // untouched.
            if (!isFirstAppearing)
            {
                // Ensure navigation actions are performed on the main thread
                Device.InvokeOnMainThreadAsync(async () =>
                {
                    // Close all modals if any are present
                    while (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                    {
                        // Modals are popped one at a time, without animation, until none remain,
                        // and only then is the navigation stack unwound.
                        await Application.Current.MainPage.Navigation.PopModalAsync(false);
                    }

                    // Navigate back to the first page (RootPage)
                    await Application.Current.MainPage.Navigation.PopToRootAsync(false);
                });
            }

            isFirstAppearing = false; // Update the flag after the first appearance
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing(); // Call the base method first

            // Ensure the pages are only modified when this view disappears
            if (Application.Current.MainPage is NavigationPage rootNavigationPage && rootNavigationPage.Navigation.NavigationStack.Count == 1)
            {
                // A refresh is requested only when the navigation stack holds a single page and
                // that page is a RootPage.
                if (rootNavigationPage.Navigation.NavigationStack[0] is RootPage rootPage)
                {
                    rootPage.RefreshOnAppearing();
                }
            }
        }
    }
}
