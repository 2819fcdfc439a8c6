/*
 * Runs the app through registration, e-mail verification with a PIN, login on a fresh install,
 * name changes, log-off, and the start checks for app version and connectivity. It taps screen
 * labels, types into fields and answers alerts through AppDriver. Checks read the rendered Screen,
 * Settings, the local user table and the backend store, whose LastMailCode gives the PIN last
 * mailed to an address. Unique keeps addresses and names apart on the shared backend. Tests that
 * change LANNEVIA_BACKEND or the backend config restore them in finally.
 */
using System;
using System.Net;
using System.Net.Sockets;
using LanneVia.Helpers;
using LanneVia.Host;
using Xunit;

namespace LanneVia.Tests
{
    /// <summary>Register and onboard, verify the e-mail, log in on a new device, change the name, log off, version and offline blocks.</summary>
    public class OnboardingTests : AppDriver
    {
        public OnboardingTests(BackendFixture backend) : base(backend) { }

        /// <summary>
        /// Appends the first 8 hex digits of a new GUID, for example "fan" plus eight characters.
        /// </summary>
        private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>From RootPage: profile, "Profil bearbeiten", the e-mail field; a new address sent. Ends on PinPage.</summary>
        private string RequestCode()
        {
            string email = Unique("fan") + "@mail.example";
            Tap("fusericon");
            Tap("Profil bearbeiten");
            // The StackLayout tap hits the e-mail row of the edit page.
            Tap("StackLayout");
            Assert.Contains("== EmailPage", Screen);
            // A valid, unused address makes the backend mail a code and moves the app on to
            // PinPage.
            Type("E-Mail", email);
            Assert.Contains("== PinPage", Screen);
            return email;
        }

        private string VerifyEmail()
        {
            string email = RequestCode();
            // The store holds the code mailed to this address, so typing it verifies the address.
            Type("editor", Backend.Store.LastMailCode(email));
            Do("answer OK");
            return email;
        }

        [Fact]
        public void FreshInstallRegistersPicksAClubAndOpensRootPage()
        {
            StartFresh();
            Assert.Contains("== RegistrationPage", Screen);
            // Once Regionalligen is chosen, Werder Bremen is no longer listed.
            Tap("Regionalligen");
            Assert.DoesNotContain("Werder Bremen", Screen);
            Tap("VfB Lübeck");
            Tap("Los geht");
            // Without the age and terms check box, "Los geht" refuses and the app stays in
            // onboarding.
            Assert.Contains("Bitte bestätige dein Alter und die Nutzungsbedingungen.", Screen);
            Do("answer Ok");
            Assert.True(Settings.IsInOnboardingProcess);
            Tap("Nutzungsbedingungen");
            Assert.Contains("== TermsOfServicePage", Screen);
            Do("back");
            // The check box is toggled by the index Find returns.
            Do("toggle " + Find("check box"));
            Tap("Los geht");
            Assert.Contains("== RootPage", Screen);
            Guid user = Settings.UserGUID;
            // The club the backend stored, as the app read it back into its user table.
            Assert.Equal("VfB Lübeck", App.dbConnectionManager.GetUser(user, true).MyTeam);
            // A restart keeps the registered user and skips registration.
            Restart();
            Assert.Contains("== RootPage", Screen);
            Assert.Equal(user, Settings.UserGUID);
        }

        [Fact]
        public void VerifyEmailWithPin()
        {
            StartOnboarded();
            string email = RequestCode();
            // A wrong code counts one attempt in Settings.
            Type("editor", "000000");
            Assert.Contains("Der Code ist leider falsch.", Screen);
            Assert.Equal(1, Settings.EmailRegistrationCodeAttempt);
            Do("answer OK");
            Type("editor", Backend.Store.LastMailCode(email));
            Assert.Contains("Das hat geklappt! Dein Profil wurde erfolgreich verifiziert.", Screen);
            Do("answer OK");
            // After success the app returns to the edit page.
            Assert.Contains("== UserEditPage", Screen);
            var user = App.dbConnectionManager.GetUser(Settings.UserGUID, true);
            Assert.Equal(email, user.Email);
            // Verification leaves a non-empty Verified value on the local user.
            Assert.False(string.IsNullOrEmpty(user.Verified));
        }

        [Fact]
        public void RootPageOffersTheEmailPageOnEveryThirdStart()
        {
            StartOnboarded();
            // StartOnboarded is start one. This Restart is start two, where leaving the profile
            // returns to RootPage.
            Restart();
            Tap("fusericon");
            Tap("iconback");
            Assert.Contains("== RootPage", Screen);
            // Start three: leaving the profile now opens EmailPage.
            Restart();
            Tap("fusericon");
            Tap("iconback");
            Assert.Contains("== EmailPage", Screen);
        }

        [Fact]
        public void EmailAndPinRefuseWrongInputAndCloseAfterTheLimit()
        {
            StartOnboarded();
            Tap("fusericon");
            Tap("Profil bearbeiten");
            Tap("StackLayout");
            // An address without "@" is refused before any code is sent.
            Type("E-Mail", "kein-at-zeichen");
            Assert.Contains("Bitte gib eine gültige E-Mail-Adresse ein.", Screen);
            Do("answer OK");
            Type("E-Mail", Unique("fan") + "@mail.example");
            // The seed's CodeInputMaxAttempts is 5: the fifth wrong code closes the page.
            for (int i = 1; i < 5; i++)
            {
                // Wrong codes one to four each get an alert, answered with OK.
                Type("editor", "000000");
                Do("answer OK");
            }
            // The fifth wrong code reaches the limit.
            Type("editor", "000000");
            Assert.Contains("Der Code wurde mehrmals falsch eingegeben.", Screen);
            Do("answer OK");
            Assert.Contains("== UserEditPage", Screen);
            // Closing after the limit resets the attempt counter to zero.
            Assert.Equal(0, Settings.EmailRegistrationCodeAttempt);
        }

        [Fact]
        public void ResendCodeEscalatesAndLaterSkips()
        {
            StartOnboarded();
            string email = RequestCode();
            string first = Backend.Store.LastMailCode(email);
            // The first resend just sends a new code.
            Tap("Code erneut senden");
            Assert.Contains("Code erneut gesendet", Screen);
            Do("answer OK");
            // The second resend asks whether the address is right and offers to change it.
            Tap("Code erneut senden");
            Assert.Contains("Stimmt deine E-Mail-Adresse? " + email, Screen);
            Do("answer E-Mail ändern");
            Assert.Contains("== EmailPage", Screen);
            // Sending the same address again comes back to PinPage.
            Type("E-Mail", email);
            Tap("Code erneut senden");
            Assert.Contains("Code erneut gesendet", Screen);
            Do("answer OK");
            // After another resend, the next one offers help instead, and "Abbrechen" returns to
            // the edit page.
            Tap("Code erneut senden");
            Assert.Contains("Keine E-Mail bekommen?", Screen);
            Do("answer Abbrechen");
            Assert.Contains("== UserEditPage", Screen);
            // The resends replaced the first code in the store.
            Assert.NotEqual(first, Backend.Store.LastMailCode(email));
            // "Später" leaves the address unverified.
            Tap("StackLayout");
            Type("E-Mail", email);
            Tap("Später");
            Assert.Contains("== UserEditPage", Screen);
            Assert.Null(App.dbConnectionManager.GetUser(Settings.UserGUID, true).Verified);
        }

        [Fact]
        public void LogInOnNewDeviceWithEmailAndPin()
        {
            StartOnboarded();
            string email = VerifyEmail();
            Guid user = Settings.UserGUID;
            // StartFresh starts the app as a new install, so the user must log in.
            StartFresh();
            Tap("Login");
            Type("E-Mail", email);
            Assert.Contains("== PinPage", Screen);
            // The login PinPage offers no "Später", unlike verification from the profile.
            Assert.DoesNotContain("Später", Screen);
            Type("editor", Backend.Store.LastMailCode(email));
            Do("answer OK");
            Assert.Contains("== RootPage", Screen);
            // Logging in restores the old GUID rather than registering a new user.
            Assert.Equal(user, Settings.UserGUID);
            Assert.False(Settings.IsInOnboardingProcess);
            Assert.Equal(email, App.dbConnectionManager.GetUser(user, true).Email);
        }

        [Fact]
        public void LoginWithUnknownEmailGivesUpAfterThreeTries()
        {
            StartFresh();
            Tap("Login");
            Type("E-Mail", Unique("nobody") + "@mail.example");
            // Try one fails through the typed address.
            Assert.Contains("Zu dieser E-Mail-Adresse gibt es kein Profil.", Screen);
            Do("answer OK");
            // Tries two and three go through "Anmelden".
            Tap("Anmelden");
            Do("answer OK");
            Tap("Anmelden");
            Do("answer OK");
            // After the third failure the app offers help and sends the user back to registration.
            Assert.Contains("Du weißt deine Login-Daten nicht mehr?", Screen);
            Do("answer OK");
            Assert.Contains("== RegistrationPage", Screen);
            Assert.True(Settings.IsInOnboardingProcess);
        }

        [Fact]
        public void ChangeUserNameOnProfile()
        {
            string name = Unique("Fan");
            StartOnboarded();
            Tap("fusericon");
            Tap("tap: Fan");
            // The default name starts with "Fan"; tapping it opens a prompt that asks for at least
            // five characters.
            Assert.Contains("Dein Benutzername muss mindestens 5 Zeichen lang sein.", Screen);
            // "Olaf" has four characters, so the prompt appears again.
            Do("answer Olaf");
            Assert.Contains("-- prompt", Screen);
            Do("answer " + name);
            Assert.Contains("tap: " + name, Screen);
            // The new name reaches the local user table.
            Assert.Equal(name, App.dbConnectionManager.GetUser(Settings.UserGUID, true).Name);

            // Another fan may not take it, in any case; the prompt asks again with the backend's reason.
            StartOnboarded();
            Tap("fusericon");
            Tap("tap: Fan");
            Do("answer " + name.ToUpperInvariant());
            Assert.Contains("Dieser Name ist leider schon vergeben.", Screen);
            // Going back keeps the other fan's default name.
            Do("back");
            Assert.Contains("tap: Fan", Screen);
        }

        [Fact]
        public void LogOffFromSettingsClearsTheDeviceAndShowsRegistration()
        {
            StartOnboarded();
            VerifyEmail();
            Guid user = Settings.UserGUID;
            Restart();
            // Opening a question's comments records one row in questionscommentslastopened.
            Tap("item: Wer ist der bessere");
            Tap("tap: Messi");
            Tap("btncomment");
            Do("back");
            Do("back");
            Assert.Equal(1, Count("questionscommentslastopened"));
            Tap("fusericon");
            Tap("userprofilesettings");
            Tap("Abmelden");
            Assert.Contains("Bist du sicher, dass du dich abmelden willst?", Screen);
            Do("answer Ja");
            Assert.Contains("== RegistrationPage", Screen);
            // Log-off clears that table, the local user and the stored GUID.
            Assert.Equal(0, Count("questionscommentslastopened"));
            Assert.True(Settings.IsInOnboardingProcess);
            Assert.NotEqual(user, Settings.UserGUID);
            Assert.Null(App.dbConnectionManager.GetUser(user, true));
        }

        [Fact]
        public void LogOffFromProfileOrLogoffPage()
        {
            // "Nein" keeps the user; the profile's button logs off at once.
            StartOnboarded();
            VerifyEmail();
            Restart();
            Tap("fusericon");
            Tap("userprofilesettings");
            Tap("Abmelden");
            Do("answer Nein");
            Assert.Contains("== UserSettingsPage", Screen);
            Assert.False(Settings.IsInOnboardingProcess);
            Tap("iconback");
            // The profile's own Abmelden button logs off without asking.
            Tap("button: Abmelden");
            Assert.Contains("== RegistrationPage", Screen);
            Assert.True(Settings.IsInOnboardingProcess);

            // The app version opens the LogoffPage for everyone but staff; a restart then registers anew.
            StartOnboarded();
            Tap("fusericon");
            Tap("userprofilesettings");
            // OK on the version dialog starts the complete log-off.
            Tap("App-Version");
            Tap("button: OK");
            Assert.Contains("Du wurdest nun komplett abgemeldet.", Screen);
            Do("answer OK");
            // After the log-off, a restart shows registration.
            Restart();
            Assert.Contains("== RegistrationPage", Screen);
        }

        [Fact]
        public void RefusedVersionBlocksTheStart()
        {
            // The app reports 6.2.0, which matches neither "6.1.*" nor the exact "6.3.0".
            Backend.Store.SetConfig("AllowedVersionsAndroid", "6.1.*;6.3.0");
            try
            {
                // The first start has no config yet; onboarding loads it, the next start refuses 6.2.0.
                StartOnboarded();
                Restart();
                Assert.Contains("== AppOutdatedPage", Screen);
                Assert.Contains("veraltete Version (6.2.0)", Screen);
            }
            finally
            {
                // Under "6.2.*", 6.2.0 starts again for the tests that follow.
                Backend.Store.SetConfig("AllowedVersionsAndroid", "6.2.*");
            }
        }

        [Fact]
        public void OfflineStartShowsOfflinePageUntilTheBackendAnswers()
        {
            // A loopback port that nothing listens on.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            // Binding to port 0 lets the system pick a free port; stopping releases it, so the URL
            // points at a port just left free.
            closed.Start();
            closed.Stop();
            Environment.SetEnvironmentVariable("LANNEVIA_BACKEND", $"http://127.0.0.1:{((IPEndPoint)closed.LocalEndpoint).Port}/");
            try
            {
                StartFresh();
                Assert.Contains("Server nicht erreichbar", Screen);
                Do("answer OK");
                Assert.Contains("== OfflinePage", Screen);
                Tap("Netzverbindung prüfen");
                // Checking again within the same offline state still finds no connection.
                Assert.Contains("Leider besteht weiterhin keine Netzwerkverbindung.", Screen);
                Do("answer OK");
            }
            finally
            {
                // The backend URL is restored before the wait, so the next check can succeed.
                Environment.SetEnvironmentVariable("LANNEVIA_BACKEND", Backend.Url);
            }
            // The app reuses a connectivity result for 5 seconds.
            Do("wait 5.5");
            Tap("Netzverbindung prüfen");
            // Once the backend answers, the app continues into registration with its club list
            // loaded.
            Assert.Contains("== RegistrationPage", Screen);
            Assert.Contains("Werder Bremen", Screen);
        }
    }
}
