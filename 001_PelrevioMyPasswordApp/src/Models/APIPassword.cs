/*
 * Password models: return shapes for disabling a password (a version-two response with a message)
 * and for writing one (message, coded errors, new Id), the full APIPassword record with
 * credential, client, folder, expiry and flag fields, and the view result holding a password with
 * a Legacy number.
 */
using System.Collections.Generic;

namespace Pelrevio.MyPasswordApp.Models
{

    public class APIDisablePasswordReturn : APIV2BaseResponse
    {
        public string message { get; set; }
    }
    public class APIPasswordReturn : APIBase
    {
        public string message { get; set; }

        public List<APIPasswordError> Errors { get; set; }

        public APIPasswordReturnID results { get; set; }
    }

    public class APIPasswordReturnID
    {
        public long Id { get; set; }
    }
    public class APIPasswordError
    {
        public int code { get; set; }
        public string error_text { get; set; }
    }

    public class APIPassword : APIBase
    {
        public string Token { get; set; }
        /// <summary>
        /// Id is nullable, so a record can be built or held without one.
        /// </summary>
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
        /// <summary>
        /// Expires is a plain flag, while the matching date is kept as an unparsed string.
        /// </summary>
        public bool Expires { get; set; }
        public string Date_password_expires { get; set; }
        public string Password { get; set; }

        public bool IsVault { get; set; }
        public string Folder_Name { get; set; }
        public long Folder_Id { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// Nothing here creates the list, so Flags stays null when the payload omits it.
        /// </summary>
        public List<int> Flags { get; set; }
        public bool Initialize { get; set; }
        public bool Totp { get; set; }
        public bool Is_Company_Vault { get; set; }
    }
    public class APIPasswordView
    {
        public APIPasswordProperty Results { get; set; }
    }
    public class APIPasswordProperty
    {
        public string Password { get; set; }
        public int Legacy { get; set; }
    }
}
