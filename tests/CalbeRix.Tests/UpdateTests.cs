using System;
using System.IO;
using CalbeRix.Stubs;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace CalbeRix.Tests
{
    /// <summary>
    /// Sends Engine's requests for https://updates.example/ to http://127.0.0.1:Port with the same
    /// path.
    /// </summary>
    sealed class UpdateRoute : IWebRequestCreate
    {
        static int port;
        static UpdateRoute() { WebRequest.RegisterPrefix("https://updates.example/", new UpdateRoute()); }
        internal static void To(int target) { port = target; }
        public WebRequest Create(Uri uri) { return WebRequest.CreateDefault(new Uri("http://127.0.0.1:" + port + uri.PathAndQuery)); }
    }

    public class UpdateTests
    {
        static string Release(string content)
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Guid.NewGuid().ToString("N") + ".exe");
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void InstallTakesANewerVerifiedReleaseAndABundledInstallWontDowngradeIt()
        {
            var root = Windows10.NewFolder();
            var release = Release("Ralmeto 1.10.2.12");
            using (var server = new UpdateServer(release, "1.10.2.12"))
            {
                UpdateRoute.To(server.Port);
                InstallTests.Install(root, false);
            }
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
            var release = Release("Ralmeto 1.10.2.12");
            using (var server = new UpdateServer(release, "1.10.2.12"))
            {
                UpdateRoute.To(server.Port);
                File.WriteAllText(release, "Ralmeto 1.10.2.13");
                Assert.Equal(SetupLanguage.T("Новая версия Ralmeto не прошла проверку подписи и целостности."), Assert.Throws<IOException>(() => InstallTests.Install(root, false)).Message);
            }
            Assert.Empty(Directory.GetFileSystemEntries(root));
        }

        [Fact]
        public void InstallKeepsTheBundledLauncherWhenTheServedVersionIsNotNewer()
        {
            var root = Windows10.NewFolder();
            using (var server = new UpdateServer(Release("Ralmeto 1.10.2.11"), "1.10.2.11"))
            {
                UpdateRoute.To(server.Port);
                InstallTests.Install(root, false);
            }
            Assert.Equal(Package.LauncherHash, Engine.Hash(Path.Combine(root, "Ralmeto-launcher.exe")));
        }

        [Fact]
        public void InstallFallsBackToTheBundledLauncherWhenTheUpdateServerIsUnreachable()
        {
            var closed = new TcpListener(IPAddress.Loopback, 0); closed.Start();
            UpdateRoute.To(((IPEndPoint)closed.LocalEndpoint).Port); closed.Stop();
            var root = Windows10.NewFolder();
            Assert.Contains("16 " + SetupLanguage.T("Нет соединения, используем версию из установщика"), InstallTests.Install(root, false));
            Assert.Equal(Package.LauncherHash, Engine.ReadMarker(root).LauncherHash);
        }
    }
}
