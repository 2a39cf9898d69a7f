/*
 * Wraps a list of credential types together with a success flag and a count.
 */
using System.Collections.Generic;

namespace Pelrevio.MyPasswordApp.Models.ApiV2
{
    public class APIV2CredentialTypeList
    {
        public bool success { get; set; }

        public IList<CredentialType> credential_types { get; set; }

        public int count { get; set; }
    }
}
