using System;
using System.Linq;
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
