/*
 * Stores a folder in Realm, keyed by Id. It also holds an optional parent id, the owning client's
 * id and name, a vault flag, a parent folder name and a type string. While unmanaged, each
 * property uses its private backing field and raises PropertyChanged itself; once managed, it uses
 * Realm's GetValue and SetValue. The nested RealmHelper creates instances, copies the backing
 * fields into the managed object and gives Realm the primary key. Folder is also the element type
 * of APIV2FolderList's folders list, and DocumentFolderView wraps it for display.
 */
using Realms;
using Realms.Weaving;
using System;

namespace Pelrevio.MyPasswordApp.Models
{
    [Realms.Preserve(AllMembers = true)]
    [Woven(typeof(Folder.RealmHelper))]
    public class Folder : RealmObject
    {
        /// <summary>
        /// Linked to Folder through the Woven attribute; it builds, populates and keys Folder
        /// instances for Realm.
        /// </summary>
        class RealmHelper : Realms.Weaving.IRealmObjectHelper
        {
            public global::Realms.RealmObjectBase CreateInstance() => new global::Pelrevio.MyPasswordApp.Models.Folder();

            [Realms.Preserve]
            public void CopyToRealm(global::Realms.RealmObjectBase instance, bool update, bool skipDefaults)
            {
                var typedInstance = (global::Pelrevio.MyPasswordApp.Models.Folder)instance;
                // Parent_Id is copied even when skipDefaults is true, so a null parent is always
                // written. Every other field is skipped under skipDefaults when it is null, 0 or
                // false. For example, with skipDefaults true, _Client_Id 0, _Name "Docs", _IsVault
                // false and the other strings null, only Parent_Id and Name are assigned.
                typedInstance.Parent_Id = typedInstance._Parent_Id;
                if (!skipDefaults || typedInstance._Client_Id != default(long)) typedInstance.Client_Id = typedInstance._Client_Id;
                if (!skipDefaults || typedInstance._Name != null) typedInstance.Name = typedInstance._Name;
                if (!skipDefaults || typedInstance._Client_Name != null) typedInstance.Client_Name = typedInstance._Client_Name;
                if (!skipDefaults || typedInstance._IsVault != default(bool)) typedInstance.IsVault = typedInstance._IsVault;
                if (!skipDefaults || typedInstance._ParentFolderName != null) typedInstance.ParentFolderName = typedInstance._ParentFolderName;
                if (!skipDefaults || typedInstance._Type != null) typedInstance.Type = typedInstance._Type;
            }

            [Realms.Preserve]
            public bool TryGetPrimaryKeyValue(global::Realms.RealmObject instance, out object value)
            {
                var typedInstance = (global::Pelrevio.MyPasswordApp.Models.Folder)instance;
                // Goes through the Id property, so it reads the stored key when managed and the
                // backing field otherwise; it always returns true.
                value = typedInstance.Id;
                return true;
            }

            [Realms.Preserve]
            public RealmHelper()
            {
            }
        }
        /// <summary>
        /// Backing field for the key, read only while the object is unmanaged.
        /// </summary>
        private long _Id;

        [PrimaryKey]
        [Realms.Preserve]
        [Realms.WovenProperty]
        public long Id
        {
            get
            {
                // Unboxed as Int64, which is the same type as long.
                if (IsManaged)
                {
                    return (Int64)GetValue("Id");
                }
                return _Id;
            }
            set
            {
                // Unmanaged writes update the field, raise PropertyChanged and return without
                // touching Realm.
                if (!IsManaged)
                {
                    _Id = value;
                    RaisePropertyChanged("Id");
                    return;
                }
                // The key is the only property written with SetValueUnique.
                SetValueUnique("Id", value);
            }
        }

        /// <summary>
        /// Nullable, so null means no parent id; CopyToRealm copies this field even under
        /// skipDefaults.
        /// </summary>
        private Nullable<long> _Parent_Id;
        [Realms.Preserve]
        [Realms.WovenProperty]
        public Nullable<long> Parent_Id
        {
            get
            {
                if (IsManaged)
                {
                    // Cast back to long?, so a null column reads as null rather than 0.
                    return (Nullable<long>)GetValue("Parent_Id");
                }
                return _Parent_Id;
            }
            set
            {
                if (!IsManaged)
                {
                    _Parent_Id = value;
                    RaisePropertyChanged("Parent_Id");
                    return;
                }
                SetValue("Parent_Id", value);
            }
        }

        private long _Client_Id;
        [Realms.Preserve]
        [Realms.WovenProperty]
        public long Client_Id
        {
            get
            {
                if (IsManaged)
                {
                    return (long)GetValue("Client_Id");
                }
                return _Client_Id;
            }
            set
            {
                if (!IsManaged)
                {
                    _Client_Id = value;
                    RaisePropertyChanged("Client_Id");
                    return;
                }
                SetValue("Client_Id", value);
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
        private string _Client_Name;
        [Realms.Preserve]
        [Realms.WovenProperty]
        public string Client_Name
        {
            get
            {
                if (IsManaged)
                {
                    return (string)GetValue("Client_Name");
                }
                return _Client_Name;
            }
            set
            {
                if (!IsManaged)
                {
                    _Client_Name = value;
                    RaisePropertyChanged("Client_Name");
                    return;
                }
                SetValue("Client_Name", value);
            }
        }

        private bool _IsVault;
        [Realms.Preserve]
        [Realms.WovenProperty]
        public bool IsVault
        {
            get
            {
                if (IsManaged)
                {
                    // Unboxed to bool, so the stored column must hold a boolean.
                    return (bool)GetValue("IsVault");
                }
                return _IsVault;
            }
            set
            {
                if (!IsManaged)
                {
                    _IsVault = value;
                    RaisePropertyChanged("IsVault");
                    return;
                }
                SetValue("IsVault", value);
            }
        }

        private string _ParentFolderName;
        [Realms.Preserve]
        [Realms.WovenProperty]
        public string ParentFolderName
        {
            get
            {
                if (IsManaged)
                {
                    return (string)GetValue("ParentFolderName");
                }
                return _ParentFolderName;
            }
            set
            {
                if (!IsManaged)
                {
                    _ParentFolderName = value;
                    RaisePropertyChanged("ParentFolderName");
                    return;
                }
                SetValue("ParentFolderName", value);
            }
        }


        private string _Type;
        [Realms.Preserve]
        [Realms.WovenProperty]
        public string Type
        {
            get
            {
                if (IsManaged)
                {
                    return (string)GetValue("Type");
                }
                return _Type;
            }
            set
            {
                if (!IsManaged)
                {
                    _Type = value;
                    RaisePropertyChanged("Type");
                    return;
                }
                SetValue("Type", value);
            }
        }
        /// <summary>
        /// Parameterless and preserved so that CreateInstance can construct folders.
        /// </summary>
        [Realms.Preserve]
        public Folder()
        {
        }
    }
}
