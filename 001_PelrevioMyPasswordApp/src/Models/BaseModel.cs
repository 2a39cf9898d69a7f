using Realms;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Pelrevio.MyPasswordApp.Models
{
    public class BaseModel : RealmObject
    {
        bool isBusy;
        /// <summary>
        /// Has a hand-written getter and setter, so Realm doesn't persist it; only the
        /// auto-property Id is stored.
        /// </summary>
        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        [PrimaryKey]
        public long Id { get; set; }

        /// <summary>
        /// Returns false without writing when the value equals the stored one by the default
        /// comparer, true after a write, which runs onChanged and raises PropertyChanged.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName] string propertyName = "",
            Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            RaisePropertyChanged(propertyName);
            return true;
        }
    }
}
