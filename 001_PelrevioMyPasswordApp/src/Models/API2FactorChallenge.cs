/*
 * Two-factor challenge response: base status fields plus Results holding the key, Mfa_Key and
 * method strings.
 */
namespace Pelrevio.MyPasswordApp.Models
{
    public class API2FactorChallenge : APIBase
    {
        public API2FactorChallengeDetail Results { get; set; }
    }

    public class API2FactorChallengeDetail
    {
        public string Key { get; set; }
        public string Mfa_Key { get; set; }
        public string Method { get; set; }
    }
}
