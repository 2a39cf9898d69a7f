/*
 * Models a credential record with its client, folder, names, username, URL, expiry, password,
 * notes, flags and vault options. The folder field is left untyped, and the Folder property turns
 * it into an APIV2Folder only when it holds a Newtonsoft JObject. For any other value it returns
 * an empty APIV2Folder, so Folder never returns null.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Pelrevio.MyPasswordApp.Models.ApiV2
{
    public class APIV2Password
    {
        public APIV2Client client;
        /// <summary>
        /// Typed as object so Newtonsoft can store whatever JSON value arrives here; read it
        /// through Folder rather than directly.
        /// </summary>
        public object folder;

        public APIV2Folder Folder {
            get
            {
                // Each read serializes the JObject back to text and parses it again, producing a
                // new APIV2Folder every time; null, an array or a scalar yields an empty folder
                // with id 0 and a null name.
                if (folder != null && folder.GetType() == typeof(Newtonsoft.Json.Linq.JObject))
                {
                    return (APIV2Folder)JsonConvert.DeserializeObject(folder.ToString(), typeof(APIV2Folder));
                }
                else
                {
                    return new APIV2Folder();
                }
            }
        }
        public string Token { get; set; }

        public long? Id { get; set; }

        public long Credential_id { get; set; }

        public long Client_id { get; set; }

        public string Credential_name { get; set; }

        public string Client_name { get; set; }

        public int Complexity_id { get; set; }

        public string State_id { get; set; }

        public string Username { get; set; }

        public string Description { get; set; }

        public string Url { get; set; }

        public string AD { get; set; }

        public bool Expires { get; set; }

        public string Date_password_expires { get; set; }
        
        public string Password { get; set; }
        
        public bool IsVault { get; set; }

        public string Folder_Name { get; set; }

        public long Folder_Id { get; set; }

        public string Notes { get; set; }

        public List<int> Flags { get; set; }

        public bool Initialize { get; set; }

        public bool Totp { get; set; }

        public bool Is_Company_Vault { get; set; }

    }
}
