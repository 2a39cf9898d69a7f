using Newtonsoft.Json;

namespace Pelrevio.MyPasswordApp.Models.ApiV2
{
    /// <summary>
    /// Reply to a password reveal.
    /// </summary>
    public class APIV2PasswordView
    {
        /// <summary>
        /// Gets or sets the success.
        /// </summary>
        /// <value>The success.</value>
        [JsonProperty("success")]
        public bool Success { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        [JsonProperty("password")]
        public string Password { get; set; }
    }
}
