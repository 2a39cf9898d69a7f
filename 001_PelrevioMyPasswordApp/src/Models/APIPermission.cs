/*
 * Permission response mapping long keys to string values under Results.
 */
using System.Collections.Generic;

namespace Pelrevio.MyPasswordApp.Models
{
    public class APIPermission : APIBase
    {
        public Dictionary<long, string> Results { get; set; }
    }
}
