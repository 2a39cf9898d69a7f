/*
 * Base for version-two replies: Success flag, Code and Warning strings.
 */
namespace Pelrevio.MyPasswordApp.Models
{
    public class APIV2BaseResponse
    {
        public bool Success { get; set; }
        public string Code { get; set; }
        public string Warning { get; set; }
    }
}
