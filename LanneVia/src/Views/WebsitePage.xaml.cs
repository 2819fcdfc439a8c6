/*
 * Shows a web address in a web view under a caption with the navigation bar hidden, and its back
 * control leaves by popping either the modal stack or the regular navigation stack.
 */
namespace LanneVia.Views
{
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebsitePage : ContentPage
    {

        public WebsitePage(string pageTitle, Uri url)
        {
            InitializeComponent();
            SetData(pageTitle, url);
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Public, so the same page can be pointed at another address and caption after
        /// construction.
        /// </summary>
        public void SetData(string pageTitle, Uri url)
        {
            WebsiteTitle.Text = pageTitle;
            web.Source = url;
        }

        public async void OnHeaderBackImageTapped(object sender, EventArgs e)
        {
            // An empty navigation stack is taken to mean the page was shown modally, so the modal
            // stack is popped instead.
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
