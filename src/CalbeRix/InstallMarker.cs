/*
 * Records an installation's directory, the launcher and uninstaller hashes, and its product and
 * version.
 */
using System;

namespace CalbeRix
{
    public sealed class InstallMarker
    {
        public string Directory;
        public string LauncherHash;
        public string UninstallerHash;
        /// <summary>
        /// These defaults are read from Engine.Product and Package.Version when each instance is
        /// constructed.
        /// </summary>
        public string Product = Engine.Product;
        public string Version = Package.Version;
    }
}
