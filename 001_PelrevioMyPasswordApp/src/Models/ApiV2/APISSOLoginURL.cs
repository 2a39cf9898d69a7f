/*
 * Carries a success flag and an SSO login URL as public fields.
 */
namespace Pelrevio.MyPasswordApp.Models.ApiV2
{
	public class APISSOLoginURL
	{
        public bool success;
        public string ssoUrl;
	}
}
