/*
 * Exposes the application's version string as one public static field.
 */
namespace Pelrevio.MyPasswordApp.Helpers
{
    public static class AppConstants
    {
        public static string Version = "2.2.4";
    }
}
