/*
 * Carries a success flag, a count and a list of the Realm-backed Permission objects.
 */
using System.Collections.Generic;

namespace Pelrevio.MyPasswordApp.Models.ApiV2
{
    public class APIV2PermissionList
    {
        public IList<Permission> data { get; set; }

        public int count { get; set; }

        public bool success { get; set; }

    }
}
