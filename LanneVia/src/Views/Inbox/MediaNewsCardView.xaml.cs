/*
 * Shows media news items from the local database in a list, asking for a table update before each
 * load. UpdateList is the shared path: pull-to-refresh calls it with force set, and it rebinds the
 * list only when the loaded items differ from those last shown. Tapping an item opens a modal
 * detail page for it.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Xaml;
using LanneVia.Helpers;
using LanneVia.Data;

namespace LanneVia.Views.Inbox {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MediaNewsCardView : ContentView {
        private readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();
        private List<MediaNews> oldMediaNews;
        private List<MediaNews> mediaNews;

        public MediaNewsCardView() {
            InitializeComponent();
        }

        public async Task UpdateList(bool force = false) {
            await General.updateTableAsync(General.UpdateRequests.MediaNews, force);

            // grab new list frm database
            mediaNews = await App.dbConnectionManager.GetAllMediaNewsAsync();

            // On the first call oldMediaNews is null, so the list is always bound once; afterwards
            // SequenceEqual compares items pairwise using MediaNews equality.
            if (oldMediaNews == null || !oldMediaNews.SequenceEqual(mediaNews)) {
                // list has changed
                // display list
                mediaNewsListView.ItemsSource = mediaNews;
                oldMediaNews = mediaNews;
            }

            // log
            Logger.Debug("User opened Tab 'In den Medien'");
            General.TrackEvent("User opened Tab 'In den Medien'");

        }

        async void MediaNewsListView_Refreshing(object sender, EventArgs e) {
            await UpdateList(true);
            // Cleared only after the awaited update finishes, so the refresh indicator stays
            // visible while data reloads.
            mediaNewsListView.IsRefreshing = false;
        }

        void MediaNewsListView_ItemTapped(object sender, ItemTappedEventArgs e) {
            MediaNews selectedNews = (MediaNews)e.Item;
            ((ListView)sender).SelectedItem = null;

            Navigation.PushModalAsync(new MediaNewsPage(selectedNews));

            Logger.Debug("MediaNews item tapped");
        }

    }
}
