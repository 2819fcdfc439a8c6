// Stand-in for the package Microsoft.AppCenter.Crashes (no registry serves it; the crash service is not
// rebuilt): errors tracked go to the log; an unhandled exception is recorded in the data folder
// (appcenter-crash.json) and is the next session's crash report.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using NLog;
using LanneViaStubs;

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private const string CrashFile = "appcenter-crash.json";
        private static bool started;
        private static ErrorReport lastSessionReport;

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) =>
            Logger.Error(exception, $"Crashes error: {exception.Message}{Analytics.Analytics.Describe(properties)}");

        public static Task<bool> HasCrashedInLastSessionAsync() => Task.FromResult(lastSessionReport != null);

        // Null unless the last session ended in a crash.
        public static Task<ErrorReport> GetLastSessionCrashReportAsync() => Task.FromResult(lastSessionReport);

        // Each launch takes over the crash the last session recorded; once a process, it records this session's.
        internal static void Start()
        {
            string path = DataFolder.PathOf(CrashFile);
            lastSessionReport = File.Exists(path) ? JsonSerializer.Deserialize<ErrorReport>(File.ReadAllText(path)) : null;
            File.Delete(path);
            if (started)
                return;
            started = true;
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => Record(e.ExceptionObject as Exception);
        }

        private static void Record(Exception exception)
        {
            var report = new ErrorReport
            {
                Id = Guid.NewGuid().ToString(),
                AppStartTime = Process.GetCurrentProcess().StartTime,
                AppErrorTime = DateTimeOffset.Now,
                StackTrace = exception?.ToString(),
                Device = new ErrorReportDevice
                {
                    OsName = RuntimeInformation.OSDescription,
                    OsVersion = Environment.OSVersion.Version.ToString(),
                    OsBuild = Environment.OSVersion.VersionString,
                    Locale = CultureInfo.CurrentCulture.Name,
                    Model = Environment.MachineName,
                    OemName = RuntimeInformation.OSArchitecture.ToString(),
                    AppVersion = Assembly.GetEntryAssembly()?.GetName().Version?.ToString()
                }
            };
            File.WriteAllText(DataFolder.PathOf(CrashFile), JsonSerializer.Serialize(report));
            Logger.Fatal(exception, "Crash recorded for the next session.");
        }
    }

    public class ErrorReport
    {
        public string Id { get; set; }

        public DateTimeOffset AppStartTime { get; set; }

        public DateTimeOffset AppErrorTime { get; set; }

        public string StackTrace { get; set; }

        public ErrorReportDevice Device { get; set; }
    }

    // The device a crash happened on (not named Device: the app uses Xamarin.Forms' Device beside this namespace).
    public class ErrorReportDevice
    {
        public string OsBuild { get; set; }

        public string OsVersion { get; set; }

        public string OsName { get; set; }

        public string Locale { get; set; }

        public string Model { get; set; }

        public string AppVersion { get; set; }

        public string OemName { get; set; }

        public string ScreenSize { get; set; }
    }
}
