/*
 * Finds the company vault (company flag set, vault flag clear) and the personal vault (the
 * reverse) through one Realm instance, obtained when the class initializes. Each returns the first
 * match, or null when none matches.
 */
using System.Linq;
using Pelrevio.MyPasswordApp.Models;
using Realms;

namespace Pelrevio.MyPasswordApp.Helpers
{
    public static class ClientsUtil
    {
        private static Realm Realm = RealmDBFactory.GetInstance();

        public static Client GetCompanyVault()
        {
            return Realm.All<Client>().Where(x => x.Is_Company_Vault == true && x.IsVault == false).FirstOrDefault();
        }

        public static Client GetMyVault()
        {
            return Realm.All<Client>().Where(x => x.Is_Company_Vault == false && x.IsVault == true).FirstOrDefault();
        }
    }
}
