using System;
using System.Linq;
using Xamarin.Essentials;
using Plugin.Clipboard;
using Pelrevio.MyPasswordApp.Services;

namespace Pelrevio.MyPasswordApp.Helpers
{
    class TOTPHelper
    {
        /// <summary>
        /// Fetches TOTP Code from ID and Username
        /// </summary>
        public string GetTOTPCode(string passwordID, string passwordUsername)
        {
            // A null code from the store is turned into an empty string.
            var code = DataStore.GetTOTPCode(passwordID, passwordUsername);
            if (!string.IsNullOrEmpty(code))
            {
                return code;
            }
            return string.Empty;
        }

        /// <summary>
        /// Saves the TOTP code and marks the credential as having one
        /// </summary>
        public bool AddTOTPCode(string passwordID, string passwordUsername, string setupCode)
        {
            // The credential flag is updated only after the store reports success, so a failed
            // save leaves it unchanged.
            if (DataStore.AddTOTPCode(passwordID, passwordUsername, setupCode))
            {
                UpdateTOTP(passwordID, true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the TOTP Code and clears the credential's TOTP flag
        /// </summary>
        public bool DeleteTOTPCode(string passwordID)
        {
            if (DataStore.DeleteTOTPCode(passwordID))
            {
                UpdateTOTP(passwordID, false);
                return true;
            }
            return false;
        }

        private void UpdateTOTP(string passwordId, bool totpSet)
        {
            var realmDB = RealmDBFactory.GetInstance();
            // passwordId must be numeric text; Convert.ToInt64 throws otherwise.
            var item = realmDB.All<Models.Credential>()
                    .Where(x => x.Id == Convert.ToInt64(passwordId))
                    .FirstOrDefault();
            // A new credential's key is saved before the credential is stored here, so there is
            // no local flag to update yet; the next sync brings it.
            if (item == null)
                return;
            realmDB.Write(() =>
            {
                item.Totp = totpSet;
                // Passing true updates the existing record rather than failing on a duplicate key.
                realmDB.Add(item, true);
            });
        }

        /// <summary>
        /// Returns false when there is no code or the clipboard call throws.
        /// </summary>
        public bool CopyTOTPCode(string passwordId, string passwordUsername)
        {
            try
            {
                var code = DataStore.GetTOTPCode(passwordId, passwordUsername);
                if (!string.IsNullOrEmpty(code))
                {
                    CrossClipboard.Current.SetText(code);
                    return true;
                }
                return false;
            }
            catch (Exception)
            { 
                return false;
            }
        }
    }
}
