/*
 * Version response whose Results holds the version as a string.
 */
namespace Pelrevio.MyPasswordApp.Models
{
    public class APIVersion : APIBase
    {
        public APIVersionDetails Results { get; set; }
    }

    public class APIVersionDetails
    {
        public string Version { get; set; }
    }
}
