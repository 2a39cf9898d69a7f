/*
 * Pairs a numeric client id with its name as public fields.
 */
namespace Pelrevio.MyPasswordApp.Models.ApiV2
{
    public class APIV2Client
    {
        public long id;
        public string name;
    }
}
