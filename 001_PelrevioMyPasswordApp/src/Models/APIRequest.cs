/*
 * Key request responses: APIRequest holds many key sets keyed by string, APIOrgRequest holds one,
 * and each APIKeys carries key, secret, client and passphrase fields.
 */
using System.Collections.Generic;

namespace Pelrevio.MyPasswordApp.Models
{
    public class APIRequest : APIBase
    {
        public Dictionary<string, APIKeys> Results { get; set; }
        public List<APIError> Errors { get; set; }
        public string EncryptedPassphrase { get; set; }

        /// <summary>
        /// Copies the response-level EncryptedPassphrase onto every key set in Results; Results
        /// must be non-null before the call, and an empty dictionary leaves nothing changed.
        /// </summary>
        public void SyncEncryptedPassprase()
        {
            foreach (APIKeys key in Results.Values)
            {
                key.EncryptedPassphrase = EncryptedPassphrase;
            }
        }
    }
    public class APIOrgRequest : APIBase
    {
        public APIKeys Results { get; set; }
        public List<APIError> Errors { get; set; }
    }

    public class APIKeys : APIBase
    {
        public string Key { get; set; }
        public string Secret { get; set; }
        public string Client_Name { get; set; }
        public long Client_Id { get; set; }
        public string EncryptedPassphrase { get; set; }
        public string Passphrase { get; set; }
    }
}
