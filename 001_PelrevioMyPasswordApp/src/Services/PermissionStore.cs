using System.Collections.Generic;
using System.Linq;
using Pelrevio.MyPasswordApp.Helpers;

namespace Pelrevio.MyPasswordApp.Services
{
    public static class PermissionStore
    {
        public static bool FolderAddEdit
        {
            get 
            { 
                return RealmDBFactory.GetInstance().All<Pelrevio.MyPasswordApp.Models.Permission>().Any (x => x.Id == 36); 
            }
        }
        public static bool PasswordAdd
        {
            get
            {
                return RealmDBFactory.GetInstance().All<Pelrevio.MyPasswordApp.Models.Permission>().Any (x => x.Id == 9);
            }
        }
        public static bool PasswordEdit
        {
            get
            {
                return RealmDBFactory.GetInstance().All<Pelrevio.MyPasswordApp.Models.Permission>().Any (x => x.Id == 10);
            }
        }

        public static bool PasswordView
        {
            get
            {
                return RealmDBFactory.GetInstance().All<Pelrevio.MyPasswordApp.Models.Permission>().Any (x => x.Id == 13);
            }
        }

        public static bool PasswordArchive
        {
            get
            {
                return RealmDBFactory.GetInstance().All<Pelrevio.MyPasswordApp.Models.Permission>().Any (x => x.Id == 11);
            }
        }
        public static bool MyVaultAccess
        {
            get
            {
                return RealmDBFactory.GetInstance().All<Pelrevio.MyPasswordApp.Models.Permission>().Any (x => x.Id == 57);
            }
        }
        public static bool CredentialTypesAddEdit
        {
            get
            {
                return RealmDBFactory.GetInstance().All<Pelrevio.MyPasswordApp.Models.Permission>().Any (x => x.Id == 52);
            }
        }
        public static bool PasswordTotpAddRemove
        {
            get 
            {
                return RealmDBFactory.GetInstance().All<Pelrevio.MyPasswordApp.Models.Permission>().Any (x => x.Id == 128);
            }
        }

        public static bool HasAccess(long permissionId)
        {
            return RealmDBFactory.GetInstance().All<Pelrevio.MyPasswordApp.Models.Permission>().Any(x => x.Id == permissionId);
        }

        public static bool DocumentAccess
        {
            get
            {
                List<long> docPermissions = new List<long>{ 64, 65, 66, 73, 74, 75};
                return RealmDBFactory.GetInstance().All<Pelrevio.MyPasswordApp.Models.Permission>().ToList().Any(x => docPermissions.Exists(y => x.Id == y));
            }
        }
    }
}
