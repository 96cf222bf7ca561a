using System;

namespace CalbeRix
{
    public sealed class InstallMarker
    {
        public string Directory;
        public string LauncherHash;
        public string UninstallerHash;
        /// <summary>
        /// Product and Version have defaults; Directory and both hashes start null.
        /// </summary>
        public string Product = "Ralmeto.Launcher.8E6E8495-DB20-44FC-963E-567A8AC82181";
        public string Version = "1.10.2.11";
    }
}
