// Stand-in for Microsoft's WebView2 bootstrapper (MicrosoftEdgeWebview2Setup.exe), which can't be
// had here. Given /install it installs no runtime; it only registers one where Engine.HasWebView
// looks, for the current user, and exits 0.
using System;
using Microsoft.Win32;

static class Program
{
    static int Main(string[] args)
    {
        if (Array.IndexOf(args, "/install") < 0) return 1;
        using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}")) key.SetValue("pv", "1.0.0.0");
        return 0;
    }
}
