/*
 * Carries a release's location as a path string, paired with its version string.
 */
using System;

namespace CalbeRix
{
    public sealed class DownloadedRelease
    {
        public string Path;
        public string Version;
    }
}
