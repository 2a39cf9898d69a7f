// Stand-in for the Realm .NET library (not served by any registry), written from the app's callers:
// the model base classes, the attributes the models carry and the weaving contract of the woven models.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Realms
{
    /// <summary>
    /// Base of every stored model. An unwoven model keeps its values in its own auto-properties; a woven
    /// model reads and writes the stored values through GetValue/SetValue once it is managed.
    /// </summary>
    public abstract class RealmObjectBase : INotifyPropertyChanged
    {
        internal Row Row;

        public event PropertyChangedEventHandler PropertyChanged;

        [IgnoreDataMember]
        public bool IsManaged => Row != null;

        protected object GetValue(string propertyName)
        {
            var row = ManagedRow(propertyName);
            lock (row.Store.Gate)
            {
                return row.Values[propertyName];
            }
        }

        protected void SetValue(string propertyName, object value)
        {
            var row = ManagedRow(propertyName);
            bool changed;
            lock (row.Store.Gate)
            {
                row.Store.EnsureCanWrite(row);
                changed = !Equals(row.Values[propertyName], value);
                row.Values[propertyName] = value;
            }
            if (changed)
            {
                RaisePropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// Sets the primary key: setting it to the value it already has is allowed, changing it is refused.
        /// </summary>
        protected void SetValueUnique(string propertyName, object value)
        {
            var row = ManagedRow(propertyName);
            lock (row.Store.Gate)
            {
                row.Store.EnsureCanWrite(row);
                if (!Equals(row.Values[propertyName], value))
                {
                    throw new InvalidOperationException("Once set, primary key properties may not be modified. " + GetType().Name + "." + propertyName + " is " + row.Values[propertyName] + ", not " + value + ".");
                }
            }
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        internal void NotifyPropertyChanged(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Managed objects are equal when they stand for the same stored object.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            var row = Row;
            return row != null && obj is RealmObjectBase other && ReferenceEquals(row, other.Row);
        }

        public override int GetHashCode()
        {
            var row = Row;
            return row != null ? RuntimeHelpers.GetHashCode(row) : base.GetHashCode();
        }

        Row ManagedRow(string propertyName)
        {
            var row = Row;
            if (row == null || row.Values == null)
            {
                throw new InvalidOperationException("GetValue and SetValue can only be used on a managed woven object.");
            }
            if (!row.Values.ContainsKey(propertyName))
            {
                throw new MissingMemberException(GetType().Name, propertyName);
            }
            return row;
        }
    }

    public class RealmObject : RealmObjectBase
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoredAttribute : Attribute
    {
    }

    /// <summary>
    /// Keeps members from the linker; nothing to do here.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
    }

    /// <summary>
    /// Marks a woven model and names its helper (a Realms.Weaving.IRealmObjectHelper).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class WovenAttribute : Attribute
    {
        public WovenAttribute(Type helperType)
        {
            HelperType = helperType;
        }

        public Type HelperType { get; }
    }

    /// <summary>
    /// Marks a property of a woven model whose value is stored.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class WovenPropertyAttribute : Attribute
    {
    }
}

namespace Realms.Weaving
{
    public interface IRealmObjectHelper
    {
        /// <summary>
        /// Writes the unmanaged backing fields of a just-managed instance through its setters.
        /// </summary>
        void CopyToRealm(RealmObjectBase instance, bool update, bool skipDefaults);

        RealmObjectBase CreateInstance();

        bool TryGetPrimaryKeyValue(RealmObject instance, out object value);
    }
}

namespace Realms.Exceptions
{
    public class RealmException : Exception
    {
        public RealmException(string message) : base(message)
        {
        }
    }

    public class RealmDuplicatePrimaryKeyValueException : RealmException
    {
        public RealmDuplicatePrimaryKeyValueException(string message) : base(message)
        {
        }
    }

    public class RealmInvalidTransactionException : RealmException
    {
        public RealmInvalidTransactionException(string message) : base(message)
        {
        }
    }

    public class RealmInvalidObjectException : RealmException
    {
        public RealmInvalidObjectException(string message) : base(message)
        {
        }
    }

    public class RealmObjectManagedByAnotherRealmException : RealmException
    {
        public RealmObjectManagedByAnotherRealmException(string message) : base(message)
        {
        }
    }
}
