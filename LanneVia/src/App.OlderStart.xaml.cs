/*
 * Sets up the app when it is constructed and logs its lifecycle events. The constructor starts
 * analytics and crash reporting, loads the XAML, and creates the shared database connection
 * manager for a file under local application data. It then starts push notifications for the
 * logged-in user and shows a welcome page inside a navigation page. The lifecycle overrides only
 * log, and OnStart also logs the database path that the platform service reports.
 */
using NLog;
using NLog.Config;
using System;
using Xamarin.Forms;
using LanneVia.Views;
using LanneVia.Helpers;
using System.IO;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Acr.UserDialogs;
using Plugin.Connectivity;
using Xamarin.Essentials;

namespace LanneVia
{
    public partial class App : Application
    {
        #region Variables
        static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static so pages can reach it as App.dbConnectionManager; it is assigned only in the
        /// constructor, so it stays null until an App has been built.
        /// </summary>
        public static DbConnectionManager dbConnectionManager;
        #endregion

        #region Constructor
        public App(string pushConnectionString, string ncHubName)
        {
            Logger.Debug("App Construktor");
            //Essential settings for the app
            AppCenter.Start("android={ANDROID_APP_SECRET};ios={IOS_APP_SECRET}", typeof(Analytics), typeof(Crashes));
            InitializeComponent();
            // The database file lives under LocalApplicationData in a "LanneVia" subfolder, for
            // example ".../LanneVia/fanqdb.db3".
            dbConnectionManager = new DbConnectionManager(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LanneVia", "fanqdb.db3"));
            //Push notifications
            MyPush.Init(pushConnectionString, ncHubName, Settings.LoggedInUserId);
            //Main Page
            MainPage = new NavigationPage(new WelcomeSlidess());
        }
        #endregion
        #region Methods
        public void CheckForFirstExecution()
        {
        }
        #endregion

        #region Overrides
        protected override void OnStart()
        {
            Logger.Debug("OnStart");
            // Resolves the platform's DbInterface implementation through the DependencyService;
            // the returned path is only logged and is not compared with the path given to
            // DbConnectionManager.
            var check = DependencyService.Get<DbInterface>().GetDataPath();
            Logger.Debug($"DB path: {check}");
        }

        protected override void OnSleep()
        {
            Logger.Debug("OnSleep");
        }

        protected override void OnResume()
        {
            Logger.Debug("OnResume");
        }
        #endregion
    }
}
