/*
 * Internal version-two login reply: success flag, legacy, access and refresh tokens, expiry time,
 * MFA key and type, and encrypted passphrase, all held as strings.
 */
namespace Pelrevio.MyPasswordApp.Models
{
    internal class APIV2Authentication
    {
        public bool Success { get; set; }
        public string Legacy_Token { get; set; }
        public string Access_Token { get; set; }
        public string Refresh_Token { get; set; }
        public string Expiry_Time { get; set; }
        public string Mfa_Key { get; set; }
        public string Mfa_Type { get; set; }
        public string Encrypted_Passphrase { get; set; }
    }
}
