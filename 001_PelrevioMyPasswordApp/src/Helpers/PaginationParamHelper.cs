using System.Collections.Generic;

namespace Pelrevio.MyPasswordApp.Helpers
{
    /// <summary>
    /// Generates a base list of parameters to use with pagination. <br/>
    /// 20 results per page, no ordering, and a search of "". <br/>
    /// </summary>
    public class PaginationParamHelper
    {
        /// <summary>
        /// The page size is the string "20"; the other three keys are present but empty.
        /// </summary>
        public static List<KeyValuePair<string, string>> GetPaginationParams()
        {
            // A new list is built on every call, so callers can add or change entries without
            // affecting other requests. Empty strings are sent as-is rather than omitted.
            return new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string,string>("resultsPerPage", DocumentConstants.PageCount.ToString()),
                new KeyValuePair<string,string>("orderBy",""),
                new KeyValuePair<string,string>("searchTxt",""),
                new KeyValuePair<string,string>("orderDir","")
            };
        }
    }
}
