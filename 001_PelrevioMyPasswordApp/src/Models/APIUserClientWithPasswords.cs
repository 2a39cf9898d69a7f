/*
 * Clients-with-passwords response keyed by string; each client detail has Id, name, PasswordCount,
 * and a Client_Id list whose items each wrap a Credential list.
 */
using System.Collections.Generic;

namespace Pelrevio.MyPasswordApp.Models
{
    public class APIUserClientWithPasswords
    {
        public Dictionary<string, APIUserClientDetailWithPasswords> Results { get; set; }
    }
    public class APIUserClientDetailWithPasswords
    {
        public long Id { get; set; }
        public string Client_Name { get; set; }
        public int PasswordCount { get; set; }

        public List<APIUserClientPassword> Client_Id { get; set; }
    }
    public class APIUserClientPassword
    {
        public List<Credential> Data { get; set; }
    }
}
