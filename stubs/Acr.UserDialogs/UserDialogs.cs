// Stand-in for the package Acr.UserDialogs (no registry serves it): the app's dialogs are handed on to
// Xamarin.Forms' own DisplayAlert/DisplayActionSheet on the page the user sees, so they show on the host's
// screen and complete with the user's answer; the busy indicator is a line on the console.
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using LanneViaStubs;

namespace Acr.UserDialogs
{
    public static class UserDialogs
    {
        // Settable, so a test can put in a dialog service with answers of its own.
        public static IUserDialogs Instance { get; set; } = new FormsUserDialogs();
    }

    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
        void ShowLoading(string title = null);
        void HideLoading();
        IProgressDialog Loading(string title = null);
    }

    public interface IProgressDialog : IDisposable
    {
    }

    internal class FormsUserDialogs : IUserDialogs
    {
        private const string DefaultOkText = "OK";
        private const string DefaultCancelText = "Cancel";
        private bool loadingShown;

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            _ = AlertAsync(message, title, okText);
            return new ProgressDialog(null);
        }

        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null) =>
            OnPage(async page => { await page.DisplayAlert(title, message, okText ?? DefaultOkText); return true; }, true, $"[alert] {title}: {message}");

        // True when the OK text is chosen, whatever that text says.
        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null) =>
            OnPage(page => page.DisplayAlert(title, message, okText ?? DefaultOkText, cancelText ?? DefaultCancelText), false, $"[confirm] {title}: {message}");

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons) =>
            OnPage(page => page.DisplayActionSheet(string.IsNullOrEmpty(title) ? null : title, cancel, destructive, buttons), cancel, $"[action-sheet] {title}");

        public void ShowLoading(string title = null)
        {
            loadingShown = true;
            Console.Out.WriteLine($"[loading] {title}");
        }

        // Called far more often than ShowLoading: prints only when something is shown.
        public void HideLoading()
        {
            if (!loadingShown)
                return;
            loadingShown = false;
            Console.Out.WriteLine("[loading] fertig");
        }

        public IProgressDialog Loading(string title = null)
        {
            ShowLoading(title);
            return new ProgressDialog(HideLoading);
        }

        // Shows the dialog on the page the user sees, on the UI thread; without a page the dialog can't be
        // answered, so it is printed and given its cancel answer.
        private static Task<T> OnPage<T>(Func<Page, Task<T>> show, T withoutPage, string line) =>
            Device.InvokeOnMainThreadAsync(() =>
            {
                Page page = CurrentPage.Get();
                if (page != null)
                    return show(page);
                Console.Out.WriteLine(line);
                return Task.FromResult(withoutPage);
            });

        private class ProgressDialog : IProgressDialog
        {
            private Action hide;

            public ProgressDialog(Action hide) => this.hide = hide;

            public void Dispose()
            {
                hide?.Invoke();
                hide = null;
            }
        }
    }
}
