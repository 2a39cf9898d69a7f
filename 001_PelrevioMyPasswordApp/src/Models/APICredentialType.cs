/*
 * Credential-type responses: a listing keyed by long id, and a return after a write that carries a
 * message, an error list and the new Id.
 */
using System.Collections.Generic;

namespace Pelrevio.MyPasswordApp.Models
{
    public class APICredentialType : APIBase
    {
        public Dictionary<long, CredentialType> Results { get; set; }
    }

    public class ApiCredentialTypeReturn : APIBase
    {
        public string message { get; set; }
        public List<APIPasswordError> Errors { get; set; }
        public APICredentialTypeResults results { get; set; }
    }

    public class APICredentialTypeResults
    {
        public long Id { get; set; }
    }
}
