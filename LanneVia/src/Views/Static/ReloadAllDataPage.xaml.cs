/*
 * Shows a modal page that refreshes all data behind a blocking loading dialog and then closes
 * itself; tapping the header back image closes it without refreshing.
 */
using Acr.UserDialogs;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;




namespace LanneVia.Views.Static
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReloadAllDataPage : ContentPage
    {
        private readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();

        public ReloadAllDataPage()
        {
            InitializeComponent();
        }

        public async void OnHeaderBackImageTappedAsync(Object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        public async void LoadDataClickedAsync(Object sender, EventArgs e)
        {
            Logger.Debug("Refresh all data now.");

            UserDialogs.Instance.ShowLoading("Alle Daten werden aktualisiert...");
            // The loading dialog is hidden and the page popped only after this await completes, so
            // the user cannot act while the update runs.
            await Helpers.General.updateTablesSilentAsync(true);
            UserDialogs.Instance.HideLoading();

            Logger.Debug("Finished loading all data.");

            await Navigation.PopModalAsync();
        }
    }
}
