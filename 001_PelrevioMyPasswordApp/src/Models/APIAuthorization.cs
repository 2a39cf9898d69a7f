/*
 * Authorization response whose Results is an APIUser, which itself inherits the base status fields
 * and carries user, token, organization, expiry and rate-limit values.
 */
namespace Pelrevio.MyPasswordApp.Models
{
    public class APIAuthorization : APIBase
    {
        public APIUser Results { get; set; }
    }

    public class APIUser : APIBase
    {
        public string User_id { get; set; }
        public string Token { get; set; }
        public string Organization_id { get; set; }
        public string Expiry { get; set; }
        public bool Ratelimited { get; set; }
        public string Ratelimit_expiry { get; set; }
        public string Client_id { get; set; }
        public long? Application_id { get; set; }
    }
}
