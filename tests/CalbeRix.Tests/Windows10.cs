using System;
using System.IO;
using System.Reflection;
using Xunit;

// Engine, the registry and HOME are process-wide here, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalbeRix.Tests
{
    static class Windows10
    {
        /// <summary>
        /// Mono reports the Linux kernel as Environment.OSVersion; its cached value stands in for
        /// Windows 10 so that Engine.Install runs. PlatformID.Unix keeps XmlSerializer on Mono's
        /// own paths.
        /// </summary>
        internal static void Pretend()
        {
            typeof(Environment).GetField("os", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new OperatingSystem(PlatformID.Unix, new Version(10, 0, 22631)));
        }

        internal static string NewFolder()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "work-" + Guid.NewGuid().ToString("N"), "Ralmeto");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }
    }
}
