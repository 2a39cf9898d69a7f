/*
 * Response wrapper mapping string keys to Credential entries under Results.
 */
using System.Collections.Generic;

namespace Pelrevio.MyPasswordApp.Models
{
    public class APIPasswordList
    {
        public Dictionary<string, Credential> Results { get; set; }
    }
}
