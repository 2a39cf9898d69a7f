/*
 * Organization features as single-bit flags, so several combine into one long through bitwise OR.
 */
namespace Pelrevio.MyPasswordApp.Helpers
{
    public static class OrganizationFeatures
    {
        public const long docs = 1 << 0; // 1
        public const long site = 1 << 1; // 2
        public const long blink = 1 << 2; // 4
    }
}
