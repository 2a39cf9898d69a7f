/*
 * Describes user client records: a wrapper maps string keys to detail records, and each detail
 * carries contact data, external ids, numeric codes and flags.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Pelrevio.MyPasswordApp.Models
{
    public class APIUserClient
    {
        public Dictionary<string, APIUserClientDetail> Results { get; set; }
    }

    public class APIUserClientDetail
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Autotask_Id { get; set; }
        public string Connectwise_Id { get; set; }
        public int AD { get; set; }
        public int State_Id { get; set; }
        public bool IsVault { get; set; }
        public bool Is_Company_Vault { get; set; }
        /// <summary>
        /// Nullable, so an unset value stays distinct from false, unlike the other two flags.
        /// </summary>
        public bool? Login_Enabled { get; set; }
    }
}
