/*
 * Reads query parameters from SSO URLs and fetches the SSO login URL from a datacenter's API.
 * GetSSOLoginPage builds the endpoint from AppSettings, rewrites it through GetCloverUri, blocks
 * on the GET and returns the ssoUrl field. The three public methods return an empty string when a
 * step throws.
 */
using Pelrevio.MyPasswordApp.Models.ApiV2;
using Pelrevio.MyPasswordApp.Services;
using System;
using System.Net.Http;

namespace Pelrevio.MyPasswordApp.Helpers
{
    public static class SSOHelper
    {
        public static string GetRedirectURL(string ssoURL)
        {
            try
            {
                var uri = new Uri(ssoURL);
                var queryParams = System.Web.HttpUtility.ParseQueryString(uri.Query);
                // A well-formed URI without redirect_uri yields null here, not the empty string
                // the catch returns.
                return queryParams["redirect_uri"];
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static string GetSSOCode(string ssoRedirect)
        {
            try
            {
                var uri = new Uri(ssoRedirect);
                var queryParams = System.Web.HttpUtility.ParseQueryString(uri.Query);
                return queryParams["code"];
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static string GetSSOLoginPage(string datacenter)
        {
            try
            {
                var http = new HttpClient();
                var url = $"{(AppSettings.IsLocalBox ? "http://" : "https://")}{datacenter}/api/v2/sso/loginUrl";
                if (!AppSettings.LoggedIn)
                {
                    url += "?forceLogin=true";
                }
                url = GetCloverUri(url);
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                var resp = http.SendAsync(request).Result;
                var content = resp.Content.ReadAsStringAsync().Result;
                var data = (APISSOLoginURL)Newtonsoft.Json.JsonConvert.DeserializeObject(content, typeof(APISSOLoginURL));
                // A reply with success false gives the same empty result as a network or parse
                // failure, so callers cannot tell them apart.
                if (!data.success)
                {
                    return "";
                }
                return data.ssoUrl;
            }
            catch (Exception)
            {

            }
            return "";
        }

        /// <summary>
        /// Example: a local URL on port 82 becomes the same URL on port 81. Replace rewrites every
        /// match anywhere in the string, not only in the host.
        /// </summary>
        private static string GetCloverUri(string url)
        {
            if (AppSettings.IsLocalBox)
            {
                return url.Replace(":82", ":81");
            }

            return url.Replace(".pelreviomsp", "-clover.pelreviomsp");
        }


    }
}
