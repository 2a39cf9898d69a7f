/*
 * Pairs a numeric folder id with its name as public fields.
 */
namespace Pelrevio.MyPasswordApp.Models.ApiV2
{
    public class APIV2Folder
    {
        public long id;
        public string name;
    }
}
