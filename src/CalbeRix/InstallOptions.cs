/*
 * Holds install settings: Desktop and Integrate start true, UseBundledVersion starts false.
 */
namespace CalbeRix
{
    public sealed class InstallOptions
    {
        public string Directory;
        public bool UseBundledVersion;
        public bool Desktop = true;
        public bool Integrate = true;
    }
}
