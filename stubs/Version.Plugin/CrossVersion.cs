// Stand-in for the Version.Plugin library (not served by any registry), written from the app's
// callers: the version of the running app, read from the program's entry assembly as Android reads
// it from the installed package.
using System.Reflection;

namespace Version.Plugin
{
    public interface IVersion
    {
        string Version { get; }
    }

    public static class CrossVersion
    {
        public static IVersion Current { get; } = new AppVersion();
    }

    class AppVersion : IVersion
    {
        public string Version => (Assembly.GetEntryAssembly()?.GetName().Version ?? new System.Version(1, 0, 0, 0)).ToString();
    }
}
