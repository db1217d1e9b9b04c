/*
 * Starts the built game at _menu and checks its start-up: _core loads, the menu fades in, the
 * buttons reflect whether a save exists, and the engine takes its server address from PlayerPrefs.
 */
using System.IO;
using Xunit;

namespace Tests
{
    public class MenuTests
    {
        [Fact]
        public void MenuStartBootsCoreFadesInAndFallsBackToTheDateCheck()
        {
            // After three seconds the menu has faded in to alpha 1, and with no save there is no
            // Resume button.
            string output = Player.Run("_menu", Built.TempDir(), "wait 3", "show", "inspect Buttons", "inspect MariaImage");

            Assert.Contains("[Scene] loaded _core", output);
            Assert.Contains("[button] PlayButton: Play", output);
            Assert.Contains("[button] QuitButton: Quit", output);
            Assert.DoesNotContain("[button] ResumeButton", output);
            Assert.Contains("[text] TrialPeriodExpiredText: The trial period has expired.", output);
            Assert.Contains("alpha = 1", output);
            Assert.Contains("[inspect] MariaImage scene=_menu active=True", output);

            string unreadable = Built.TempDir();
            // An empty save file still yields a Resume button, and clicking it must not throw a
            // NullReferenceException.
            File.WriteAllText(Path.Combine(unreadable, "currentSave.json"), "");
            output = Player.Run("_menu", unreadable, Player.Steps(Player.BackToMenu, new[] { "show", "inspect LogoLarge", "click Resume" }));
            Assert.Contains("[button] ResumeButton: Resume", output);
            Assert.Contains("[inspect] LogoLarge scene=_menu active=False", output);
            Assert.DoesNotContain("NullReferenceException", output);
        }

        [Fact]
        public void EngineReadsTheServerAddressFromPlayerPrefsAtStart()
        {
            using (var server = new Server())
            {
                string data = Built.TempDir();
                // Writing apiAddress into PlayerPrefs.txt before the run points the engine at this
                // server, whose sync and save replies are logged within two seconds.
                File.WriteAllText(Path.Combine(data, "PlayerPrefs.txt"), "apiAddress=" + server.Address + "\n");
                string output = Player.Run("_menu", data, "wait 2");
                Assert.Contains("[GAP]Synced data with assessment engine", output);
                Assert.Contains("[GAP]Saved state to assessment engine", output);
            }
        }
    }
}
