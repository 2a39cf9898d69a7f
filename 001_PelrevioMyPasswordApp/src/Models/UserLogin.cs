/*
 * Holds a user's login details and session values. LogoId is read-only and reads
 * AppSettings.LogoId on every access.
 */
namespace Pelrevio.MyPasswordApp.Models
{
    public class UserLogin
    {
        public long LogoId
        {
            get { return AppSettings.LogoId; }
        }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Passphrase { get; set; }
        public string EncryptedPassphrase { get; set; }
        public string Country { get; set; }
        public string Datacenter { get; set; }
        public string UserId { get; set; }
        public string OrganizationId { get; set; }

        /// <summary>
        /// True once Passphrase is non-null and non-empty; Password and EncryptedPassphrase are not
        /// checked.
        /// </summary>
        public bool IsLoaded()
        {
            return !string.IsNullOrEmpty(Passphrase);
        }
        public UserLogin()
        {
        }
    }
}
