/*
 * TOTP reply: message, success flag and the code string.
 */
namespace Pelrevio.MyPasswordApp.Models
{
    public class APITotp
    {
        public string message { get; set; }
        public bool success { get; set; }
        public string code { get; set; }
    }
}
