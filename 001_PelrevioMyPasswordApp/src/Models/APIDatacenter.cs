/*
 * Response wrapper for a list of DataCenter entries under Results.
 */
using System.Collections.Generic;

namespace Pelrevio.MyPasswordApp.Models
{
    public class APIDatacenter
    {
        public List<DataCenter> Results { get; set; }
    }
}
