/*
 * Stores a logo in Realm, keyed by Id, with its URL and image bytes. Each property uses its
 * backing field or Realm's accessors depending on IsManaged. The nested RealmHelper creates,
 * copies and keys Logo instances for Realm. There are two constructors: the preserved
 * parameterless one used by CreateInstance, and one that sets URL and bytes but leaves Id at 0.
 */
using Realms;
using Realms.Weaving;

namespace Pelrevio.MyPasswordApp.Models
{
    [Realms.Preserve(AllMembers = true)]
    [Woven(typeof(Logo.RealmHelper))]
    public class Logo : RealmObject
    {
        class RealmHelper : IRealmObjectHelper
        {
            public global::Realms.RealmObjectBase CreateInstance() => new global::Pelrevio.MyPasswordApp.Models.Logo();

            [Realms.Preserve]
            public void CopyToRealm(global::Realms.RealmObjectBase instance, bool update, bool skipDefaults)
            {
                var typedInstance = (global::Pelrevio.MyPasswordApp.Models.Logo)instance;
                // Under skipDefaults, a null URL or null byte array is not written; Id is supplied
                // separately through TryGetPrimaryKeyValue.
                if (!skipDefaults || typedInstance._URL != null) typedInstance.URL = typedInstance._URL;
                if (!skipDefaults || typedInstance._LogoByteArray != null) typedInstance.LogoByteArray = typedInstance._LogoByteArray;
            }

            [Realms.Preserve]
            public bool TryGetPrimaryKeyValue(global::Realms.RealmObject instance, out object value)
            {
                var typedInstance = (global::Pelrevio.MyPasswordApp.Models.Logo)instance;
                // Always reports success, with the Id read through the property.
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
                    return (long)GetValue("Id");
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
                // Key writes use SetValueUnique rather than SetValue.
                SetValueUnique("Id", value);
            }
        }
        
        private string _URL;
        [Realms.Preserve]
        [Realms.WovenProperty]
        public string URL
        {
            get
            {
                if (IsManaged)
                {
                    return (string)GetValue("URL");
                }
                return _URL;
            }
            set
            {
                if (!IsManaged)
                {
                    _URL = value;
                    RaisePropertyChanged("URL");
                    return;
                }
                SetValue("URL", value);
            }
        }

        private byte[] _LogoByteArray;
        [Realms.Preserve]
        [Realms.WovenProperty]
        public byte[] LogoByteArray
        {
            get
            {
                if (IsManaged)
                {
                    return (byte[])GetValue("LogoByteArray");
                }
                return _LogoByteArray;
            }
            set
            {
                if (!IsManaged)
                {
                    _LogoByteArray = value;
                    RaisePropertyChanged("LogoByteArray");
                    return;
                }
                // Managed writes hand the whole array to SetValue.
                SetValue("LogoByteArray", value);
            }
        }



        /// <summary>
        ///  Default constructor needed for Realm 
        /// </summary>
        [Realms.Preserve]
        public Logo()
        {
        }

        /// <summary>
        /// Assigns through the properties, so each assignment on this new, unmanaged object stores
        /// into a field and raises PropertyChanged. Id stays 0 unless the caller sets it, and that
        /// 0 is then the primary key.
        /// </summary>
        public Logo(string url, byte[] logoByteArray)
        {
            URL = url;
            LogoByteArray = logoByteArray;
        }

    }
}
