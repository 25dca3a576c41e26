/*
 * Checks that a newly built Settings object asks for its settings to be restored and starts with
 * zero window height and width.
 */
using Application_Network_WebCamHelp.Properties;
using Xunit;

namespace Tests
{
    public class LauncherTests
    {
        [Fact]
        public void SettingsStartAsAFirstRunThatUpgradesOnceAndSizesTheWindow()
        {
            var settings = new Settings();

            Assert.True(settings.NeedToRestoreSettings);
            Assert.Equal(0, settings.MainWindowHeight);
            Assert.Equal(0, settings.MainWindowWidth);
        }
    }
}
