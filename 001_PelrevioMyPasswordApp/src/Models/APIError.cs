/*
 * Error response: base status fields, a message, and a list of coded error texts.
 */
using System.Collections.Generic;

namespace Pelrevio.MyPasswordApp.Models
{
    public class APIError : APIBase
    {
        public string Message { get; set; }

        public List<APIErrorDetail> Errors { get; set; }
    }
    public class APIErrorDetail
    {
        public int Code { get; set; }
        public string Error_Text { get; set; }
    }
}
