/*
 * Stores a permission in Realm, keyed by Id, with a Name. Each property reads its backing field
 * while unmanaged and Realm's stored value once managed. The nested RealmHelper lets Realm create
 * instances, copy Name in and read the key. APIV2PermissionList deserializes lists of this same
 * type.
 */
using Realms;
using Realms.Weaving;
using System;

namespace Pelrevio.MyPasswordApp.Models
{
    [Realms.Preserve(AllMembers = true)]
    [Woven(typeof(Permission.RealmHelper))]
    public class Permission : RealmObject
    {
        class RealmHelper : IRealmObjectHelper
        {
            public global::Realms.RealmObjectBase CreateInstance() => new global::Pelrevio.MyPasswordApp.Models.Permission();

            [Realms.Preserve]
            public void CopyToRealm(global::Realms.RealmObjectBase instance, bool update, bool skipDefaults)
            {
                var typedInstance = (global::Pelrevio.MyPasswordApp.Models.Permission)instance;
                // Name is the only field copied; with skipDefaults true and a null _Name, nothing
                // is assigned.
                if (!skipDefaults || typedInstance._Name != null) typedInstance.Name = typedInstance._Name;
            }

            [Realms.Preserve]
            public bool TryGetPrimaryKeyValue(global::Realms.RealmObject instance, out object value)
            {
                var typedInstance = (global::Pelrevio.MyPasswordApp.Models.Permission)instance;
                // Always returns true, with the Id read through the property as the key.
                value = typedInstance.Id;
                return true;
            }

            [Realms.Preserve]
            public RealmHelper()
            {
            }
        }
        private long _Id;

        [PrimaryKey]
        [Realms.Preserve]
        [Realms.WovenProperty]
        public long Id
        {
            get
            {
                if (IsManaged)
                {
                    // Unboxed as Int64, which is long.
                    return (Int64)GetValue("Id");
                }
                return _Id;
            }
            set
            {
                if (!IsManaged)
                {
                    _Id = value;
                    RaisePropertyChanged("Id");
                    return;
                }
                // The key is written with SetValueUnique, while Name uses SetValue.
                SetValueUnique("Id", value);
            }
        }
        private string _Name;
        [Realms.Preserve]
        [Realms.WovenProperty]
        public string Name
        {
            get
            {
                if (IsManaged)
                {
                    return (string)GetValue("Name");
                }
                return _Name;
            }
            set
            {
                if (!IsManaged)
                {
                    _Name = value;
                    RaisePropertyChanged("Name");
                    return;
                }
                SetValue("Name", value);
            }
        }
        /// <summary>
        /// Preserved parameterless constructor, used by CreateInstance.
        /// </summary>
        [Realms.Preserve]
        public Permission()
        {
        }
    }
}
