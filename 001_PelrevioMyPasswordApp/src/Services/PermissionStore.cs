/*
 * Answers permission checks by looking for a Permission with a matching Id among those stored in
 * the Realm instance from RealmDBFactory. Every property read runs a fresh query, so a check
 * reflects whatever permissions are stored at that moment, with nothing cached here.
 */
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
                // True when any stored Permission carries this id; an empty store makes every
                // check false.
                return RealmDBFactory.GetInstance().All<Pelrevio.MyPasswordApp.Models.Permission>().Any (x => x.Id == PermissionConstants.FolderAddEdit); 
            }
        }
        public static bool PasswordAdd
        {
            get
            {
                return RealmDBFactory.GetInstance().All<Pelrevio.MyPasswordApp.Models.Permission>().Any (x => x.Id == PermissionConstants.PasswordAdd);
            }
        }
        public static bool PasswordEdit
        {
            get
            {
                return RealmDBFactory.GetInstance().All<Pelrevio.MyPasswordApp.Models.Permission>().Any (x => x.Id == PermissionConstants.PasswordEdit);
            }
        }

        public static bool PasswordView
        {
            get
            {
                return RealmDBFactory.GetInstance().All<Pelrevio.MyPasswordApp.Models.Permission>().Any (x => x.Id == PermissionConstants.PasswordView);
            }
        }

        public static bool PasswordArchive
        {
            get
            {
                return RealmDBFactory.GetInstance().All<Pelrevio.MyPasswordApp.Models.Permission>().Any (x => x.Id == PermissionConstants.PasswordArchive);
            }
        }
        /// <summary>
        /// The property name differs from its constant: it checks PermissionConstants.VaultAccess.
        /// </summary>
        public static bool MyVaultAccess
        {
            get
            {
                return RealmDBFactory.GetInstance().All<Pelrevio.MyPasswordApp.Models.Permission>().Any (x => x.Id == PermissionConstants.VaultAccess);
            }
        }
        public static bool CredentialTypesAddEdit
        {
            get
            {
                return RealmDBFactory.GetInstance().All<Pelrevio.MyPasswordApp.Models.Permission>().Any (x => x.Id == PermissionConstants.CredentialTypeAddEdit);
            }
        }
        public static bool PasswordTotpAddRemove
        {
            get 
            {
                return RealmDBFactory.GetInstance().All<Pelrevio.MyPasswordApp.Models.Permission>().Any (x => x.Id == PermissionConstants.PasswordTotpAddRemove);
            }
        }

        /// <summary>
        /// Same test as the named properties, for any permission id the caller supplies.
        /// </summary>
        public static bool HasAccess(long permissionId)
        {
            return RealmDBFactory.GetInstance().All<Pelrevio.MyPasswordApp.Models.Permission>().Any(x => x.Id == permissionId);
        }

        public static bool DocumentAccess
        {
            get
            {
                // Holding any one of these six document permissions is enough for the property to
                // return true.
                List<long> docPermissions = new List<long>{ PermissionConstants.DigidocsView, PermissionConstants.DigidocsAddEdit, PermissionConstants.DigidocsDelete, PermissionConstants.DocumentAddEdit, PermissionConstants.DocumentView, PermissionConstants.DocumentDelete };
                // ToList loads every stored Permission into memory first, so matching against the
                // local list runs in memory rather than inside the Realm query.
                return RealmDBFactory.GetInstance().All<Pelrevio.MyPasswordApp.Models.Permission>().ToList().Any(x => docPermissions.Exists(y => x.Id == y));
            }
        }
    }
}
