/*
 * Maps numeric document type ids to lowercase type keys, and fixes a page size.
 */
using System.Collections.Generic;

namespace Pelrevio.MyPasswordApp.Helpers
{
    public static class DocumentConstants
    {
        /// <summary>
        /// The ids are not contiguous, with gaps such as 3, 4 and 19, so the indexer throws
        /// KeyNotFoundException for an absent id, whereas TryGetValue does not. The field is static
        /// and mutable, and shared by every reader.
        /// </summary>
        public static Dictionary<long, string> DocumentTypes = new Dictionary<long, string>
        {
            { 1, "asset" },
            { 2, "active_directory" },
            { 5, "application" },
            { 6, "backup" },
            { 7, "email" },
            { 8, "file_sharing" },
            { 21, "contact" },
            { 24, "location" },
            { 9, "internet" },
            { 10, "lan" },
            { 11, "printing" },
            { 12, "remote_access" },
            { 13, "vendor" },
            { 14, "virtualization" },
            { 15, "voice" },
            { 16, "wireless" },
            { 17, "licencing" },
            { 18, "custom" },
            { 60, "ssl" },
            { 50, "domain" },
            { 30, "article" },
            { 40, "file" }
        };
        /// <summary>
        /// Page size of 20, shared as a compile-time constant.
        /// </summary>
        public const long PageCount = 20;
    }
}
