/*
 * Stores a data center record in Realm, keyed by Id, with a title, a domain and an IsClover flag.
 * While the object is unmanaged, each property reads and writes its private backing field and
 * raises PropertyChanged itself. Once the object is managed, the properties go through Realm's
 * GetValue and SetValue. The nested RealmHelper lets Realm create instances, copy the backing
 * fields into a managed object and read its primary key.
 */
using Realms;
using Realms.Weaving;

namespace Pelrevio.MyPasswordApp.Models
{
    [Realms.Preserve(AllMembers=true)]
    [Woven(typeof (DataCenter.RealmHelper))]
    public class DataCenter : RealmObject
    {
        /// <summary>
        /// Linked to DataCenter through the Woven attribute above.
        /// </summary>
        private class RealmHelper : IRealmObjectHelper
        {
            public global::Realms.RealmObjectBase CreateInstance() => new global::Pelrevio.MyPasswordApp.Models.DataCenter();

            [Realms.Preserve]
            public void CopyToRealm(global::Realms.RealmObjectBase instance, bool update, bool skipDefaults)
            {
                var typedInstance = (global::Pelrevio.MyPasswordApp.Models.DataCenter)instance;
                // Assigning a backing field to its own property only changes anything once the
                // instance is managed, when the setter writes to Realm. With skipDefaults true, a
                // null title or domain and a false IsClover are not written. For example, _Title
                // "EU" with _IsClover false writes only Title. Id is not copied here.
                if (!skipDefaults || typedInstance._Title != null) typedInstance.Title = typedInstance._Title;
                if (!skipDefaults || typedInstance._Domain != null) typedInstance.Domain = typedInstance._Domain;
                if (!skipDefaults || typedInstance._IsClover != default(bool)) typedInstance.IsClover = typedInstance._IsClover;
            }

            [Realms.Preserve]
            public bool TryGetPrimaryKeyValue(global::Realms.RealmObject instance, out object value)
            {
                var typedInstance = (global::Pelrevio.MyPasswordApp.Models.DataCenter)instance;
                // Reads the Id property, so a managed object yields its stored key and an
                // unmanaged one its backing field; the method always reports success.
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
                // Before the object is added to Realm, the getter returns the backing field;
                // afterwards it returns the stored column.
                if (IsManaged)
                {
                    return (long)GetValue("Id");
                }
                return _Id;
            }
            set
            {
                // Unmanaged writes store into the field, raise PropertyChanged by hand and return
                // before any Realm call.
                if (!IsManaged)
                {
                    _Id = value;
                    RaisePropertyChanged("Id");
                    return;
                }
                // Unlike the other properties, the key is written with SetValueUnique.
                SetValueUnique("Id", value);
            }
        }
        
        private string _Title;
        [Realms.Preserve]
        [Realms.WovenProperty]
        public string Title
        {
            get
            {
                if (IsManaged)
                {
                    return (string)GetValue("Title");
                }
                return _Title;
            }
            set
            {
                if (!IsManaged)
                {
                    _Title = value;
                    RaisePropertyChanged("Title");
                    return;
                }
                SetValue("Title", value);
            }
        }

        private string _Domain;
        [Realms.Preserve]
        [Realms.WovenProperty]
        public string Domain
        {
            get
            {
                if (IsManaged)
                {
                    return (string)GetValue("Domain");
                }
                return _Domain;
            }
            set
            {
                if (!IsManaged)
                {
                    _Domain = value;
                    RaisePropertyChanged("Domain");
                    return;
                }
                SetValue("Domain", value);
            }
        }

        private bool _IsClover;
        [Realms.Preserve]
        [Realms.WovenProperty]
        public bool IsClover
        {
            get
            {
                if (IsManaged)
                {
                    return (bool)GetValue("IsClover");
                }
                return _IsClover;
            }
            set
            {
                if (!IsManaged)
                {
                    _IsClover = value;
                    RaisePropertyChanged("IsClover");
                    return;
                }
                SetValue("IsClover", value);
            }
        }

        /// <summary>
        /// Kept parameterless and preserved so that CreateInstance can construct DataCenter
        /// objects.
        /// </summary>
        [Realms.Preserve]
        public DataCenter()
        {
        }
    }
}
