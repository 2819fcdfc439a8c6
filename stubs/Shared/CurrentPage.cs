// Part of the stand-ins in stubs/ (linked into Acr.UserDialogs and Plugin.Media): the page the user sees,
// on which the stand-ins show their dialogs through Xamarin.Forms, so the host puts them on its screen.
using System.Linq;
using Xamarin.Forms;

namespace LanneViaStubs
{
    internal static class CurrentPage
    {
        // The top of MainPage's modal stack, else of its navigation stack, else MainPage; null without an app.
        public static Page Get()
        {
            Page main = Application.Current?.MainPage;
            if (main == null)
                return null;
            Page page = main.Navigation.ModalStack.LastOrDefault()
                ?? main.Navigation.NavigationStack.LastOrDefault()
                ?? main;
            while (page is NavigationPage navigationPage && navigationPage.CurrentPage != null)
                page = navigationPage.CurrentPage;
            return page;
        }
    }
}
