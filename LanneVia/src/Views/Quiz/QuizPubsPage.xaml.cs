/*
 * Shows quiz pubs grouped by city. Each time the page appears, it refreshes the quiz-pub table,
 * reads every pub and splits the list into per-city groups that become the grouped source of
 * allPubs. A new group starts only when the city changes, so pubs must arrive sorted by city, or
 * one city shows up in several groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanneVia.Data;
using LanneVia.Helpers;
using LanneVia.ViewModels;
using NLog;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Quiz
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuizPubsPage : ContentPage
    {
        public QuizPubsPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await General.updateTableAsync(General.UpdateRequests.QuizPubs, false);

            var pubs = await App.dbConnectionManager.GetAllQuizPubsAsync();

            // With no pubs, the list keeps its previous source.
            if (pubs.Count > 0)
            {
                var currentCity = pubs.FirstOrDefault().City;
                var pubList = new QuizPubList();
                var pubGroups = new List<QuizPubList>();

                foreach (QuizPubs pub in pubs)
                {
                    // For example, cities A, A, B give a group A with 2 pubs, then a group B with
                    // 1 pub.
                    if (pub.City != currentCity)
                    {
                        pubList.Heading = currentCity;

                        if (pubList.Count > 0) {
                            pubGroups.Add(pubList);
                        }
                        pubList = new QuizPubList();
                        currentCity = pub.City;
                    }
                    pubList.Add(pub);
                }

                // The loop never closes the last group, so it is added here.
                pubList.Heading = currentCity;

                if (pubList.Count > 0) {
                    pubGroups.Add(pubList);
                }

                allPubs.ItemsSource = pubGroups;
            }
        }

        private async void ProposePub_Clicked(object sender, EventArgs e)
        {
            await Xamarin.Essentials.Launcher.OpenAsync(new Uri("https://pubquiz.example/deine-frage/"));
        }

        public async void OnHeaderBackImageTapped(object sender, EventArgs e)
        {
            // This replaces the back button of the navigation bar, which the constructor hides.
            await Navigation.PopAsync();
        }
    }
}
