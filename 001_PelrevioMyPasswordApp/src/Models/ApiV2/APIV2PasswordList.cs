/*
 * Declares JSON shapes for API v2 responses. APIV2Response<T> is a paged envelope with success,
 * page, count, limit and a data list of T. PasswordListClient summarizes a client, and
 * PasswordListActions holds one boolean per action a user may take on a list item.
 * APIV2PasswordReturn extends APIV2BaseResponse with two APIV2Password fields. Each JsonProperty
 * attribute binds a property to its exact JSON key, including the camelCase action names.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Pelrevio.MyPasswordApp.Models.ApiV2
{
    public class APIV2Response<T>
    {
        [JsonProperty("success")]
        public bool success { get; set; }

        [JsonProperty("page")]
        public string page { get; set; }

        [JsonProperty("count")]
        public int count { get; set; }

        [JsonProperty("limit")]
        public int limit { get; set; }

        /// <summary>
        /// Because data is a List&lt;T&gt;, each list endpoint reuses this envelope by choosing T;
        /// page is a string while count and limit are integers.
        /// </summary>
        [JsonProperty("data")]
        public List<T> data { get; set; }
    }

    public class PasswordListClient
    {
        [JsonProperty("id")]
        public long id { get; set; }

        [JsonProperty("name")]
        public string name { get; set; }

        [JsonProperty("ad")]
        public string ad { get; set; }

        /// <summary>
        /// azure and frequency are read as integers, so the JSON values must be numbers.
        /// </summary>
        [JsonProperty("azure")]
        public int azure { get; set; }

        [JsonProperty("frequency")]
        public int frequency { get; set; }
    }

    public class PasswordListActions
    {
        [JsonProperty("edit")]
        public bool edit { get; set; }

        [JsonProperty("disable")]
        public bool disable { get; set; }

        [JsonProperty("linkShare")]
        public bool linkShare { get; set; }

        [JsonProperty("view")]
        public bool view { get; set; }

        [JsonProperty("flag")]
        public bool flag { get; set; }

        [JsonProperty("clearFlags")]
        public bool clearFlags { get; set; }

        [JsonProperty("copyPassword")]
        public bool copyPassword { get; set; }

        [JsonProperty("copyUsername")]
        public bool copyUsername { get; set; }

        [JsonProperty("setFavourite")]
        public bool setFavourite { get; set; }
    }

    /// <summary>
    /// data and credential share the APIV2Password type and start null; a reader must check
    /// whichever one the response fills.
    /// </summary>
    public class APIV2PasswordReturn : APIV2BaseResponse
    {
        public APIV2Password data;
        public APIV2Password credential;
    }
}
