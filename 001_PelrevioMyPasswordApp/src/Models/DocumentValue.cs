/*
 * Holds a typed value with text and a numeric id.
 */
namespace Pelrevio.MyPasswordApp.Models
{
    public class DocumentValue
    {
        public string Type { get; set; }
        public string Text { get; set; }
        public long Id { get; set; }
    }
}
