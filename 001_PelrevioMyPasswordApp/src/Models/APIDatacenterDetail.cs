/*
 * Holds one datacenter record's id, title, domain and a flag as settable properties, with no
 * logic.
 */
using Newtonsoft.Json;

namespace Pelrevio.MyPasswordApp.Models
{
    public class APIDatacenterDetail
    {
        public long Id { get; set; }
        public string Title { get; set; }
        public string Domain { get; set; }
        public bool IsClover { get; set; }
    }
}
