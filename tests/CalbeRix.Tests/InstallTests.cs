/*
 * Runs Engine.Install and Engine.Uninstall against fresh folders under the home directory and
 * checks which files and registry entries each leaves. Install is shared with UpdateTests: it
 * makes Engine see Windows 10, turns integration off and records every progress report as "percent
 * detail", so a finished run ends with a step starting "100 ". The uninstall cases check that only
 * the four installed files go, that a launcher no longer matching its hash stops everything, and
 * that a game folder in settings that is too broad or overlaps the install is refused before
 * anything is deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace CalbeRix.Tests
{
    public class InstallTests
    {
        // The installer's four files, in the ordinal order that Files gives.
        static readonly string[] Installed = { "Ralmeto-launcher.exe", "Ralmeto.ico", "Uninstall.exe", "install.xml" };

        /// <summary>
        /// Passing bundled as false makes Engine try the update server first; UpdateTests routes
        /// that request to a local server.
        /// </summary>
        internal static List<string> Install(string root, bool bundled = true)
        {
            // Needed before every Install, since Engine.Install only runs when
            // Environment.OSVersion reports Windows 10.
            Windows10.Pretend();
            var steps = new List<string>();
            Engine.Install(new InstallOptions { Directory = root, Integrate = false, UseBundledVersion = bundled }, (percent, detail) => steps.Add(percent + " " + detail));
            return steps;
        }

        /// <summary>
        /// Sorted ordinally so the comparison with Installed doesn't depend on GetFiles order;
        /// lowercase install.xml sorts after the capitalised names.
        /// </summary>
        static string[] Files(string root) { return Directory.GetFiles(root).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray(); }

        [Fact]
        public void VerifyPayloadPassesOnTheBuiltAssembly()
        {
            // Passes as long as VerifyPayload returns without throwing for the assembly as built.
            Engine.VerifyPayload();
        }

        [Fact]
        public void InstallWritesTheLauncherAndAMarkerOfItsFilesAndReinstallsOverThem()
        {
            var root = Windows10.NewFolder();
            // Only the parent exists at this point, so Install has to create the folder itself.
            Assert.StartsWith("100 ", Install(root).Last());
            Assert.Equal(Installed, Files(root));
            var marker = Engine.ReadMarker(root);
            // The launcher on disk matches the bundled Package.LauncherHash, and the marker
            // records that hash and the uninstaller's.
            Assert.Equal(Package.LauncherHash, Engine.Hash(Path.Combine(root, "Ralmeto-launcher.exe")));
            Assert.Equal(Package.LauncherHash, marker.LauncherHash);
            Assert.Equal(Engine.Hash(Path.Combine(root, "Uninstall.exe")), marker.UninstallerHash);
            Assert.Equal("1.10.2.11", marker.Version);
            // A second Install over files it wrote itself succeeds.
            Assert.StartsWith("100 ", Install(root).Last());
        }

        [Fact]
        public void InstallRefusesAFolderWhoseFilesOfTheSameNamesItDidNotWrite()
        {
            var root = Windows10.NewFolder(); Directory.CreateDirectory(root);
            // A file with an installer's name but other content makes the folder count as foreign.
            File.WriteAllText(Path.Combine(root, "Uninstall.exe"), "other");
            Assert.Equal(SetupLanguage.T("В этой папке уже есть файлы с такими именами. Выбери другую папку для Ralmeto."), Assert.Throws<IOException>(() => Install(root)).Message);
            // On refusal nothing is added and the existing file keeps its content.
            Assert.Equal(new[] { "Uninstall.exe" }, Files(root));
            Assert.Equal("other", File.ReadAllText(Path.Combine(root, "Uninstall.exe")));
        }

        [Fact]
        public void SilentUninstallRemovesOnlyTheInstallersFilesAndItsOwnUninstallKey()
        {
            var root = Windows10.NewFolder();
            try
            {
                // On the first pass the uninstall key points at another folder and must survive;
                // on the second it points at root and must be deleted.
                foreach (var location in new[] { root + "-other", root })
                {
                    Install(root);
                    File.WriteAllText(Path.Combine(root, "keep-me.txt"), "User file");
                    using (var key = Registry.CurrentUser.CreateSubKey(EngineTests.UninstallKey)) key.SetValue("InstallLocation", location);
                    // keep-me.txt survives because it is not among the files the installer wrote.
                    Engine.Uninstall(root, true, false, delegate { });
                    Assert.Equal(new[] { "keep-me.txt" }, Files(root));
                    // The key still exists only when InstallLocation named a different folder.
                    using (var key = Registry.CurrentUser.OpenSubKey(EngineTests.UninstallKey)) Assert.Equal(location != root, key != null);
                }
            }
            finally { Registry.CurrentUser.DeleteSubKeyTree(EngineTests.UninstallKey, false); }
        }

        [Fact]
        public void UninstallRefusesAChangedLauncherAndRemovesNothing()
        {
            var root = Windows10.NewFolder(); Install(root);
            // Appending text changes the launcher's hash from the one in the marker.
            File.AppendAllText(Path.Combine(root, "Ralmeto-launcher.exe"), "changed");
            Assert.Equal(SetupLanguage.T("Файл лаунчера изменён. Переустанови Ralmeto перед удалением."), Assert.Throws<IOException>(() => Engine.Uninstall(root, true, false, delegate { })).Message);
            // The refusal comes before any deletion, so all four files remain.
            Assert.Equal(Installed, Files(root));
        }

        [Fact]
        public void RemovingUserDataDeletesTheDataFoldersButRefusesBroadOrOverlappingGameFolders()
        {
            var home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var data = Path.Combine(home, "Ralmeto"); var settings = Path.Combine(data, "settings.json");
            var root = Windows10.NewFolder(); Install(root);
            Directory.CreateDirectory(data);
            // The home folder itself is refused as too broad, and the install folder's parent is
            // refused because it contains the launcher.
            var refusals = new Dictionary<string, string> {
                { home, "Настройки указывают на слишком широкую папку. Данные не удалены. Исправь папку игры в настройках и повтори." },
                { Path.GetDirectoryName(root), "Папка игры пересекается с папкой установленного лаунчера. Удали или перемести лаунчер отдельно перед очисткой данных." } };
            foreach (var refusal in refusals)
            {
                File.WriteAllText(settings, "{\"gameDirectory\":\"" + refusal.Key + "\"}");
                Assert.Equal(SetupLanguage.T(refusal.Value), Assert.Throws<IOException>(() => Engine.Uninstall(root, true, true, delegate { })).Message);
                // Neither refusal touches the installed files or settings.json.
                Assert.Equal(Installed, Files(root));
                Assert.True(File.Exists(settings));
            }
            // A unique name keeps the game folder from clashing with any existing one.
            var game = Path.Combine(home, "Games-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(game, "saves"));
            File.WriteAllText(settings, "{\"gameDirectory\":\"" + game + "\"}");
            // With an acceptable game folder, uninstall removes the install folder, the data
            // folder and the game folder along with its saves.
            Engine.Uninstall(root, true, true, delegate { });
            Assert.False(Directory.Exists(root));
            Assert.False(Directory.Exists(data));
            Assert.False(Directory.Exists(game));
        }
    }
}
