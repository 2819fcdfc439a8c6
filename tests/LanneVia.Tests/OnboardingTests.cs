using LanneVia.Helpers;
using LanneVia.Host;
using Xunit;

namespace LanneVia.Tests
{
    public class OnboardingTests : AppDriver
    {
        public OnboardingTests(BackendFixture backend) : base(backend) { }

        [Fact]
        public void FreshInstallRegistersPicksAClubAndOpensRootPage()
        {
            StartFresh();
            Assert.Contains("== RegistrationPage", Screen);
            Assert.Contains("Werder Bremen", Screen);
            StartOnboarded();
            Assert.False(Settings.IsInOnboardingProcess);
        }
    }
}
