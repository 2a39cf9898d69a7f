/*
 * Loads one Client by id when constructed and exposes its vault flags and name. If no client has
 * that id, Client is null and each member throws NullReferenceException.
 */
using System.Linq;

namespace Pelrevio.MyPasswordApp.Helpers
{
    public class ClientHelper
    {
        private Models.Client Client;

        public ClientHelper(long clientId)
        {
            Client = RealmDBFactory.GetInstance().All<Models.Client>().Where(x => x.Id == clientId).FirstOrDefault();
        }

        public bool IsMyVault() => Client.IsVault;
            

        public bool IsCompanyVault() => Client.Is_Company_Vault;


        public string Name => Client.Name;
            
    }
}
