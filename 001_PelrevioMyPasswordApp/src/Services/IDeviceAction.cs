/*
 * Device-level actions called from shared code: setting up and checking autofill, opening settings
 * pages, and passing user, domain, version, passphrase and token details. Other members set local
 * authentication time, copy the database, apply branding and quit. Only the two autofill checks
 * return bool.
 */
using Pelrevio.MyPasswordApp.Models;
using System;

namespace Pelrevio.MyPasswordApp.Services
{
    public interface IDeviceAction
    {
        void Autofill(Credential credential);

        void SetUser(UserLogin userLogin, string domain, string appVersion, string encryptedPassphrase, ApiTokens apiTokens);

        bool CanUseAutofill();

        void SetAutofillSelectionOptions();

        void OpenAutofillSettingsPage();

        void OpenAccessibilitySettingsPage();

        bool AutofillEnabled();

        void AuthenticateForAutofill();

        void SetLastLocalAuthentication(DateTimeOffset lastLocalAuth);

        void CopyDB();

        void ClearAutofillData();

        void SyncAutofillAssociations();

        void SetCustomBranding();

        void Quit();

    }
}
