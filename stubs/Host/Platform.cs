// Stand-in for the phone (stubs/Host): the part of the Android head and of the Xamarin.Forms platform that
// LanneVia needs to run on this machine. Xamarin.Forms gets its platform services and one UI thread; the pages
// the app shows count as shown on a platform (they appear and disappear, and their alerts, action sheets and
// prompts wait for the user's answer); the head's DependencyService classes do their work here; the app is
// started on a data folder. Screen.cs shows the pages as text and takes the user's commands.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LanneVia.Helpers;
using LanneVia.Interfaces;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace LanneVia.Host
{
    /// <summary>
    /// The phone: starts the app on a data folder, runs its one UI thread and knows the pages it shows and the
    /// dialogs that wait for an answer. Forms objects are touched on the UI thread only (<see cref="Invoke"/>).
    /// </summary>
    public static class Phone
    {
        private static readonly NLog.ILogger Logger = LogManager.GetLogger("LanneVia.Host");
        private const int SettleMilliseconds = 100;

        private static readonly object gate = new object();
        private static readonly Queue<Action> work = new Queue<Action>();
        private static readonly List<UiTimer> timers = new List<UiTimer>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static readonly List<Page> modals = new List<Page>();
        private static readonly NotificationsService notifications = new NotificationsService();
        private static Thread uiThread;
        private static UiContext context;
        private static bool running;
        private static bool ticking;
        private static int operations;
        private static long lastWork;
        private static List<Page> shown = new List<Page>();
        private static bool showing;

        /// <summary>How long a command waits at most for the UI thread to have no work left.</summary>
        public static TimeSpan IdleTimeout { get; set; } = TimeSpan.FromSeconds(30);

        public static string DataFolder { get; private set; }

        public static App App { get; private set; }

        public static bool IsAsleep { get; private set; }

        /// <summary>Open dialogs, the newest last: AlertArguments, ActionSheetArguments or PromptArguments.</summary>
        public static readonly List<object> Dialogs = new List<object>();

        /// <summary>Exceptions that reached the UI thread unhandled; a phone would end the app on each.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        /// <summary>The element that has the keyboard focus, or null.</summary>
        public static VisualElement Focused { get; private set; }

        /// <summary>
        /// Starts the app as the head does: the data folder in LANNEVIA_DATA (read by the package stand-ins) and
        /// as the app's local folder, the push token, new App(data-folder/lannevia.db3), start sent; then waits
        /// until the UI thread is idle.
        /// </summary>
        public static void Start(string dataFolder)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(DataFolder);
            Environment.SetEnvironmentVariable("LANNEVIA_DATA", DataFolder);
            // On the phone LocalApplicationData is the app's own folder; the app keeps its logs below it.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
            ConfigureLogging();
            if (App != null)
                Invoke(ForgetEarlierRun);
            Init();
            Invoke(() =>
            {
                lock (gate)
                {
                    Dialogs.Clear();
                    modals.Clear();
                }
                shown = new List<Page>();
                Focused = null;
                IsAsleep = false;
                // The push token that Firebase hands the head; kept in the settings once made.
                if (string.IsNullOrEmpty(Settings.NewPnsHandle))
                {
                    Settings.NewPnsHandle = "host-" + Guid.NewGuid().ToString("N");
                    Logger.Info("New push token " + Settings.NewPnsHandle);
                }
                Logger.Info("Starting the app on " + DataFolder);
                App = new App(Path.Combine(DataFolder, "lannevia.db3"));
                App.NavigationProxy.Inner = new ModalNavigation();
                App.PropertyChanged += (sender, e) =>
                {
                    // A new MainPage takes the place of every page shown before, modal ones too.
                    if (e.PropertyName == nameof(Application.MainPage))
                        lock (gate)
                            modals.Clear();
                };
                App.DescendantAdded += (sender, e) => Hook(e.Element);
                App.SendStart();
            });
            WaitIdle();
        }

        // The methods below run on the UI thread, called from any thread.

        public static void Sleep() => Invoke(() =>
        {
            if (IsAsleep)
                return;
            IsAsleep = true;
            Logger.Info("The app goes to the background.");
            App.SendSleep();
        });

        public static void Resume() => Invoke(() =>
        {
            if (!IsAsleep)
                return;
            IsAsleep = false;
            Logger.Info("The app comes to the foreground.");
            App.SendResume();
        });

        /// <summary>A notification arrives, with the date of its news item if given; tap: the user taps it,
        /// which also brings a sleeping app back.</summary>
        public static void Push(string type, string id, string newsDate, bool tap) => Invoke(() =>
        {
            if (!tap)
                notifications.Badge++;
            var data = new Dictionary<string, string> { { "type", type }, { "id", id } };
            if (newsDate != null)
                data["news_date"] = newsDate;
            Track(App.HandlePushReceivedAsync(data, tap));
            if (tap)
                Resume();
        });

        /// <summary>The back button: an open dialog is cancelled, else the top page handles it; on the
        /// first page the app goes to the background.</summary>
        public static void Back() => Invoke(() =>
        {
            if (Dialogs.Count > 0)
                Close(Dialogs.Last(), null);
            else if (!TopPage().SendBackButtonPressed())
                Sleep();
        });

        /// <summary>Answers the newest dialog: the accept or cancel text of an alert, a button of an action
        /// sheet, the text of a prompt. Returns null, or why the answer does not fit.</summary>
        public static string Answer(string text) => Invoke(() =>
        {
            switch (Dialogs.LastOrDefault())
            {
                case AlertArguments alert:
                    if (alert.Accept != null && Same(text, alert.Accept))
                        Close(alert, true);
                    else if (Same(text, alert.Cancel))
                        Close(alert, false);
                    else
                        return "Answer one of: " + string.Join(" | ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null));
                    return null;
                case ActionSheetArguments sheet:
                    string[] choices = sheet.Buttons.Concat(new[] { sheet.Destruction, sheet.Cancel }).Where(b => b != null).ToArray();
                    string choice = choices.FirstOrDefault(b => Same(text, b));
                    if (choice == null)
                        return "Answer one of: " + string.Join(" | ", choices);
                    Close(sheet, choice);
                    return null;
                case PromptArguments prompt:
                    Close(prompt, prompt.MaxLength >= 0 && text.Length > prompt.MaxLength ? text.Substring(0, prompt.MaxLength) : text);
                    return null;
                default:
                    return "No dialog is open.";
            }
        });

        /// <summary>The page on top: the newest modal page, else MainPage.</summary>
        public static Page TopPage()
        {
            lock (gate)
                return modals.LastOrDefault() ?? App?.MainPage;
        }

        /// <summary>Gives element the keyboard focus (null: takes it from the focused element), as the
        /// platform does when the user touches an entry or the app calls Focus/Unfocus.</summary>
        public static void SetFocus(VisualElement element)
        {
            if (Focused == element)
                return;
            VisualElement old = Focused;
            Focused = element;
            if (old != null)
                old.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            if (element != null)
                element.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        }

        /// <summary>Runs action on the UI thread and waits for it; its exception is thrown here.</summary>
        public static void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

        public static T Invoke<T>(Func<T> func)
        {
            if (Thread.CurrentThread == uiThread)
                return func();
            T result = default(T);
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    done.Set();
                });
                if (!done.Wait(IdleTimeout))
                    throw new TimeoutException("The UI thread does not answer.");
            }
            error?.Throw();
            return result;
        }

        /// <summary>
        /// Waits until the UI thread has no work left: nothing queued or running, no animation, no async void
        /// method and no tracked task under way (unless a dialog waits for the user), for a short while.
        /// Returns false when IdleTimeout passed first. Called off the UI thread.
        /// </summary>
        public static bool WaitIdle()
        {
            if (Thread.CurrentThread == uiThread)
                throw new InvalidOperationException("WaitIdle waits for the UI thread and can't run on it.");
            long deadline = clock.ElapsedMilliseconds + (long)IdleTimeout.TotalMilliseconds;
            long busyAt = clock.ElapsedMilliseconds;
            lock (gate)
            {
                while (true)
                {
                    long now = clock.ElapsedMilliseconds;
                    bool quiet = !running && work.Count == 0 && !ticking && (operations == 0 || Dialogs.Count > 0);
                    if (!quiet)
                        busyAt = now;
                    else if (now - Math.Max(busyAt, lastWork) >= SettleMilliseconds)
                        return true;
                    if (now >= deadline)
                        return false;
                    Monitor.Wait(gate, 10);
                }
            }
        }

        /// <summary>Counts task as work of the UI thread until it ends; its exception is an error.</summary>
        public static void Track(Task task)
        {
            lock (gate)
                operations++;
            task.ContinueWith(t =>
            {
                if (t.IsFaulted)
                    Crash(t.Exception.GetBaseException());
                OperationDone();
            }, TaskScheduler.Default);
        }

        private static void Init()
        {
            if (uiThread != null)
                return;
            Device.PlatformServices = new PlatformServices();
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResourcesProvider());
            DependencyService.RegisterSingleton<INotificationsService>(notifications);
            DependencyService.RegisterSingleton<IStatusBar>(new StatusBar());
            DependencyService.RegisterSingleton<IAppSettingsHelper>(new AppSettingsHelper());
            DependencyService.RegisterSingleton<IFirebaseAnalyticsService>(new FirebaseAnalyticsService());
            Subscribe();
            uiThread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            uiThread.Start();
        }

        private static void Subscribe()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(gate, Page.AlertSignalName, (page, args) => Open(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(gate, Page.ActionSheetSignalName, (page, args) => Open(args));
            MessagingCenter.Subscribe<Page, PromptArguments>(gate, Page.PromptSignalName, (page, args) => Open(args));
            // The Adjust SDK's bridge in the head.
            MessagingCenter.Subscribe<string, string>(gate, "TrackEventWithAdjustSdk", (sender, text) => Logger.Info("Adjust event: " + text));
        }

        // A phone runs each start of the app in a new process. A second start in this process (tests) gets the
        // same: the statics of the app and of the packages' stand-ins begin anew, and nothing of the earlier run
        // (its pages' message subscriptions, its timers, the continuations of its awaits) goes on.
        private static readonly string[] StandIns = { "Acr.UserDialogs", "FFImageLoading.Forms", "Lottie.Forms", "PanCardView",
            "Plugin.Connectivity", "Plugin.Contacts", "Plugin.DeviceInfo", "Plugin.Media", "Plugin.Settings", "Plugin.StoreReview",
            "Microsoft.AppCenter", "Microsoft.Azure.NotificationHubs", "ModernHttpClient", "Xamarin.Essentials" };

        private static void ForgetEarlierRun()
        {
            lock (gate)
            {
                timers.Clear();
                // Work of the earlier run that waits for an answer it never gets ends with it.
                operations = 0;
                context.Ended = true;
            }
            SynchronizationContext.SetSynchronizationContext(context = new UiContext());
            var subscriptions = typeof(MessagingCenter).GetField("_subscriptions", BindingFlags.NonPublic | BindingFlags.Instance);
            ((System.Collections.IDictionary)subscriptions.GetValue(MessagingCenter.Instance)).Clear();
            Subscribe();
            var appAndStandIns = AppDomain.CurrentDomain.GetAssemblies().Where(a => a == typeof(App).Assembly || StandIns.Contains(a.GetName().Name));
            foreach (var type in appAndStandIns.SelectMany(a => a.GetTypes()))
            {
                if (type.ContainsGenericParameters || type.IsDefined(typeof(CompilerGeneratedAttribute)))
                    continue;
                foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!field.IsLiteral && !field.IsInitOnly)
                        field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                // The runtime runs a type initializer once only; its code is called again directly.
                if (type.TypeInitializer != null)
                    unsafe { ((delegate*<void>)type.TypeInitializer.MethodHandle.GetFunctionPointer())(); }
            }
        }

        // What the head's NLog.config gives: a log file in the app's folder, whose levels the app sets, and the
        // host's own lines on the console (the rule "consolelogger" keeps its levels).
        private static void ConfigureLogging()
        {
            var config = new LoggingConfiguration();
            var file = new FileTarget("logfile")
            {
                FileName = Path.Combine(DataFolder, "logs", "nlog.csv"),
                Layout = "${longdate};${level:uppercase=true};${logger};${message};${exception:format=tostring}"
            };
            var console = new ConsoleTarget("console") { Layout = "[host] ${message}", StdErr = true };
            config.LoggingRules.Add(new LoggingRule("*", NLog.LogLevel.Info, file) { RuleName = "filelogger" });
            config.LoggingRules.Add(new LoggingRule("LanneVia.Host", NLog.LogLevel.Info, console) { RuleName = "consolelogger" });
            LogManager.Configuration = config;
        }

        private static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(context = new UiContext());
            while (true)
            {
                Action next = NextWork(out bool isTimer);
                try
                {
                    next();
                    ShowPages();
                }
                catch (Exception e)
                {
                    Crash(e);
                }
                lock (gate)
                {
                    running = false;
                    if (!isTimer)
                        lastWork = clock.ElapsedMilliseconds;
                    Monitor.PulseAll(gate);
                }
            }
        }

        private static Action NextWork(out bool isTimer)
        {
            lock (gate)
            {
                while (true)
                {
                    isTimer = false;
                    running = true;
                    if (work.Count > 0)
                        return work.Dequeue();
                    long now = clock.ElapsedMilliseconds;
                    UiTimer timer = timers.OrderBy(t => t.Due).FirstOrDefault();
                    if (timer != null && timer.Due <= now)
                    {
                        timers.Remove(timer);
                        isTimer = true;
                        return () => RunTimer(timer);
                    }
                    running = false;
                    Monitor.PulseAll(gate);
                    Monitor.Wait(gate, timer == null ? Timeout.Infinite : (int)Math.Min(int.MaxValue, timer.Due - now));
                }
            }
        }

        private static void Post(Action action)
        {
            lock (gate)
            {
                work.Enqueue(action);
                Monitor.PulseAll(gate);
            }
        }

        private static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (gate)
            {
                timers.Add(new UiTimer { Interval = interval, Callback = callback, Due = clock.ElapsedMilliseconds + (long)interval.TotalMilliseconds });
                Monitor.PulseAll(gate);
            }
        }

        private static void RunTimer(UiTimer timer)
        {
            if (timer.Callback())
                StartTimer(timer.Interval, timer.Callback);
        }

        private static void OperationDone()
        {
            lock (gate)
            {
                if (operations > 0)
                    operations--;
                lastWork = clock.ElapsedMilliseconds;
                Monitor.PulseAll(gate);
            }
        }

        internal static void Crash(Exception e)
        {
            lock (Errors)
                Errors.Add(e);
            Logger.Error(e, "Unhandled exception on the UI thread.");
        }

        private static void Open(object dialog)
        {
            lock (gate)
            {
                Dialogs.Add(dialog);
                Monitor.PulseAll(gate);
            }
        }

        private static void Close(object dialog, object result)
        {
            lock (gate)
                Dialogs.Remove(dialog);
            switch (dialog)
            {
                case AlertArguments alert:
                    alert.SetResult(result is bool accepted && accepted);
                    break;
                case ActionSheetArguments sheet:
                    sheet.SetResult((string)result);
                    break;
                case PromptArguments prompt:
                    prompt.SetResult((string)result);
                    break;
            }
        }

        private static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

        // The pages on screen: the top page and, inside navigation and carousel pages, their current page.
        private static List<Page> ShownChain()
        {
            var chain = new List<Page>();
            for (Page page = TopPage(); page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
                chain.Add(page);
            return chain;
        }

        /// <summary>
        /// What the platform does after each change: pages that left the screen disappear, pages that came on
        /// it are made platform-enabled (their pending dialogs go out) and appear.
        /// </summary>
        private static void ShowPages()
        {
            if (showing || App == null)
                return;
            showing = true;
            try
            {
                for (int round = 0; round < 10; round++)
                {
                    List<Page> now = ShownChain();
                    if (now.SequenceEqual(shown))
                        return;
                    List<Page> old = shown;
                    shown = now;
                    foreach (Page page in Enumerable.Reverse(old).Where(p => !now.Contains(p)))
                        page.SendDisappearing();
                    foreach (Page page in now.Where(p => !old.Contains(p)))
                    {
                        if (!ShownChain().Contains(page))
                            continue;
                        Hook(page);
                        page.IsPlatformEnabled = true;
                        page.SendAppearing();
                    }
                }
            }
            finally
            {
                showing = false;
            }
        }

        // The platform's side of Focus() and Unfocus() for element and all below it.
        private static void Hook(Element element)
        {
            foreach (Element e in new[] { element }.Concat(((IElementController)element).Descendants()))
            {
                if (!(e is VisualElement visual) || hooked.TryGetValue(visual, out _))
                    continue;
                hooked.Add(visual, null);
                ((IVisualElementController)visual).FocusChangeRequested += (sender, args) =>
                {
                    if (args.Focus)
                        SetFocus(visual);
                    else if (Focused == visual)
                        SetFocus(null);
                    args.Result = true;
                };
                // A scroll view scrolls at once; ScrollToAsync waits for the platform to say so.
                if (visual is ScrollView scroll)
                    ((IScrollViewController)scroll).ScrollToRequested += (sender, args) => ((IScrollViewController)scroll).SendScrollFinished();
            }
        }

        private static readonly ConditionalWeakTable<VisualElement, object> hooked = new ConditionalWeakTable<VisualElement, object>();

        private class UiTimer
        {
            public long Due;
            public TimeSpan Interval;
            public Func<bool> Callback;
        }

        // Continuations of awaits on the UI thread come back to it, unless their run has ended; async void
        // methods count as work.
        private class UiContext : SynchronizationContext
        {
            public bool Ended;

            public override void Post(SendOrPostCallback d, object state)
            {
                if (!Ended)
                    Phone.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

            public override void OperationStarted()
            {
                lock (gate)
                    if (!Ended)
                        operations++;
            }

            public override void OperationCompleted()
            {
                if (!Ended)
                    OperationDone();
            }

            public override SynchronizationContext CreateCopy() => this;
        }

        // The platform's modal stack (Application.NavigationProxy.Inner): pages pushed there are shown over
        // MainPage; as on Android, PushAsync needs a NavigationPage.
        private class ModalNavigation : INavigation
        {
            public IReadOnlyList<Page> ModalStack
            {
                get
                {
                    lock (gate)
                        return modals.ToList();
                }
            }

            public IReadOnlyList<Page> NavigationStack => new List<Page>();

            public Task PushModalAsync(Page page) => PushModalAsync(page, true);

            public Task PushModalAsync(Page page, bool animated)
            {
                lock (gate)
                    modals.Add(page);
                Shown();
                return Task.CompletedTask;
            }

            public Task<Page> PopModalAsync() => PopModalAsync(true);

            public Task<Page> PopModalAsync(bool animated)
            {
                Page page;
                lock (gate)
                {
                    page = modals.Last();
                    modals.RemoveAt(modals.Count - 1);
                }
                Shown();
                return Task.FromResult(page);
            }

            public Task PushAsync(Page page) => throw Unsupported();

            public Task PushAsync(Page page, bool animated) => throw Unsupported();

            public Task<Page> PopAsync() => throw Unsupported();

            public Task<Page> PopAsync(bool animated) => throw Unsupported();

            public Task PopToRootAsync() => throw Unsupported();

            public Task PopToRootAsync(bool animated) => throw Unsupported();

            public void InsertPageBefore(Page page, Page before) => throw Unsupported();

            public void RemovePage(Page page) => throw Unsupported();

            // The page is on screen when the push or pop returns, as after the platform's presentation.
            private static void Shown()
            {
                if (Thread.CurrentThread == uiThread)
                    ShowPages();
            }

            private static Exception Unsupported() =>
                new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
        }

        private class PlatformServices : IPlatformServices
        {
            private static readonly HttpClient http = new HttpClient();

            public bool IsInvokeRequired => Thread.CurrentThread != uiThread;

            public string RuntimePlatform => Device.Android;

            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => Post(action);

            public Ticker CreateTicker() => new PhoneTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input) =>
                Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 12;
                    case NamedSize.Large: return 18;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 96;
                    case NamedSize.Subtitle: return 16;
                    case NamedSize.Title: return 24;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);

            public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage(Path.Combine(DataFolder, "isolated"));

            public void OpenUriAction(Uri uri) => Logger.Info("Opened " + uri);

            public void StartTimer(TimeSpan interval, Func<bool> callback) => Phone.StartTimer(interval, callback);

            public void QuitApplication() => Logger.Info("The app asked to quit.");

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
                new SizeRequest(new Size(0, 0));
        }

        // Animation frames every 16 ms on the UI thread while an animation runs.
        private class PhoneTicker : Ticker
        {
            private int generation;

            protected override void EnableTimer()
            {
                int current = ++generation;
                ticking = true;
                Phone.StartTimer(TimeSpan.FromMilliseconds(16), () =>
                {
                    if (current != generation)
                        return false;
                    SendSignals();
                    return current == generation;
                });
            }

            protected override void DisableTimer()
            {
                generation++;
                lock (gate)
                {
                    ticking = false;
                    lastWork = clock.ElapsedMilliseconds;
                }
            }
        }

        // A phone screen of 1080 x 1920 pixels at 3 pixels a unit.
        private class PhoneInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);

            public override Size ScaledScreenSize => new Size(360, 640);

            public override double ScalingFactor => 3;
        }

        // The system's styles (Device.Styles) for labels.
        private class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                var resources = new ResourceDictionary();
                var sizes = new Dictionary<string, double>
                {
                    { Device.Styles.TitleStyleKey, 24 }, { Device.Styles.SubtitleStyleKey, 16 }, { Device.Styles.BodyStyleKey, 16 },
                    { Device.Styles.CaptionStyleKey, 12 }, { Device.Styles.ListItemTextStyleKey, 16 }, { Device.Styles.ListItemDetailTextStyleKey, 14 }
                };
                foreach (KeyValuePair<string, double> size in sizes)
                    resources[size.Key] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size.Value } } };
                return resources;
            }
        }

        // The app's own storage, a folder in the data folder.
        private class IsolatedStorage : IIsolatedStorageFile
        {
            private readonly string root;

            public IsolatedStorage(string root)
            {
                this.root = root;
                Directory.CreateDirectory(root);
            }

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Path.Combine(root, path)));

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Path.Combine(root, path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Path.Combine(root, path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) =>
                Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Path.Combine(root, path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
                Task.FromResult<Stream>(File.Open(Path.Combine(root, path), mode, access));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(File.Open(Path.Combine(root, path), mode, access, share));
        }

        // The head's DependencyService classes.

        private class NotificationsService : INotificationsService
        {
            // Android allows notifications until the user turns them off in the system settings.
            private bool registered = true;

            public int Badge;

            public bool registeredForNotifications() => registered;

            public void RegisterForRemoteNotifications()
            {
                registered = true;
                Logger.Info("Registered for remote notifications.");
            }

            public void ResetBadge()
            {
                Badge = 0;
                Logger.Info("Badge reset.");
            }
        }

        private class StatusBar : IStatusBar
        {
            public bool Visible { get; private set; } = true;

            public void HideStatusBar()
            {
                Visible = false;
                Logger.Info("Status bar hidden.");
            }

            public void ShowStatusBar()
            {
                Visible = true;
                Logger.Info("Status bar shown.");
            }
        }

        private class AppSettingsHelper : IAppSettingsHelper
        {
            public void OpenAppSettings() => Logger.Info("Opened app settings.");
        }

        private class FirebaseAnalyticsService : IFirebaseAnalyticsService
        {
            public void LogEvent(string eventName) => Logger.Info("Analytics event: " + eventName);

            public void LogEvent(string eventName, string parameterName, string parameterValue) =>
                Logger.Info($"Analytics event: {eventName} {parameterName}={parameterValue}");
        }
    }
}
