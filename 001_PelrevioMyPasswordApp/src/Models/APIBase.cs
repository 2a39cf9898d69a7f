/*
 * Abstract base for version-one responses: status flag, error text, limit, Ray string and optional
 * Two_Way_Sync.
 */
namespace Pelrevio.MyPasswordApp.Models
{
    public abstract class APIBase
    {
        public bool Status { get; set; }
        public string Error { get; set; }
        public decimal Limit { get; set; }
        public string Ray { get; set; }
        public bool? Two_Way_Sync { get; set; }
    }
}
