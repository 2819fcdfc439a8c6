using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LanneVia.Backend;
using LanneVia.Host;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanneVia.Tests
{
    /// <summary>The backend stand-in, started once in the test process on a free loopback port.</summary>
    public class BackendFixture : IDisposable
    {
        public WebApplication Server { get; }
        public BackendStore Store => Server.Services.GetRequiredService<BackendStore>();
        public string Url { get; }

        public BackendFixture()
        {
            Server = BackendServer.Start("http://127.0.0.1:0");
            Url = Server.Urls.First().TrimEnd('/') + "/";
            Environment.SetEnvironmentVariable("LANNEVIA_BACKEND", Url);
        }

        public void Dispose() => Server.StopAsync().Wait();
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<BackendFixture> { }

    /// <summary>
    /// Drives the app through the host's screen as a user does: starts it on a fresh data folder and acts on
    /// the numbered elements found by their visible text.
    /// </summary>
    [Collection("app")]
    public abstract class AppDriver
    {
        protected readonly BackendFixture Backend;
        protected string Screen { get; private set; }

        protected AppDriver(BackendFixture backend)
        {
            Backend = backend;
        }

        /// <summary>Starts the app on a new, empty data folder (a fresh install).</summary>
        protected void StartFresh()
        {
            var folder = Path.Combine(Path.GetTempPath(), "lannevia-test-" + Guid.NewGuid().ToString("N"));
            Phone.Start(folder);
            Screen = Host.Screen.Show();
        }

        /// <summary>Runs a host command and keeps the screen it shows after.</summary>
        protected string Do(string command)
        {
            Screen = Host.Screen.Do(command);
            return Screen;
        }

        /// <summary>The number of the first element whose screen line holds the text.</summary>
        protected int Find(string text)
        {
            foreach (var line in Screen.Split('\n'))
            {
                var m = Regex.Match(line, @"^\s*\[(\d+)\]");
                if (m.Success && line.Contains(text))
                    return int.Parse(m.Groups[1].Value);
            }
            throw new Xunit.Sdk.XunitException($"No element with \"{text}\" on the screen:\n{Screen}");
        }

        protected string Tap(string text) => Do("tap " + Find(text));

        protected string Type(string text, string input) => Do($"type {Find(text)} {input}");

        /// <summary>Fresh install, registered and onboarded with a club, on RootPage.</summary>
        protected void StartOnboarded(string club = "Werder Bremen")
        {
            StartFresh();
            Tap(club);
            Do("toggle " + Find("check box"));
            Tap("Los geht");
            Assert.Contains("== RootPage", Screen);
        }
    }
}
