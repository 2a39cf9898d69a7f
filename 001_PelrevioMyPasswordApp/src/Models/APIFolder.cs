/*
 * Folder responses: a listing of Folder keyed by long id, and a return after a write carrying
 * message, errors and new Id.
 */
using System.Collections.Generic;

namespace Pelrevio.MyPasswordApp.Models
{
    public class APIFolder : APIBase
    {
        public Dictionary<long, Folder> Results { get; set; }
    }

    public class ApiFolderReturn : APIBase
    {
        public string message { get; set; }
        public List<APIPasswordError> Errors { get; set; }
        public APIFolderResults results { get; set; }
    }

    public class APIFolderResults
    {
        public long Id { get; set; }
    }


}
