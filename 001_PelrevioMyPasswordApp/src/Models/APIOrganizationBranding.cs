/*
 * Branding response whose raw data field is parsed into OrganizationBranding on demand.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Pelrevio.MyPasswordApp.Models
{
    public class APIOrganizationBranding : APIV2BaseResponse
    {
        public object data;

        public OrganizationBranding Data
        {
            get
            {
                // Only a JSON object is parsed; any other value, or null, gives null, and each
                // read parses the data afresh into a new instance.
                if (data != null && data.GetType() == typeof(JObject))
                {
                    return (OrganizationBranding)JsonConvert.DeserializeObject(data.ToString(), typeof(OrganizationBranding));
                }
                return null;
            }
        }
    }
}
