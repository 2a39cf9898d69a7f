/*
 * Internal model for an SSO authentication result: a success flag plus legacy, access and refresh
 * tokens, expiry time, MFA key and type, encrypted passphrase, user email and user id, all held as
 * strings.
 */
namespace Pelrevio.MyPasswordApp.Models.ApiV2
{
    class APISsoAuthentication
    {
        public bool Success { get; set; }

        public string Legacy_Token { get; set; }

        public string Access_Token { get; set; }

        public string Refresh_Token { get; set; }

        public string Expiry_Time { get; set; }

        public string Mfa_Key { get; set; }

        public string Mfa_Type { get; set; }

        public string Encrypted_Passphrase { get; set; }

        public string User_Email { get; set; }

        public string User_Id { get; set; }

    }
}
