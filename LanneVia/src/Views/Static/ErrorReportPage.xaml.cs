/*
 * Collects a user's error report and uploads it together with the app's NLog log files. When the
 * page appears, CreateZipFile deletes earlier archives in the app data folder and zips the logs
 * folder into a new archive, whose path is kept in zipFilename. The three frequency buttons act as
 * one single-choice group: each restyles all three and sets errorFrequency. On send, the zip is
 * used if one was made, otherwise nlog.csv if it exists, otherwise an empty path. The report goes
 * to PostErrorReportAsync and the zip is deleted on success. The typed email address is saved to
 * Settings both when sending and when leaving through the back button.
 */
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanneVia.Helpers;
using NLog;
using Acr.UserDialogs;
using System.IO.Compression;
using Xamarin.Essentials;

namespace LanneVia.Views.Static
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorReportPage : ContentPage
    {
        /// <summary>
        /// Null until OnAppearing runs, and empty when no archive could be made.
        /// SendErrorReport_Clicked reads it both to pick the upload file and to decide whether a
        /// local zip should be deleted afterwards.
        /// </summary>
        private string zipFilename;
        /// <summary>
        /// Starts as "FirstTime", so a report sent without pressing any frequency button reports
        /// "FirstTime".
        /// </summary>
        private string errorFrequency = "FirstTime";
        public ErrorReportPage()
        {
            InitializeComponent();

            General.TrackEvent("Open ErrorReport Page");

            // The address saved from an earlier report or visit takes precedence over the
            // account's address. If both are blank, the field keeps whatever the XAML gives it.
            if (!string.IsNullOrWhiteSpace(Settings.CurrentUserEmailAddress))
            {
                EmailAddress.Text = Settings.CurrentUserEmailAddress;
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(Settings.CurrentUser.Email))
                {
                    EmailAddress.Text = Settings.CurrentUser.Email;
                }
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so each visit builds a fresh archive, and CreateZipFile
            // removes earlier zips first so they do not pile up.
            zipFilename = CreateZipFile();
        }

        public async void OnHeaderBackImagePressed(object sender, EventArgs e)
        {
            // Saves an edited address even when the user leaves without sending.
            if (Settings.CurrentUserEmailAddress != this.EmailAddress.Text)
            {
                Settings.CurrentUserEmailAddress = this.EmailAddress.Text;
            }

            await this.Navigation.PopModalAsync();
        }

        private void ErrorFirstTime_Clicked(object sender, EventArgs e)
        {
            // Each frequency handler marks its own button with the selected colors and the other
            // two with the unselected colors, so only one button looks chosen. It then records the
            // matching string for the upload.
            this.ErrorFirstTime.BackgroundColor = (Color)Application.Current.Resources["ButtonSelectedBackgroundColor"];
            this.ErrorFirstTime.TextColor = (Color)Application.Current.Resources["ButtonSelectedTextColor"];
            this.ErrorSomeTimes.BackgroundColor = (Color)Application.Current.Resources["ButtonNotSelectedBackgroundColor"];
            this.ErrorSomeTimes.TextColor = (Color)Application.Current.Resources["ButtonNotSelectedTextColor"];
            this.ErrorAlways.BackgroundColor = (Color)Application.Current.Resources["ButtonNotSelectedBackgroundColor"];
            this.ErrorAlways.TextColor = (Color)Application.Current.Resources["ButtonNotSelectedTextColor"];
            errorFrequency = "FirstTime";
        }
        private void ErrorSomeTimes_Clicked(object sender, EventArgs e)
        {
            this.ErrorSomeTimes.BackgroundColor = (Color)Application.Current.Resources["ButtonSelectedBackgroundColor"];
            this.ErrorSomeTimes.TextColor = (Color)Application.Current.Resources["ButtonSelectedTextColor"];
            this.ErrorFirstTime.BackgroundColor = (Color)Application.Current.Resources["ButtonNotSelectedBackgroundColor"];
            this.ErrorFirstTime.TextColor = (Color)Application.Current.Resources["ButtonNotSelectedTextColor"];
            this.ErrorAlways.BackgroundColor = (Color)Application.Current.Resources["ButtonNotSelectedBackgroundColor"];
            this.ErrorAlways.TextColor = (Color)Application.Current.Resources["ButtonNotSelectedTextColor"];
            errorFrequency = "SomeTimes";
        }

        private void ErrorAlways_Clicked(object sender, EventArgs e)
        {
            this.ErrorAlways.BackgroundColor = (Color)Application.Current.Resources["ButtonSelectedBackgroundColor"];
            this.ErrorAlways.TextColor = (Color)Application.Current.Resources["ButtonSelectedTextColor"];
            this.ErrorFirstTime.BackgroundColor = (Color)Application.Current.Resources["ButtonNotSelectedBackgroundColor"];
            this.ErrorFirstTime.TextColor = (Color)Application.Current.Resources["ButtonNotSelectedTextColor"];
            this.ErrorSomeTimes.BackgroundColor = (Color)Application.Current.Resources["ButtonNotSelectedBackgroundColor"];
            this.ErrorSomeTimes.TextColor = (Color)Application.Current.Resources["ButtonNotSelectedTextColor"];
            errorFrequency = "Always";
        }

        private async void SendErrorReport_Clicked(object sender, EventArgs e)
        {
            IsBusy = true;
            UserDialogs.Instance.ShowLoading("Fehlerbericht wird gesendet...");

            string reportFilePath;
            // No archive exists because logging is off, the logs folder is missing or empty, or
            // zipping failed. The raw log file is tried instead.
            if (string.IsNullOrEmpty(zipFilename))
            {
                // Creating the zip file failed before, use the log file itself
                string folderPath;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    // On iOS the logs sit under Library/logs, one level above
                    // LocalApplicationData, which is the same place CreateZipFile looks.
                    folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "..", "Library", "logs");
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "logs");
                }
                else
                {
                    throw new Exception("Could not show log: Platform undefined.");
                }

                // An empty reportFilePath still lets the report be posted with its text, frequency
                // and address, just without an attachment.
                if (Directory.Exists(folderPath))
                {
                    reportFilePath = Path.Combine(folderPath, "nlog.csv");
                    if (!File.Exists(reportFilePath))
                    {
                        reportFilePath = string.Empty;
                    }
                }
                else
                {
                    reportFilePath = string.Empty;
                }
            }
            else
            {
                // Createing the zip file was successfull, use that file
                reportFilePath = zipFilename;
            }

            bool reportCreated = await App.dbConnectionManager.PostErrorReportAsync(this.ErrorDetails.Text, this.errorFrequency, reportFilePath, this.EmailAddress.Text);
            // Only an archive made by this page is deleted. The fallback nlog.csv is never removed
            // here, so the live log stays intact.
            if (reportCreated == true & !string.IsNullOrEmpty(zipFilename))
            {
                // Sending the Error report worked, delete the local zip
                try
                {
                    File.Delete(zipFilename);
                }
                catch (Exception deleteFileException)
                {
                    General.TrackException("Error deleting log zip '" + zipFilename + "'", deleteFileException);
                }
            }

            // Saved whether or not the upload worked, so a retry starts with the same address.
            if (Settings.CurrentUserEmailAddress != this.EmailAddress.Text)
            {
                Settings.CurrentUserEmailAddress = this.EmailAddress.Text;
            }

            UserDialogs.Instance.HideLoading();

            // On success the modal closes. On failure the page stays open with its inputs so the
            // user can try again.
            if (reportCreated == true)
            {
                General.TrackEvent("New Error report created and sent");
                await UserDialogs.Instance.AlertAsync("Vielen Dank für deinen Bericht!", "Bericht wurde gespeichert");
                await this.Navigation.PopModalAsync();
            }
            else
            {
                await UserDialogs.Instance.AlertAsync("Dein Bericht konnte leider nicht gespeichert werden. Bitte prüfe deine Internetverbindung und probiere es erneut.", "Fehler beim Speichern");
            }
        }

        /// <summary>
        /// Returns the path of a new archive of the logs folder, or an empty string when logging is
        /// disabled, the logs folder is missing, it holds no .csv files, or QuickZip returns false.
        /// Unsupported platforms throw instead.
        /// </summary>
        public static string CreateZipFile()
        {
            string filepath;
            if (NLog.LogManager.IsLoggingEnabled())
            {
                string folderPath;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "..", "Library");
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    folderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                }
                else
                {
                    throw new Exception("Could not show log: Platform undefined.");
                }

                // Delete old zip files to save space
                try
                {
                    // Errors here are only tracked, not rethrown, so a missing folder or a locked
                    // old zip does not stop a new archive from being attempted.
                    foreach (string zipfile in Directory.GetFiles(folderPath, "*.zip"))
                    {
                        File.Delete(zipfile);
                    }
                }
                catch (Exception deleteFileException)
                {
                    General.TrackException("Error deleting old zip files", deleteFileException);
                }

                string logFolder = Path.Combine(folderPath, "logs");
                // The archive is named after the local time to the second and placed in folderPath
                // next to logs, not inside it. That keeps it out of the zipped folder and lets the
                // cleanup loop find it on the next call.
                if (Directory.Exists(logFolder))
                {
                    // Create a new zip file
                    filepath = folderPath + "/" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".zip";

                    // Only the presence of .csv files is checked. QuickZip is handed the whole
                    // folder, and its false result is turned into an empty path.
                    if (Directory.GetFiles(logFolder, "*.csv").Length > 0)
                    {
                        if (General.QuickZip(logFolder, filepath) == false)
                        {
                            // Failed to create the zip
                            filepath = string.Empty;
                        }
                    }
                    else
                    {
                        // No log files to upload
                        filepath = string.Empty;
                    }
                }
                else
                {
                    filepath = string.Empty;
                }
            }
            else
            {
                // Logging is disabled, no logs available to upload
                filepath = string.Empty;
            }

            // Callers treat an empty string as "no archive" and fall back to the raw log, as
            // SendErrorReport_Clicked does.
            return filepath;
        }
    }
}
