/*
 * Exercises the update step of Install by routing Engine's requests for the update host to a local
 * UpdateServer. A newer release that passes verification replaces the bundled launcher and its
 * version goes into the marker. A release whose bytes differ from its manifest is refused with
 * nothing left in the folder. A release that isn't newer, or a server that can't be reached,
 * leaves the bundled launcher in place.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using CalbeRix.Stubs;
using Xunit;

namespace CalbeRix.Tests
{
    /// <summary>
    /// Sends Engine's requests for https://updates.example/ to http://127.0.0.1:Port with the same
    /// path.
    /// </summary>
    sealed class UpdateRoute : IWebRequestCreate
    {
        /// <summary>
        /// Static, so it applies to every request created after To is called; each test sets it
        /// again.
        /// </summary>
        static int port;
        /// <summary>
        /// Runs on the first call to To, after which WebRequest.Create for that prefix comes
        /// through Create below.
        /// </summary>
        static UpdateRoute() { WebRequest.RegisterPrefix("https://updates.example/", new UpdateRoute()); }
        internal static void To(int target) { port = target; }
        /// <summary>
        /// Path and query are kept, so /stable/latest.json reaches the server unchanged.
        /// </summary>
        public WebRequest Create(Uri uri) { return WebRequest.CreateDefault(new Uri("http://127.0.0.1:" + port + uri.PathAndQuery)); }
    }

    public class UpdateTests
    {
        /// <summary>
        /// Installs from the update server stand-in, whose manifest describes content while the
        /// file it serves holds served.
        /// </summary>
        static void InstallServed(string root, string version, string content, string served)
        {
            // A unique file under home, which the server reads again on every download request.
            var release = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Guid.NewGuid().ToString("N") + ".exe");
            File.WriteAllText(release, content);
            using (var server = new UpdateServer(release, version))
            {
                UpdateRoute.To(server.Port);
                // Overwritten after the server built its manifest, so the manifest's size and hash
                // describe content while downloads return served.
                File.WriteAllText(release, served);
                InstallTests.Install(root, false);
            }
        }

        [Fact]
        public void InstallTakesANewerVerifiedReleaseAndABundledInstallWontDowngradeIt()
        {
            var root = Windows10.NewFolder();
            InstallServed(root, "1.10.2.12", "Ralmeto 1.10.2.12", "Ralmeto 1.10.2.12");
            var launcher = Path.Combine(root, "Ralmeto-launcher.exe");
            Assert.Equal("Ralmeto 1.10.2.12", File.ReadAllText(launcher));
            Assert.Equal("1.10.2.12", Engine.ReadMarker(root).Version);
            Assert.Equal("A newer version of Ralmeto is already installed.", Assert.Throws<IOException>(() => InstallTests.Install(root)).Message);
            Assert.Equal("Ralmeto 1.10.2.12", File.ReadAllText(launcher));
        }

        [Fact]
        public void InstallRefusesAReleaseThatFailsVerificationAndLeavesNoFileBehind()
        {
            var root = Windows10.NewFolder();
            // The served text differs from the manifest's in one digit but has the same length, so
            // only the hash comparison can reject it.
            Assert.Equal(SetupLanguage.T("Новая версия Ralmeto не прошла проверку подписи и целостности."), Assert.Throws<IOException>(() => InstallServed(root, "1.10.2.12", "Ralmeto 1.10.2.12", "Ralmeto 1.10.2.13")).Message);
            Assert.Empty(Directory.GetFileSystemEntries(root));
        }

        [Fact]
        public void InstallKeepsTheBundledLauncherWhenTheServedVersionIsNotNewer()
        {
            var root = Windows10.NewFolder();
            InstallServed(root, "1.10.2.11", "Ralmeto 1.10.2.11", "Ralmeto 1.10.2.11");
            Assert.Equal(Package.LauncherHash, Engine.Hash(Path.Combine(root, "Ralmeto-launcher.exe")));
        }

        [Fact]
        public void InstallFallsBackToTheBundledLauncherWhenTheUpdateServerIsUnreachable()
        {
            // A free port that is closed again straight away, so connections to it are refused.
            var closed = new TcpListener(IPAddress.Loopback, 0); closed.Start();
            UpdateRoute.To(((IPEndPoint)closed.LocalEndpoint).Port); closed.Stop();
            var root = Windows10.NewFolder();
            // The fallback is reported at 16 percent.
            Assert.Contains("16 " + SetupLanguage.T("Нет соединения, используем версию из установщика"), InstallTests.Install(root, false));
            Assert.Equal(Package.LauncherHash, Engine.ReadMarker(root).LauncherHash);
        }
    }
}
