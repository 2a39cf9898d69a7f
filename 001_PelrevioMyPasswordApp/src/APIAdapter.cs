/*
 * Wraps the password server's HTTP API for the app: login by password, MFA or SSO, token refresh,
 * and reading and saving clients, credentials, folders, TOTP keys and documents. Each call builds
 * a URL from a template that holds the user's datacenter host. The template is either the v2
 * route, which always goes to its clover host, or the older route, and the app version is added as
 * "identifier" before the request goes out through the shared HttpClient. The login methods fill
 * ApiTokens and UserLogin and then call SaveSession. That rebuilds the HttpClient with the access
 * token as its "x-access-token" header, and stores both values when RememberMe is on; the older
 * routes pass the legacy token in the query instead. The private senders retry a request once when
 * the server answers 400 with the expired-token code and a refresh succeeds.
 */
using Newtonsoft.Json;
using Pelrevio.MyPasswordApp.Models;
using Pelrevio.MyPasswordApp.Models.ApiV2;
using Pelrevio.MyPasswordApp.Services;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Xamarin.Forms;

namespace Pelrevio.MyPasswordApp
{
    public class APIAdapter
    {
        /// <summary>
        /// Set from stored settings by LoadSession or from the login passed to the constructor. Its
        /// Datacenter is the host placed in every URL, so it must be set before any request is
        /// built.
        /// </summary>
        public UserLogin UserLogin;
        public System.Version AppVersion { get; set; }
        /// <summary>
        /// Holds the access, refresh, legacy and MFA tokens and the expiry string. The login, MFA
        /// and refresh methods write it; header and query building read it.
        /// </summary>
        protected ApiTokens ApiTokens;
        /// <summary>
        /// Replaced rather than changed whenever the access token changes: SaveSession and
        /// LoadSession create a new client that carries the token as a default header. Code that
        /// reads this field after a refresh gets the new client.
        /// </summary>
        protected HttpClient HttpClient;

        /// <summary>
        /// The first placeholder takes the datacenter host and the second the route. A local box
        /// uses plain http and any other host uses https; the v2 template differs only by the extra
        /// "v2/" segment.
        /// </summary>
        private string URLGETTEMPLATE = AppSettings.IsLocalBox ? "http://{0}/api/{1}" : "https://{0}/api/{1}";
        private string URLGETTEMPLATEV2 = AppSettings.IsLocalBox ? "http://{0}/api/v2/{1}" : "https://{0}/api/v2/{1}";
        public string AppKey = "YOUR_APP_KEY";

        /// <summary>
        /// Minutes of margin. IsSessionActive treats a token that expires within this window as
        /// already due for refresh.
        /// </summary>
        private const int TOKEN_REFRESH_CHECK_BUFFER = 5;
        /// <summary>
        /// Page size sent as "limit" for clients and credentials, and the divisor
        /// GetResultForPaginatedRequest uses to work out the page count.
        /// </summary>
        private const int PASSWORD_LIMIT = 500;
        /// <summary>
        /// Compared with the Code field of a v2 reply body. A 400 reply that carries it makes the
        /// senders refresh and retry once.
        /// </summary>
        private const string EXPIRED_TOKEN_ERROR_CODE = "1004";

        /// <summary>
        /// Starts without a stored session: empty tokens, a client with no access-token header, and
        /// a UserLogin that stays null until a caller assigns it.
        /// </summary>
        public APIAdapter()
        {
            ApiTokens = new ApiTokens();
            // The running app's version, sent as the "identifier" query value on every URL.
            AppVersion = new System.Version(
                global::Version.Plugin.CrossVersion.Current.Version);
            HttpClient = new HttpClient();
        }

        /// <summary>
        /// Restores any remembered session first, then lets a login with a username replace the
        /// stored one. Only UserLogin is replaced; the tokens and the HttpClient keep what
        /// LoadSession set.
        /// </summary>
        public APIAdapter(UserLogin login)
        {
            LoadSession();

            if (login != null && !string.IsNullOrEmpty(login.Username))
            {
                //If login is present - overwrite UserLogin
                //This is to handle the login screen requiring username + password
                this.UserLogin = login;
            }
        }

        /// <summary>
        /// Must run after every change to ApiTokens.V2AuthToken, because requests carry the token
        /// only through the client built here. Values are written to AppSettings only when
        /// RememberMe is on, but the client is rebuilt either way.
        /// </summary>
        private void SaveSession()
        {
            if (AppSettings.RememberMe)
            {
                AppSettings.StoredUserLogin = this.UserLogin;
                AppSettings.ApiTokens = this.ApiTokens;
            }

            // Built even without RememberMe, so the in-memory token is used for the rest of this
            // session.
            this.HttpClient = new HttpClient();
            this.HttpClient.DefaultRequestHeaders.Add("x-access-token", this.ApiTokens.V2AuthToken);
        }

        /// <summary>
        /// With RememberMe on, restores the login and tokens, registers them with the platform
        /// bridge and builds a client that carries the stored access token. Otherwise it starts
        /// with empty tokens and a client without that header, and leaves UserLogin as it was.
        /// </summary>
        private void LoadSession()
        {
            AppVersion = new System.Version(
                global::Version.Plugin.CrossVersion.Current.Version);

            if (AppSettings.RememberMe)
            {
                UserLogin = AppSettings.StoredUserLogin;
                ApiTokens = AppSettings.ApiTokens;

                //This sets up the native bridge class that will be used in Autofill
                DependencyService.Get<IDeviceAction>().SetUser(
                    UserLogin,
                    UserLogin.Datacenter,
                    AppVersion.ToString(),
                    UserLogin.EncryptedPassphrase,
                    ApiTokens);
                HttpClient = new HttpClient();
                HttpClient.DefaultRequestHeaders.Add("x-access-token", ApiTokens.V2AuthToken);
                // Returning here keeps the code below from replacing the tokens that were just
                // restored.
                return;
            }

            HttpClient = new HttpClient();
            ApiTokens = new ApiTokens();
        }

        /// <summary>
        /// Builds a URL for the older, non-v2 routes. The clover host is used only when isClover is
        /// true. The app version is added as "identifier", replacing any value already there.
        /// </summary>
        private Uri GetInitializedUri(string transactionType, bool isClover = false)
        {
            string url = string.Format(URLGETTEMPLATE, UserLogin.Datacenter, transactionType);
            if (isClover)
            {
                url = GetCloverUri(url);
            }

            Uri uri = new Uri(url);
            uri = AddUpdateQuery(uri, "identifier", AppVersion.ToString());

            return uri;
        }

        /// <summary>
        /// Same as GetInitializedUri but for v2 routes, and always on the clover host. A route may
        /// carry its own query, as "passwords/42?decrypt=true" does; that query is kept and
        /// "identifier" is appended after it.
        /// </summary>
        private Uri V2GetInitializedUri(string transactionType)
        {
            string url = string.Format(URLGETTEMPLATEV2, UserLogin.Datacenter, transactionType);
            url = GetCloverUri(url);
            Uri uri = new Uri(url);
            uri = AddUpdateQuery(uri, "identifier", AppVersion.ToString());

            return uri;
        }

        /// <summary>
        /// Maps a host to its clover variant. On a local box port 82 becomes 81; elsewhere
        /// ".pelreviomsp" becomes "-clover.pelreviomsp". A URL that matches neither pattern is
        /// returned unchanged.
        /// </summary>
        private string GetCloverUri(string url)
        {
            if (AppSettings.IsLocalBox)
            {
                return url.Replace(":82", ":81");
            }
            else
            {
                return url.Replace(".pelreviomsp", "-clover.pelreviomsp");
            }
        }

        /// <summary>
        /// Asks the older "version" route for the server's API version. A body of exactly "false"
        /// counts as failure and makes the method return null. Any other body is parsed as
        /// APIVersion, and its version becomes Data.
        /// </summary>
        private async Task<Results> GetVersion()
        {
            string transactionType = "version";
            Uri uri = GetInitializedUri(transactionType);
            string result = await GetResponseAsync(uri.AbsoluteUri);
            Results results = new Results { Success = result != "false" };
            if (!(results.Success))
            {
                results.Message = "Error communicating with pelrevio server: " + UserLogin.Datacenter;
                return null;
            }
            var apiVersion = (APIVersion)JsonConvert.DeserializeObject(result, typeof(APIVersion));
            results.Data = apiVersion.Results.Version;
            return results;
        }

        /// <summary>
        /// Exchanges an SSO code for tokens. UserLogin.Passphrase is sent as the organization key,
        /// and on success the server's email and user id replace the username and id on UserLogin.
        /// </summary>
        public Results SSOAuthentication(string scope, string ssoCode)
        {
            string transactionType = "sso/auth";
            var uri = V2GetInitializedUri(transactionType);
            List<KeyValuePair<string, string>> paramz = new List<KeyValuePair<string, string>>();
            paramz = AddPostParam(paramz, "code", ssoCode);
            paramz = AddPostParam(paramz, "organizationKey", UserLogin.Passphrase);
            paramz = AddPostParam(paramz, "app_token", AppKey);
            paramz = AddPostParam(paramz, "scope", scope);

            // An empty or null reply skips to the failure result at the end.
            var response = Send(uri.AbsoluteUri, "POST", paramz);
            if (!string.IsNullOrEmpty(response))
            {
                var authResults = (APISsoAuthentication)JsonConvert.DeserializeObject(response, typeof(APISsoAuthentication));
                if (!authResults.Success)
                {
                    return new Results { Success = false };
                }
                else
                {
                    ApiTokens.V2RefreshToken = authResults.Refresh_Token;
                    ApiTokens.V2AuthToken = authResults.Access_Token;
                    ApiTokens.LegacyToken = authResults.Legacy_Token;
                    ApiTokens.Expiry = authResults.Expiry_Time;

                    UserLogin.EncryptedPassphrase = authResults.Encrypted_Passphrase;

                    UserLogin.Username = authResults.User_Email;
                    UserLogin.UserId = authResults.User_Id;

                    // SaveSession runs before the bridge is updated, so the stored settings and
                    // the new client already hold the fresh tokens.
                    SaveSession();

                    //This sets up the native bridge class that will be used in Autofill
                    DependencyService.Get<IDeviceAction>().SetUser(
                        UserLogin,
                        UserLogin.Datacenter,
                        AppVersion.ToString(),
                        UserLogin.EncryptedPassphrase,
                        ApiTokens);

                    return new Results { Success = true };
                }
            }
            return new Results { Success = false };
        }

        /// <summary>
        /// First step of password login. A success without MFA fields finishes the login the same
        /// way SSOAuthentication does. A success that carries an MFA key or type stores the key and
        /// returns Success false with MFAMethod set; the caller must then call V2AuthMFA with the
        /// user's code.
        /// </summary>
        public Results V2UserAuthentication(string scope)
        {
            string transactionType = "auth/consolidated_user_token";
            var uri = V2GetInitializedUri(transactionType);
            List<KeyValuePair<string, string>> paramz = new List<KeyValuePair<string, string>>();
            paramz = AddPostParam(paramz, "email", UserLogin.Username);
            paramz = AddPostParam(paramz, "organization_key", UserLogin.Passphrase);
            paramz = AddPostParam(paramz, "password", UserLogin.Password);
            paramz = AddPostParam(paramz, "scope", scope);
            paramz = AddPostParam(paramz, "app_token", AppKey);

            // PostURLResponse has no try block, so a network failure here throws to the caller
            // instead of returning a failure result.
            var result = PostURLResponse(uri.AbsoluteUri, paramz);
            if (!string.IsNullOrEmpty(result))
            {
                var authResults = (APIV2Authentication)JsonConvert.DeserializeObject(result, typeof(APIV2Authentication));
                if (!authResults.Success)
                {
                    return new Results { Success = false };
                }
                else
                {
                    // If either MFA field is non-empty, the login takes the MFA path.
                    if (string.IsNullOrEmpty(authResults.Mfa_Key) && string.IsNullOrEmpty(authResults.Mfa_Type))
                    {
                        //No MFA key present - auth is done
                        ApiTokens.V2RefreshToken = authResults.Refresh_Token;
                        ApiTokens.V2AuthToken = authResults.Access_Token;
                        ApiTokens.LegacyToken = authResults.Legacy_Token;
                        ApiTokens.Expiry = authResults.Expiry_Time;

                        UserLogin.EncryptedPassphrase = authResults.Encrypted_Passphrase;
                    }
                    else
                    {
                        //MFA key is present, return result requiring MFA
                        ApiTokens.V2MfaKey = authResults.Mfa_Key;
                        // Nothing is saved here: tokens and the client keep their earlier values
                        // until V2AuthMFA succeeds.
                        return new Results { Success = false, MFAMethod = authResults.Mfa_Type };
                    }

                    SaveSession();

                    //This sets up the native bridge class that will be used in Autofill
                    DependencyService.Get<IDeviceAction>().SetUser(
                        UserLogin,
                        UserLogin.Datacenter,
                        AppVersion.ToString(),
                        UserLogin.EncryptedPassphrase,
                        ApiTokens);

                    return new Results { Success = true };
                }
            }
            return new Results { Success = false };
        }

        /// <summary>
        /// Second step after V2UserAuthentication asked for MFA: sends the user's code together
        /// with the MFA key stored by that call. On success the tokens and the encrypted passphrase
        /// are stored and registered as they are for a login without MFA.
        /// </summary>
        public Results V2AuthMFA(string code)
        {
            string transactionType = "auth/consolidated_mfa";
            var uri = V2GetInitializedUri(transactionType);
            List<KeyValuePair<string, string>> paramz = new List<KeyValuePair<string, string>>();
            paramz = AddPostParam(paramz, "mfa_code", code);
            paramz = AddPostParam(paramz, "mfa_key", ApiTokens.V2MfaKey);
            paramz = AddPostParam(paramz, "app_token", AppKey);

            var result = PostURLResponse(uri.AbsoluteUri, paramz);
            if (!string.IsNullOrEmpty(result))
            {
                var mfaResult = (APIV2Authentication)JsonConvert.DeserializeObject(result, typeof(APIV2Authentication));
                if (!mfaResult.Success)
                {
                    return new Results { Success = false };
                }
                else
                {
                    ApiTokens.V2RefreshToken = mfaResult.Refresh_Token;
                    ApiTokens.V2AuthToken = mfaResult.Access_Token;
                    ApiTokens.LegacyToken = mfaResult.Legacy_Token;
                    ApiTokens.Expiry = mfaResult.Expiry_Time;

                    UserLogin.EncryptedPassphrase = mfaResult.Encrypted_Passphrase;

                    SaveSession();

                    //This sets up the native bridge class that will be used in Autofill
                    DependencyService.Get<IDeviceAction>().SetUser(
                        UserLogin,
                        UserLogin.Datacenter,
                        AppVersion.ToString(),
                        UserLogin.EncryptedPassphrase,
                        ApiTokens);

                    return new Results { Success = true };
                }
            }
            return new Results { Success = false };
        }

        /// <summary>
        /// Gets a new access token. The refresh token and the legacy token are left as they were;
        /// only the access token and the expiry are replaced. Returns false on an empty reply or
        /// when the server refuses. One refresh runs at a time, since the page tasks share the
        /// tokens and the client.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private bool RefreshToken()
        {
            string transactionType = "auth/refresh";
            var uri = V2GetInitializedUri(transactionType);
            List<KeyValuePair<string, string>> paramz = new List<KeyValuePair<string, string>>();
            paramz = AddPostParam(paramz, "refresh_token", ApiTokens.V2RefreshToken);
            paramz = AddPostParam(paramz, "access_token", ApiTokens.V2AuthToken);

            var result = PostURLResponse(uri.AbsoluteUri, paramz);

            if (!string.IsNullOrEmpty(result))
            {
                var refreshResult = (APIV2Authentication)JsonConvert.DeserializeObject(result, typeof(APIV2Authentication));
                if (refreshResult.Success)
                {
                    ApiTokens.V2AuthToken = refreshResult.Access_Token;
                    ApiTokens.Expiry = refreshResult.Expiry_Time;

                    // SaveSession rebuilds the HttpClient, so a sender's retry, which reads the
                    // field again, goes out with the new token.
                    SaveSession();

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when the stored expiry is more than five minutes away, or when a refresh succeeds.
        /// Example: expiry 12:04 and now 12:00 gives 12:04 &gt; 12:05, which is false, so a refresh
        /// is tried. With no expiry stored it returns false without trying a refresh.
        /// </summary>
        public bool IsSessionActive()
        {
            if (ApiTokens.Expiry != null)
            {
                if (DateTime.Parse(ApiTokens.Expiry) > DateTime.UtcNow.AddMinutes(TOKEN_REFRESH_CHECK_BUFFER))
                {
                    return true;
                }
                else if (RefreshToken())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gathers clients in two stages, all on one URL that sets name order, ascending, the page
        /// limit and the active state. If any request or parse throws, the exception is logged and
        /// null is returned.
        /// </summary>
        public IList<Client> GetListOfClients(bool? isVault = null)
        {
            string transactionType = "clients";
            var uri = V2GetInitializedUri(transactionType);
            var page = 1;
            uri = AddUpdateQuery(uri, "orderBy", "name");
            uri = AddUpdateQuery(uri, "ascending", "1");
            uri = AddUpdateQuery(uri, "limit", PASSWORD_LIMIT.ToString());
            uri = AddUpdateQuery(uri, "page", page.ToString());
            uri = AddUpdateQuery(uri, "state", "active");

            try
            {
                var listOfClients = new List<Client>();

                // This first reply is read as a bare JSON array, and only the clients flagged as
                // vaults or company vaults are kept from it.
                var tmpList = (List<Client>)JsonConvert.DeserializeObject(GetResponse(uri.AbsoluteUri), typeof(List<Client>));

                listOfClients.AddRange(tmpList.Where(x => x.Is_Company_Vault || x.IsVault));

                // From here the route answers in the paged v2 envelope. Paging starts at the
                // "page" value already set, 1, and every client of each page is appended.
                uri = AddUpdateQuery(uri, "requestType", "clients");

                bool lastPageReached = false;

                // Stops at the first unsuccessful reply or empty page.
                while (!lastPageReached)
                {
                    var response = (APIV2Response<Client>)JsonConvert.DeserializeObject(GetResponse(uri.AbsoluteUri), typeof(APIV2Response<Client>));
                    if (response.success && response.data.Count > 0)
                    {
                        listOfClients.AddRange(response.data);
                        page++;
                        uri = AddUpdateQuery(uri, "page", page.ToString());
                    }
                    else
                    {
                        lastPageReached = true;
                    }
                }

                return listOfClients;
            }
            catch (Exception e)
            {
                Logger.WriteLog("Failed to retrieve client list", e);
                return null;
            }
        }

        /// <summary>
        /// The request is outside the try, so a failed Send throws to the caller; only a parse
        /// failure is logged and turned into null.
        /// </summary>
        public APIV2CredentialTypeList GetCredentialTypes()
        {
            string transactionType = "credential_types";
            var uri = V2GetInitializedUri(transactionType);

            var response = Send(uri.AbsoluteUri, "GET");

            try
            {
                return (APIV2CredentialTypeList)JsonConvert.DeserializeObject(response, typeof(APIV2CredentialTypeList));
            }
            catch (Exception e)
            {
                Logger.WriteLog("Failed to retrieve credential list", e);
                return null;
            }

        }

        /// <summary>
        /// No try block, so an unparsable body throws. A parsed reply with Success false gives
        /// null.
        /// </summary>
        public OrganizationBranding GetOrganizationBranding()
        {
            string transactionType = "branding";
            var uri = V2GetInitializedUri(transactionType);

            var orgBrand = (APIOrganizationBranding)JsonConvert.DeserializeObject(GetResponse(uri.AbsoluteUri), typeof(APIOrganizationBranding));

            if (!orgBrand.Success)
            {
                return null;
            }

            return orgBrand.Data;
        }

        /// <summary>
        /// Each inner list is one page of up to 500 credentials. Pages come back in no fixed order.
        /// Null when the first page fails, so the caller can try again.
        /// </summary>
        public List<List<Credential>> GetListOfClientWithPasswords()
        {
            // The "page" entry is both a query value and the page that
            // GetResultForPaginatedRequest counts on from.
            var requestParams = new List<KeyValuePair<string, string>>();
            requestParams.Add(new KeyValuePair<string, string>("requestType", "search"));
            requestParams.Add(new KeyValuePair<string, string>("limit", PASSWORD_LIMIT.ToString()));
            requestParams.Add(new KeyValuePair<string, string>("page", "1"));
            requestParams.Add(new KeyValuePair<string, string>("state", "active"));

            // The null-conditional keeps a null from the pager as null rather than turning it into
            // an empty list.
            return GetResultForPaginatedRequest<Credential>("passwords", requestParams)?.ToList();
        }

        /// <summary>
        /// Fetches the first page on the calling thread. When the reported total is larger than one
        /// page, it fetches the other pages in parallel and waits for all of them. Each page's data
        /// list is added whole to the bag, while pages that throw or answer unsuccessfully are
        /// logged or skipped, so the bag can hold fewer pages than the count implies. Null comes
        /// back when the first request or its parse throws.
        /// </summary>
        public ConcurrentBag<List<T>> GetResultForPaginatedRequest<T>(string transactionType, List<KeyValuePair<string, string>> requestParams)
        {
            string page = "1";
            int totalPasswordCount = 0, totalPageCount = 0;
            var listOfRecords = new ConcurrentBag<List<T>>();
            var uri = V2GetInitializedUri(transactionType);

            foreach (var param in requestParams)
            {
                uri = AddUpdateQuery(uri, param.Key, param.Value);

                // Remembers the caller's starting page so the parallel loop begins after it.
                if (param.Key == "page")
                {
                    page = param.Value;
                }
            }
            try
            {
                var result = (APIV2Response<T>)JsonConvert.DeserializeObject(Send(uri.AbsoluteUri, "GET"), typeof(APIV2Response<T>));
                // An unsuccessful first reply leaves the bag empty and the page count at 0, so an
                // empty bag comes back rather than null.
                if (result.success)
                {
                    listOfRecords.Add(result.data);
                    totalPasswordCount = result.count;
                    
                    // The total is compared with the limit in the reply, and the pages are counted
                    // with PASSWORD_LIMIT, rounding up. Example: a count of 1234 gives 1234 / 500
                    // = 2 with remainder 234, so 3 pages. With a start page of 1 the loop then
                    // fetches pages 2 and 3.
                    if (totalPasswordCount > result.limit)
                    {
                        totalPageCount = totalPasswordCount / PASSWORD_LIMIT;

                        if (totalPasswordCount % PASSWORD_LIMIT != 0)
                        {
                            totalPageCount++;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteLog("Failed to retrieve password list", e);
                return null;
            }

            if (totalPageCount > 0)
            {
                var tasks = new List<Task>();
                // Lets at most 20 page requests run at once. Each task waits here before building
                // its request and releases the slot in finally, even if the request throws.
                var throttler = new SemaphoreSlim(20);

                //We can pages -1 because we already have one page from above
                //That page could be the only page and not require these tasks
                for (var i = int.Parse(page) + 1; i <= totalPageCount; i++)
                {
                    // The page number is passed in as the task's state object rather than
                    // captured. A for loop shares one variable i, so a lambda that read it later
                    // would see a later value.
                    tasks.Add(Task.Factory.StartNew((args) =>
                    {
                        throttler.Wait();

                        // Each task rebuilds the URL from the caller's parameters without "page"
                        // and then sets its own page, so the tasks share no Uri.
                        var newUri = V2GetInitializedUri(transactionType);
                        foreach (var param in requestParams)
                        {
                            if (param.Key != "page")
                            {
                                newUri = AddUpdateQuery(newUri, param.Key, param.Value);
                            }
                        }
                        // The state is an anonymous object, so its currentPage property is read
                        // through dynamic.
                        newUri = AddUpdateQuery(newUri, "page", ((dynamic)args).currentPage);

                        try
                        {
                            // Send uses the shared HttpClient, and it can start a synchronized
                            // token refresh if this page hits an expired token.
                            var result = (APIV2Response<T>)JsonConvert.DeserializeObject(Send(newUri.AbsoluteUri, "GET"), typeof(APIV2Response<T>));
                            if (result.success)
                            {
                                listOfRecords.Add(result.data);
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.WriteLog("Failed to load password list", e);
                        }
                        finally
                        {
                            throttler.Release();
                        }
                    }, new { currentPage = i.ToString() }));
                }

                // Blocks the calling thread until every page task ends. A page whose request or
                // parse fails is only logged inside its task.
                Task.WaitAll(tasks.ToArray());
            }

            return listOfRecords;
        }

        /// <summary>
        /// Older route, with the legacy token in the query. Any failure is logged and gives 0,
        /// which a caller cannot tell apart from an organization with no passwords.
        /// </summary>
        public int GetPasswordCount()
        {
            string transactionType = "organization/password_count";
            var uri = GetInitializedUri(transactionType);
            uri = AddQuery(uri, "token", ApiTokens.LegacyToken);

            try
            {
                var passwordCountResults = (APIPasswordCountReturn)JsonConvert.DeserializeObject(GetResponse(uri.AbsoluteUri), typeof(APIPasswordCountReturn));

                return passwordCountResults.results.password_count;

            }
            catch (Exception e)
            {
                Logger.WriteLog("Failed to retrieve password count", e);

                return 0;
            }
        }

        /// <summary>
        /// Reads the current TOTP code for a credential from the clover host of the older route. An
        /// unsuccessful reply or any exception gives an empty string, and nothing is logged.
        /// </summary>
        public string GetTOTPCode(string passwordID, string username)
        {
            string transactionType = "totp/getCode";
            var uri = GetInitializedUri(transactionType, true);
            uri = AddQuery(uri, "token", ApiTokens.LegacyToken);
            uri = AddQuery(uri, "passwordId", passwordID);

            try
            {
                var totpResults = (APITotp)JsonConvert.DeserializeObject(GetResponse(uri.AbsoluteUri), typeof(APITotp));

                if (totpResults.success)
                {
                    return totpResults.code;
                }

                return "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Stores a TOTP secret for a credential. The legacy token goes in the query, and the id,
        /// secret and username go in the form body. Returns the server's success flag, or false
        /// after logging when the request or parse throws.
        /// </summary>
        public bool AddTOTPCode(string passwordID, string username, string setupCode)
        {
            string transactionType = "totp/saveKey";
            var uri = GetInitializedUri(transactionType, true);
            uri = AddQuery(uri, "token", ApiTokens.LegacyToken);
            var paramz = new List<KeyValuePair<string, string>>();
            paramz = AddPostParam(paramz, "passwordId", passwordID);
            paramz = AddPostParam(paramz, "secretKey", setupCode);
            paramz = AddPostParam(paramz, "username", username);

            try
            {
                var data = PostURLResponse(uri.AbsoluteUri, paramz);
                var totpSaveCodeResults = (APITotp)JsonConvert.DeserializeObject(data, typeof(APITotp));

                return totpSaveCodeResults.success;
            }
            catch (Exception e)
            {
                Logger.WriteLog("Failed to save totp key", e);
                return false;
            }
        }

        /// <summary>
        /// Sends a DELETE straight through HttpClient and not through the senders, so an
        /// expired-token reply here is not refreshed and retried.
        /// </summary>
        public bool DeleteTOTPCode(string passwordID)
        {
            string transactionType = "totp/removeKey";
            var uri = GetInitializedUri(transactionType, true);
            uri = AddQuery(uri, "token", ApiTokens.LegacyToken);
            uri = AddQuery(uri, "passwordId", passwordID);

            try
            {
                var data = HttpClient.DeleteAsync(uri.AbsoluteUri).Result.Content.ReadAsStringAsync().Result;
                var totpDeleteCodeResults = (APITotp)JsonConvert.DeserializeObject(data, typeof(APITotp));

                return totpDeleteCodeResults.success;
            }
            catch (Exception e)
            {
                Logger.WriteLog("Failed to delete totp code", e);
                return false;
            }
        }

        /// <summary>
        /// Blocking counterpart of GetPasswordFromId. The route carries decrypt=true, so the reply
        /// holds the password itself. Null comes back on an unsuccessful reply or after a logged
        /// exception.
        /// </summary>
        public string GetPasswordFromIdNonAsync(long passwordId)
        {
            string transactionType = $"passwords/{passwordId}?decrypt=true";
            var uri = V2GetInitializedUri(transactionType);
            APIV2PasswordView apiViewPassword = null;

            try
            {
                apiViewPassword = (APIV2PasswordView)JsonConvert.DeserializeObject(
                    Send(uri.AbsoluteUri, "GET", null, false),
                    typeof(APIV2PasswordView));

                if (apiViewPassword.Success)
                {
                    return apiViewPassword.Password;
                }

                return null;
            }
            catch (Exception e)
            {
                Logger.WriteLog("Failed to view password", e);
                return null;
            }
        }

        /// <summary>
        /// Awaits SendAsync instead of blocking; otherwise it works like GetPasswordFromIdNonAsync.
        /// </summary>
        public async Task<string> GetPasswordFromId(long passwordId)
        {
            string transactionType = $"passwords/{passwordId}?decrypt=true";
            var uri = V2GetInitializedUri(transactionType);

            try
            {
                var apiViewPassword = (APIV2PasswordView)JsonConvert.DeserializeObject(
                    await SendAsync(uri.AbsoluteUri, "GET", null, false),
                    typeof(APIV2PasswordView));

                if (apiViewPassword.Success)
                {
                    return apiViewPassword.Password;
                }

                return null;
            }
            catch (Exception e)
            {
                Logger.WriteLog("Failed to view password", e);
                return null;
            }
        }

        /// <summary>
        /// The request sits outside the try, so only parse failures are logged and turned into
        /// null.
        /// </summary>
        public APIV2PermissionList GetPermissions()
        {
            string transactionType = "permissions";
            var uri = V2GetInitializedUri(transactionType);
            var response = Send(uri.AbsoluteUri, "GET");

            try
            {
                return (APIV2PermissionList)JsonConvert.DeserializeObject(response, typeof(APIV2PermissionList));
            }
            catch (Exception e)
            {
                Logger.WriteLog("Failed to retrieve permission list", e);
                return null;
            }
        }

        /// <summary>
        /// A reply that contains an empty folders object is answered with a new, empty
        /// APIV2FolderList without being parsed; any other reply is parsed. A failed request or
        /// parse is logged and gives null.
        /// </summary>
        public APIV2FolderList GetOrgFolders()
        {
            string transactionType = "folders";
            var uri = V2GetInitializedUri(transactionType);

            try
            {
                var response = Send(uri.AbsoluteUri, "GET");
                if (response.Contains("{\"data\":{\"folders\":[]}}"))
                {
                    return new APIV2FolderList();
                }

                return (APIV2FolderList)JsonConvert.DeserializeObject(response, typeof(APIV2FolderList));
            }
            catch (Exception e)
            {
                Logger.WriteLog("Failed to retrieve folders", e);
                return null;
            }
        }

        /// <summary>
        /// Sends PATCH to the credential's disable route through the blocking Send. On failure the
        /// server's message is copied into the result.
        /// </summary>
        public async Task<Results> DisableCredential(Credential apiPassword)
        {
            string transactionType = "passwords/" + apiPassword.Id.ToString() + "/disable";
            var uri = V2GetInitializedUri(transactionType);
            var result = (APIDisablePasswordReturn)JsonConvert.DeserializeObject(
                Send(uri.AbsoluteUri, "PATCH"),
                typeof(APIDisablePasswordReturn));
            Results returnValue = new Results { Success = result.Success };
            if (!(result.Success))
            {
                returnValue.Message = result.message;
            }
            return returnValue;
        }

        /// <summary>
        /// An Id above 0 updates with PATCH on passwords/{id}; otherwise a POST on the client's
        /// passwords route creates the credential. Example: Id 42 gives PATCH passwords/42, and Id
        /// 0 with Client_Id 7 gives POST clients/7/passwords.
        /// </summary>
        public async Task<Results> SavePassword(Credential apiPassword)
        {
            string transactionType;

            if (apiPassword.Id > 0)
            {
                transactionType = "passwords/" + apiPassword.Id.ToString();
            }
            else
            {
                transactionType = "clients/" + apiPassword.Client_Id.ToString() + "/passwords";
            }

            var uri = V2GetInitializedUri(transactionType);

            var postData = new List<KeyValuePair<string, string>>();
            // The same eight fields go in the form body for both create and update.
            postData = AddPostParam(postData, "password", apiPassword.Password);
            postData = AddPostParam(postData, "clientId", apiPassword.Client_Id.ToString());
            postData = AddPostParam(postData, "username", apiPassword.Username);
            postData = AddPostParam(postData, "description", apiPassword.Description);
            postData = AddPostParam(postData, "credentialTypeId", apiPassword.CredentialId.ToString());
            postData = AddPostParam(postData, "url", apiPassword.URL);
            postData = AddPostParam(postData, "notes", apiPassword.Notes);
            postData = AddPostParam(postData, "folderId", apiPassword.Folder_Id.ToString());

            var httpMethod = apiPassword.Id > 0 ? "PATCH" : "POST";
            var result = (APIV2PasswordReturn)JsonConvert.DeserializeObject(
                await SendAsync(uri.AbsoluteUri, httpMethod, postData),
                typeof(APIV2PasswordReturn));

            var returnValue = new Results { Success = result.Success };
            if (!result.Success)
            {
                returnValue.Message = "Failed to save password";
            }
            else
            {
                // The new or updated id comes from data when that is present, otherwise from
                // credential.
                returnValue.Id = result.data != null ? result.data.Id.Value : result.credential.Id.Value;
            }
            return returnValue;
        }

        /// <summary>
        /// An existing folder (Id above 0) is updated with PUT on .../folders/{id}, and a new one
        /// is created with POST on the client's folders route. Only the name and, when it is set,
        /// the parent id are sent, so a folder without Parent_Id sends no parentId at all.
        /// </summary>
        public async Task<Results> SaveFolder(Folder folder)
        {
            bool folderExists = folder.Id > 0;
            string transactionType = "clients/" + folder.Client_Id.ToString() + "/passwords/folders";
            var httpMethod = "POST";

            if (folderExists)
            {
                httpMethod = "PUT";
                transactionType = transactionType + "/" + folder.Id.ToString();
            }

            var uri = V2GetInitializedUri(transactionType);

            var postData = new List<KeyValuePair<string, string>>();
            postData = AddPostParam(postData, "folderName", folder.Name);

            if (folder.Parent_Id.HasValue)
            {
                postData = AddPostParam(postData, "parentId", folder.Parent_Id.ToString());
            }

            var result = (APIV2FolderReturn)JsonConvert.DeserializeObject(
                await SendAsync(uri.AbsoluteUri, httpMethod, postData),
                typeof(APIV2FolderReturn));

            var returnValue = new Results { Success = result.Success };
            if (!result.Success)
            {
                returnValue.Message = result.Message;
            }
            else
            {
                returnValue.Id = result.FolderId;
            }
            return returnValue;
        }

        public async Task<Results> SaveCredentialType(CredentialType credentialType)
        {
            string transactionType = "credential/save";
            // Older route with the legacy token in the query. The reply reports success as Status
            // and the new id in results.
            var uri = GetInitializedUri(transactionType);
            uri = AddQuery(uri, "token", ApiTokens.LegacyToken);
            var postData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("name", credentialType.Name)
            };
            var result = (ApiCredentialTypeReturn)JsonConvert.DeserializeObject(
                await PostURLResponseAsync(uri.AbsoluteUri, postData),
                typeof(ApiCredentialTypeReturn));
            Results returnValue = new Results { Success = result.Status };
            if (!(result.Status))
            {
                returnValue.Message = result.Error;
            }
            else
            {
                returnValue.Id = result.results.Id;
            }
            return returnValue;
        }

        /// <summary>
        /// Asks the server to generate a password and returns it, or null on an unsuccessful reply
        /// or after a logged exception.
        /// </summary>
        public async Task<string> GetRandomPassword()
        {
            string transactionType = "passwords/generate_password";
            var uri = V2GetInitializedUri(transactionType);

            try
            {
                var result = (APIV2PasswordView)JsonConvert.DeserializeObject(
                    await SendAsync(uri.AbsoluteUri, "GET", null, false),
                    typeof(APIV2PasswordView));

                if (result.Success)
                {
                    return result.Password;
                }

                return null;
            }
            catch (Exception e)
            {
                Logger.WriteLog("Failed to generate password", e);
                return null;
            }
        }

        /// <summary>
        /// Each parameter is added with AddQuery, so a repeated key is sent as several values
        /// instead of replacing the first. There is no try block, so parse failures reach the
        /// caller.
        /// </summary>
        public List<APIDocument> GetDocumentList(List<KeyValuePair<string, string>> parameters)
        {
            string transactionType = "documents/all";
            var uri = V2GetInitializedUri(transactionType);

            foreach (var param in parameters)
            {
                uri = AddQuery(uri, param.Key, param.Value);
            }

            var response = GetResponse(uri.AbsoluteUri, false);
            return ((APIDocumentList)JsonConvert.DeserializeObject(response, typeof(APIDocumentList))).Results;
        }

        /// <summary>
        /// Same pattern as GetDocumentList, returning the Details map of one document.
        /// </summary>
        public Dictionary<string, object> GetDocumentAttributes(List<KeyValuePair<string, string>> parameters)
        {
            string transactionType = "documents/document";
            var uri = V2GetInitializedUri(transactionType);

            foreach (var param in parameters)
            {
                uri = AddQuery(uri, param.Key, param.Value);
            }
            var response = GetResponse(uri.AbsoluteUri, false);
            return ((APIDocumentAttributes)JsonConvert.DeserializeObject(response, typeof(APIDocumentAttributes))).Details;
        }

        /// <summary>
        /// Same pattern again, returning the folder list of the documents route.
        /// </summary>
        public List<Folder> GetDocumentFolders(List<KeyValuePair<string, string>> parameters)
        {
            string transactionType = "documents/folders";
            var uri = V2GetInitializedUri(transactionType);

            foreach (var param in parameters)
            {
                uri = AddQuery(uri, param.Key, param.Value);
            }
            var response = GetResponse(uri.AbsoluteUri, false);
            return ((APIDocumentFolder)JsonConvert.DeserializeObject(response, typeof(APIDocumentFolder))).Results;
        }

        /// <summary>
        /// Posts a log entry through the older template on the clover host, so the route ends in
        /// /api/v2/logger/{type}. pp_request_id is sent only when it is given, and the reply is
        /// discarded.
        /// </summary>
        public void Log(string type, string message, string logPayload, string ppRequestID = null)
        {
            string transactionType = "v2/logger/" + type;
            var uri = GetInitializedUri(transactionType, true);
            var postData = new List<KeyValuePair<string, string>> { };
            postData = AddPostParam(postData, "payload", logPayload);
            postData = AddPostParam(postData, "appToken", AppKey);
            postData = AddPostParam(postData, "message", message);
            if (!string.IsNullOrEmpty(ppRequestID))
            {
                postData = AddPostParam(postData, "pp_request_id", ppRequestID);
            }
            PostURLResponse(uri.AbsoluteUri, postData);
        }

        /// <summary>
        /// Uses its own client with a 15 second limit, so no access-token header is sent. Any
        /// status other than 200, or any exception, including a timeout, gives null.
        /// </summary>
        public async Task<byte[]> DownloadImageAsync(string imageUrl)
        {
            HttpClient client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(15);
            try
            {
                using (HttpResponseMessage httpResponse = await client.GetAsync(imageUrl))
                {
                    if (httpResponse.StatusCode == HttpStatusCode.OK)
                    {
                        return await httpResponse.Content.ReadAsByteArrayAsync();
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception)
            {
                //Not going to log this as if it has an issue it's not that big a deal and can be caused by many things
                return null;
            }
        }

        /// <summary>
        /// Blocking download through HttpWebRequest. The URL is decoded first unless decodeURL is
        /// false, and the request uses no proxy, no caching, no redirects and a 30 second timeout.
        /// Any exception gives null.
        /// </summary>
        public byte[] DownloadImage(string url, bool decodeURL = true)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(decodeURL ? WebUtility.UrlDecode(url) : url);
                request.Proxy = null;
                request.KeepAlive = false;
                request.Credentials = CredentialCache.DefaultCredentials;
                request.ContentType = "image/png";
                request.Method = "GET";
                request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                request.AllowWriteStreamBuffering = false;
                request.AllowAutoRedirect = false;
                request.Timeout = 30000;

                // These ServicePointManager values apply to the whole process, not only to this
                // request.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                var response = (HttpWebResponse)request.GetResponse();
                byte[] result = null;

                using (Stream responseStream = response.GetResponseStream())
                {
                    // Reads one byte at a time until ReadByte returns -1 at the end of the stream,
                    // then copies the collected bytes into an array.
                    int nextByte = -1;
                    List<byte> byteResult = new List<byte>();

                    do
                    {
                        nextByte = responseStream.ReadByte();
                        if (nextByte != -1)
                        {
                            byteResult.Add((byte)nextByte);
                        }

                    } while (nextByte != -1);

                    result = byteResult.ToArray();
                }
                return result;
            }
            catch (Exception)
            {

            }

            return null;
        }

        /// <summary>
        /// Blocking sender used by most v2 calls. It asks for JSON, sends form data only when
        /// postData is given, and returns the body whatever the status. A 400 whose body carries
        /// the expired-token code, followed by a successful refresh, leads to one retry.
        /// </summary>
        private string Send(string url, string httpMethod, List<KeyValuePair<string, string>> postData = null, bool decodeUrl = true)
        {
            var request = new HttpRequestMessage(new HttpMethod(httpMethod), url);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (postData != null)
            {
                request.Content = new FormUrlEncodedContent(postData);
            }

            var response = HttpClient.SendAsync(request).Result;
            var result = response.Content.ReadAsStringAsync().Result;

            if (response.StatusCode == HttpStatusCode.BadRequest && TokenExpired(result) && RefreshToken())
            {
                // An HttpRequestMessage can be sent only once, so the retry builds a new one.
                // Reading HttpClient again picks up the client that SaveSession rebuilt with the
                // new token.
                result = HttpClient.SendAsync(CreateRetryRequest(url, httpMethod, postData)).Result.Content.ReadAsStringAsync().Result;
            }

            return result;
        }

        /// <summary>
        /// Awaited version of Send with the same single retry. postData has no default here, so
        /// callers pass null for a request without a body.
        /// </summary>
        private async Task<string> SendAsync(string url, string httpMethod, List<KeyValuePair<string, string>> postData, bool decodeUrl = true)
        {
            var request = new HttpRequestMessage(new HttpMethod(httpMethod), url);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (postData != null)
            {
                request.Content = new FormUrlEncodedContent(postData);
            }

            var response = await HttpClient.SendAsync(request);
            var result = await response.Content.ReadAsStringAsync();

            if (response.StatusCode == HttpStatusCode.BadRequest && TokenExpired(result) && RefreshToken())
            {
                response = await HttpClient.SendAsync(CreateRetryRequest(url, httpMethod, postData));
                result = await response.Content.ReadAsStringAsync();
            }

            return result;
        }

        /// <summary>
        /// Copies the method, URL, Accept header and form body of the first request into a new
        /// message for the retry.
        /// </summary>
        private HttpRequestMessage CreateRetryRequest(string url, string httpMethod, List<KeyValuePair<string, string>> postData)
        {
            var request = new HttpRequestMessage(new HttpMethod(httpMethod), url);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (postData != null)
            {
                request.Content = new FormUrlEncodedContent(postData);
            }
            return request;
        }

        /// <summary>
        /// Plain GET with the same expired-token retry. Any exception gives null instead of
        /// reaching the caller.
        /// </summary>
        [Obsolete("This function is obsolete. Please use Send or SendAsync", false)]
        private string GetResponse(string url, bool decodeURL = true)
        {
            try
            {
                var response = HttpClient.GetAsync(url).Result;
                var result = response.Content.ReadAsStringAsync().Result;

                if (response.StatusCode == HttpStatusCode.BadRequest && TokenExpired(result) && RefreshToken())
                {
                    return HttpClient.GetAsync(url).Result.Content.ReadAsStringAsync().Result;
                }

                return result;
            }
            catch (Exception)
            {

            }

            return null;
        }

        /// <summary>
        /// Awaited GetResponse. The retry reuses the URL with the client that the refresh rebuilt.
        /// </summary>
        [Obsolete("This function is obsolete. Please use Send or SendAsync", false)]
        private async Task<string> GetResponseAsync(string url, bool decodeURL = true)
        {
            try
            {
                var response = await HttpClient.GetAsync(url);
                var result = await response.Content.ReadAsStringAsync();

                if (response.StatusCode == HttpStatusCode.BadRequest && TokenExpired(result) && RefreshToken())
                {
                    response = await HttpClient.GetAsync(url);
                    result = await response.Content.ReadAsStringAsync();
                }
                return result;
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Form POST with one retry on an expired token. There is no try block, so network errors
        /// throw to the caller.
        /// </summary>
        [Obsolete("This function is obsolete. Please use Send or SendAsync", false)]
        private string PostURLResponse(string url, List<KeyValuePair<string, string>> postData)
        {

            var content = new FormUrlEncodedContent(postData);

            var response = HttpClient.PostAsync(url, content).Result;
            var result = response.Content.ReadAsStringAsync().Result;

            if (response.StatusCode == HttpStatusCode.BadRequest && TokenExpired(result) && RefreshToken())
            {
                // The retry gets its own content, since the first one was disposed once sent.
                return HttpClient.PostAsync(url, new FormUrlEncodedContent(postData)).Result.Content.ReadAsStringAsync().Result;
            }

            return result;
        }

        /// <summary>
        /// Awaited PostURLResponse, but wrapped in a try, so any exception gives null.
        /// </summary>
        [Obsolete("This function is obsolete. Please use Send or SendAsync", false)]
        private async Task<string> PostURLResponseAsync(string url, List<KeyValuePair<string, string>> postData)
        {

            try
            {
                var content = new FormUrlEncodedContent(postData);

                var response = await HttpClient.PostAsync(url, content);
                var result = await response.Content.ReadAsStringAsync();

                if (response.StatusCode == HttpStatusCode.BadRequest && TokenExpired(result) && RefreshToken())
                {
                    response = await HttpClient.PostAsync(url, new FormUrlEncodedContent(postData));
                    result = await response.Content.ReadAsStringAsync();
                }

                return result;
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// True only when the body parses as a v2 base response whose Code equals the expired-token
        /// code. A body that is not JSON, or one that parses to null, ends in the catch and gives
        /// false, so the senders skip the retry.
        /// </summary>
        private bool TokenExpired(string result)
        {
            try
            {
                var response = (APIV2BaseResponse)JsonConvert.DeserializeObject(result, typeof(APIV2BaseResponse));

                return response.Code == EXPIRED_TOKEN_ERROR_CODE;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Adds a value even when the name already exists, so the key can appear more than once in
        /// the query. The value is URL-encoded before it is placed in the collection.
        /// </summary>
        [Obsolete("This function is obsolete. Please use AddUpdateQuery", false)]
        private Uri AddQuery(Uri uri, string name, string value)
        {
            UriBuilder builder = new UriBuilder(uri);
            var query = HttpUtility.ParseQueryString(uri.Query);
            query.Add(name, System.Net.WebUtility.UrlEncode(value));
            builder.Query = query.ToString();
            return builder.Uri;
        }

        /// <summary>
        /// Sets the value for the name and replaces any earlier one, which is how the pagers move
        /// "page" forward without stacking values. Example: page=1 becomes page=2.
        /// </summary>
        private Uri AddUpdateQuery(Uri uri, string name, string value)
        {
            UriBuilder builder = new UriBuilder(uri);
            var query = HttpUtility.ParseQueryString(uri.Query);
            query[name] = System.Net.WebUtility.UrlEncode(value);
            builder.Query = query.ToString();
            return builder.Uri;
        }

        /// <summary>
        /// Appends to the given list and returns that same list, so every reassignment at the call
        /// sites still refers to one list.
        /// </summary>
        private List<KeyValuePair<string, string>> AddPostParam(List<KeyValuePair<string, string>> parameters, string name, string value)
        {
            parameters.Add(new KeyValuePair<string, string>(name, value));
            return parameters;
        }
    }
}
