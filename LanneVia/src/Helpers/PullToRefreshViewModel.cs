/*
 * Backs a general pull-to-refresh view with a bindable IsBusy flag and a lazily created refresh
 * command. When the command runs, it sets IsBusy, resets the retrieval timestamps for questions,
 * news, quiz rounds and config values to Settings.MinDate, awaits
 * General.updateTablesSilentAsync(false), and then clears IsBusy. It sends no message after the
 * update, and PropertyChanged carries the IsBusy changes to the bound control.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using NLog;
using Xamarin;
using Xamarin.Forms;

namespace LanneVia.Helpers
{
    public class PullToRefreshViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        NLog.ILogger Logger = LogManager.GetCurrentClassLogger();
        public PullToRefreshViewModel()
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
                // Returning on an unchanged value keeps PropertyChanged from firing when the busy
                // state did not change.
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
                // The cached command means repeated reads of RefreshCommand return the same
                // instance to every binding.
                return refreshCommand ?? (refreshCommand = new Command(async () => {
                                                                await ExecuteRefreshCommand(); 
                                                            }));
            }
        }

        private async Task ExecuteRefreshCommand()
        {
            General.TrackEvent("Starting PullToRefresh");
            IsBusy = true;

            // All four timestamps are reset before the awaited update, so that call sees every one
            // of them as MinDate.
            Settings.LastRetrievalQuestions = Settings.MinDate;
            Settings.LastRetrievalNews = Settings.MinDate;
            Settings.LastRetrievalQuizRounds = Settings.MinDate;
            Settings.LastRetrievalConfigValues = Settings.MinDate;
            await General.updateTablesSilentAsync(false);
            // IsBusy is cleared only after the update task completes, which ends the refresh
            // indicator.
            IsBusy = false;

            Logger.Debug("End PullToRefresh");
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local makes the null check and the invoke use the same
            // delegate.
            System.ComponentModel.PropertyChangedEventHandler eventHandler = PropertyChanged;
            if (eventHandler != null)
            {
                eventHandler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
