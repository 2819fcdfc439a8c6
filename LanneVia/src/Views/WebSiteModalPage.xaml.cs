/*
 * Shows a web address in a full-screen page with its own title and no navigation bar, and closes
 * itself when the header back image is tapped.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebSiteModalPage : ContentPage
    {
        public WebSiteModalPage(string title, Uri url)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            web.Source = url;
            WebsiteTitle.Text = title;
        }

        public async void OnHeaderBackImageTapped(object sender, EventArgs e)
        {
            // An empty navigation stack leads to a modal pop; any other count pops the regular
            // navigation stack.
            if (Navigation.NavigationStack.Count == 0)
                await Navigation.PopModalAsync();
            else
                await Navigation.PopAsync();
        }
    }
}
