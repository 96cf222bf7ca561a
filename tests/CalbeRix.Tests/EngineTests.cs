/*
 * Checks Engine's static helpers against the real registry, environment and home folder: path
 * normalization, reading the install.xml marker, the installed-path lookup, WebView detection and
 * the list of user-data folders to remove. Each test that writes a registry key or a folder
 * removes it in a finally block, because these tests share process-wide state and run one at a
 * time. Expected error messages go through SetupLanguage.T, so the checks hold whatever language
 * preference is set.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Win32;
using Xunit;

namespace CalbeRix.Tests
{
    public class EngineTests
    {
        /// <summary>
        /// Internal so that InstallTests writes and reads the same uninstall key under HKCU.
        /// </summary>
        internal const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\Ralmeto";
        const string WebViewKey = @"Software\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";

        [Fact]
        public void NormalizeRefusesBadPathsAndExpandsVariables()
        {
            // A blank path and a path holding a double quote are both treated as no folder chosen,
            // and the thrown IOException carries the translated prompt.
            foreach (var bad in new[] { "  ", "a\"b" }) Assert.Equal(SetupLanguage.T("Выбери папку для установки."), Assert.Throws<IOException>(() => Engine.Normalize(bad)).Message);
            // A root-level folder with a 200-letter name gets the separate-folder message, not the
            // empty-path one.
            Assert.Equal(SetupLanguage.T("Выбери отдельную папку для Ralmeto."), Assert.Throws<IOException>(() => Engine.Normalize("/" + new string('a', 200))).Message);
            Environment.SetEnvironmentVariable("CALBERIX_GAMES", "/srv/games");
            // Environment variables are expanded and the trailing separator is dropped, so
            // %CALBERIX_GAMES%/Ralmeto/ becomes /srv/games/Ralmeto.
            Assert.Equal("/srv/games/Ralmeto", Engine.Normalize("%CALBERIX_GAMES%/Ralmeto/"));
        }

        [Fact]
        public void ReadMarkerRefusesMissingOrForeignMarkers()
        {
            var root = Windows10.NewFolder(); Directory.CreateDirectory(root);
            // With no install.xml in the folder, ReadMarker throws the not-found message.
            Assert.Equal(SetupLanguage.T("Не найден установленный Ralmeto."), Assert.Throws<IOException>(() => Engine.ReadMarker(root)).Message);
            // A marker naming another product and a marker recorded for a different directory both
            // get the invalid-folder message.
            foreach (var marker in new[] { new InstallMarker { Directory = root, Product = "Other" }, new InstallMarker { Directory = root + "2" } })
            {
                // File.Create truncates, so each pass replaces the previous marker.
                using (var file = File.Create(Path.Combine(root, "install.xml"))) new XmlSerializer(typeof(InstallMarker)).Serialize(file, marker);
                Assert.Equal(SetupLanguage.T("Некорректная папка Ralmeto."), Assert.Throws<IOException>(() => Engine.ReadMarker(root)).Message);
            }
        }

        [Fact]
        public void InstalledPathTrustsTheRegistryOnlyWhileTheFolderHoldsInstallXml()
        {
            var root = Windows10.NewFolder(); Directory.CreateDirectory(root);
            using (var key = Registry.CurrentUser.CreateSubKey(UninstallKey)) key.SetValue("InstallLocation", root);
            try
            {
                // InstallLocation in the registry is ignored while the folder has no install.xml,
                // so DefaultPath comes back.
                Assert.Equal(Engine.DefaultPath, Engine.InstalledPath);
                // Even an empty install.xml is enough for InstalledPath to accept the registry
                // value.
                File.WriteAllText(Path.Combine(root, "install.xml"), "");
                Assert.Equal(root, Engine.InstalledPath);
            }
            finally { Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, false); }
        }

        [Fact]
        public void HasWebViewNeedsAParsableVersionAboveZero()
        {
            try
            {
                Assert.False(Engine.HasWebView());
                // An empty value, unparsable text and an all-zero version each count as no
                // WebView.
                foreach (var pv in new[] { "", "junk", "0.0.0.0" })
                {
                    using (var key = Registry.CurrentUser.CreateSubKey(WebViewKey)) key.SetValue("pv", pv);
                    Assert.False(Engine.HasWebView());
                }
                using (var key = Registry.CurrentUser.CreateSubKey(WebViewKey)) key.SetValue("pv", "131.0.2903.70");
                Assert.True(Engine.HasWebView());
            }
            finally { Registry.CurrentUser.DeleteSubKeyTree(WebViewKey, false); }
        }

        [Fact]
        public void UserDataTargetsAddsAGameDirectoryOutsideTheDataFolder()
        {
            var home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var data = Path.Combine(home, "Ralmeto"); var settings = Path.Combine(data, "settings.json");
            Directory.CreateDirectory(data);
            try
            {
                // With no settings.json, only the data folder is listed.
                Assert.Equal(new[] { data }, Engine.UserDataTargets());
                File.WriteAllText(settings, "{\"gameDirectory\":\"" + Path.Combine(data, "minecraft") + "\"}");
                // A game directory inside the data folder adds nothing, since removing the data
                // folder already covers it.
                Assert.Equal(new[] { data }, Engine.UserDataTargets());
                File.WriteAllText(settings, "{\"gameDirectory\":\"" + Path.Combine(home, "Games") + "\"}");
                // A game directory outside the data folder is appended after it.
                Assert.Equal(new[] { data, Path.Combine(home, "Games") }, Engine.UserDataTargets());
                File.WriteAllText(settings, "{gameDirectory");
                // Malformed JSON throws instead of silently leaving the game folder out.
                Assert.Equal(SetupLanguage.T("Не удалось безопасно прочитать папку Minecraft из настроек Ralmeto."), Assert.Throws<IOException>(() => Engine.UserDataTargets()).Message);
            }
            finally { Directory.Delete(data, true); }
        }
    }
}
