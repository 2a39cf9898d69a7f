/*
 * Holds version-two auth, refresh and MFA tokens, a legacy token and expiry.
 */
namespace Pelrevio.MyPasswordApp.Models
{
    public class ApiTokens
    {
        public string V2AuthToken;
        public string V2RefreshToken;
        public string V2MfaKey;
        public string LegacyToken;
        public string Expiry;
    }
}
