/*
 * Holds a named attribute with a description and a DocumentValue.
 */
namespace Pelrevio.MyPasswordApp.Models
{
    public class DocumentAttribute
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public DocumentValue Value { get; set; }
    }
}
