/*
 * Holds the busy state and the refresh command behind a pull-to-refresh view of quiz data. When
 * the command runs, it sets IsBusy, resets the quiz rankings and quiz rounds retrieval timestamps
 * to Settings.MinDate, awaits General.updateTablesSilentAsync, and then messages the ranking page
 * before clearing IsBusy. Each change to IsBusy is reported through PropertyChanged, so a bound
 * refresh control can show and hide its spinner.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using NLog;
using Xamarin.Forms;

namespace LanneVia.Helpers
{
    public class PullToRefreshQuiz : System.ComponentModel.INotifyPropertyChanged
    {
        private readonly NLog.ILogger Logger = LogManager.GetCurrentClassLogger();
        public PullToRefreshQuiz()
        {
        }
        private bool isBusy;

        /// <summary>
        /// Gets or sets a value indicating whether this refresh layout is refreshing.
        /// </summary>
        public bool IsBusy
        {
            get { return isBusy; }

            set
            {
                // Returning on an unchanged value means PropertyChanged is raised only on a real
                // transition, so bound views are not notified twice.
                if (isBusy == value)
                    return;

                isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        private ICommand refreshCommand;

        /// <summary>
        /// Gets the refresh command.
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                // The command is created on the first get and then cached, so every binding shares
                // one instance.
                return refreshCommand ?? (refreshCommand = new Command(async () => {
                                                                await ExecuteRefreshCommand(); 
                                                            }));
            }
        }

        private async Task ExecuteRefreshCommand()
        {
            Logger.Debug("Starting PullToRefresh Quiz");
            General.TrackEvent("Starting PullToRefresh Quiz");
            IsBusy = true;

            // Both timestamps are reset before the update is awaited, so that call sees them as
            // MinDate.
            Settings.LastRetrievalQuizRankings = Settings.MinDate;
            Settings.LastRetrievalQuizRounds = Settings.MinDate;
            await General.updateTablesSilentAsync(false);

            Logger.Debug("Send Message to refresh QuizRankingpage.");
            // This is sent only after the awaited update has finished, and Application.Current is
            // cast to App, so the running application must be an App.
            MessagingCenter.Send<App>((App)Application.Current, "Update QuizRankingPage");
            IsBusy = false;
            Logger.Debug("End PullToRefresh Quiz");
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a subscriber that detaches after the null
            // check cannot make the invoke hit null.
            System.ComponentModel.PropertyChangedEventHandler eventHandler = PropertyChanged;
            if (eventHandler != null)
            {
                eventHandler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
