/*
 * Android side of the app's device actions, centred on Autofill, which completes a credential pick
 * in one of two flows. In the framework flow it parses the assist structure from the launching
 * intent, builds a Dataset that fills username and password fields, and returns it as the
 * authentication result. In the accessibility flow it stores the credential Id in
 * AppSettings.OldAutofillCredentialId for AutofillService to fill on its next window event. Both
 * flows first link the credential to the site URL, and the UI-facing members reach MainActivity
 * through Forms.Context.
 */
using Xamarin.Essentials;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Service.Autofill;
using Android.App;
using Xamarin.Forms;
using Android.Widget;
using Pelrevio.MyPasswordApp.Droid;
using Android.Views.Autofill;
using Android.Content;
using Android.Content.PM;
using Android.Text;
using Java.Lang;
using Android.Graphics.Drawables;
using Android.AccessibilityServices;
using Android.Net;
using Pelrevio.MyPasswordApp.Models;
using Pelrevio.MyPasswordApp.Services;
using Realms;
using Pelrevio.MyPasswordApp.Helpers;
using System.Security.Cryptography;
using Android.Views.Accessibility;
using Android.Views.InputMethods;
using Android.Views;
using Activity = Android.App.Activity;
using Android.Runtime;

namespace Pelrevio.MyPasswordApp.Droid.AutoFill
{
    public class DeviceAction_Android : IDeviceAction
    {
        /// <summary>
        /// Branches on AppSettings.IsNewAutofillSession, and in both branches ends by finishing the
        /// picker activity.
        /// </summary>
        public void Autofill(Credential credential)
        {
            try
            {
                MainActivity currentActivity = (MainActivity)Forms.Context;

                if (AppSettings.IsNewAutofillSession)
                {
                    // The structure the autofill framework attached to the intent that launched
                    // this activity; the parsed nodes supply both the URL and the field ids.
                    var structure = currentActivity.Intent.GetParcelableExtra(AutofillManager.ExtraAssistStructure) as Android.App.Assist.AssistStructure;
                    var viewNodes = StructureParser.ParseStructure(structure, 0);

                    var websiteURL = StructureParser.GetURL(viewNodes, structure, currentActivity.ApplicationContext);
                    new AutofillHelper().LinkCredentialToURL(credential.Id.ToString(), websiteURL);

                    List<AutofillId> passwordIDs = new List<AutofillId>();
                    AutofillId usernameId = null;
                    // Collects every password node but keeps only the last username node. A node
                    // that counts as both password and username is treated as a username.
                    foreach (var node in viewNodes)
                    {
                        if (StructureParser.IsPassword(node) && !StructureParser.IsUsername(node))
                        {
                            passwordIDs.Add(node.AutofillId);
                        }
                        else if (StructureParser.IsUsername(node))
                        {
                            usernameId = node.AutofillId;
                        }
                    }

                    // The row the framework shows shows only the username; RemoteViews is used
                    // because the framework draws it outside this app.
                    var presentation = new RemoteViews("com.pelrevio.ocular", Resource.Layout.list_item_credential);
                    presentation.SetTextViewText(Resource.Id.textViewCredentialUsername, credential.Username);

                    var dataSetBuilder = new Dataset.Builder(presentation);

                    if (usernameId != null)
                    {
                        dataSetBuilder.SetValue(usernameId, AutofillValue.ForText(credential.Username));
                    }

                    // With no password nothing goes back to the framework: the user is alerted,
                    // associations are resynced, and the activity closes.
                    string password = DataStore.GetPasswordNonAsync(credential);

                    if (password != null)
                    {
                        foreach (var password_id in passwordIDs)
                        {
                            dataSetBuilder.SetValue(password_id, AutofillValue.ForText(password));
                        }

                        Intent intent = new Intent();
                        // A Dataset returned under ExtraAuthenticationResult gives the framework
                        // the values to fill straight away.
                        intent.PutExtra(AutofillManager.ExtraAuthenticationResult, dataSetBuilder.Build());
                        currentActivity.SetResult(Android.App.Result.Ok, intent);
                        currentActivity.Finish();
                    }
                    else
                    {
                        Xamarin.Forms.Application.Current.MainPage.DisplayAlert("There was a problem", "A problem occcured while trying to retrieve your password", "Ok").ContinueWith(action => { 
                            DataStore.SyncAutofillAssociations(); 
                            currentActivity.Finish(); 
                        });
                    }
                }
                else
                {
                    // Accessibility flow: links the credential to the URL AutofillService
                    // recorded, leaves the Id pending for its next window event, and closes this
                    // task.
                    new AutofillHelper().LinkCredentialToURL(credential.Id.ToString(), AppSettings.OldAutofillURL);

                    AppSettings.OldAutofillCredentialId = credential.Id;

                    currentActivity.FinishAndRemoveTask();
                }
            }
            catch (System.Exception ex)
            {
                // Failures are logged and the activity is finished, so the picker doesn't stay
                // open after an error.
                Logger.WriteLog("Error when trying to autofill on Android", ex);
                (Forms.Context as Activity)?.Finish();
            }
        }

        /// <summary>
        /// Works as a toggle: when autofill isn't enabled for this app it opens the system prompt
        /// to pick this package as the service; otherwise it disables the autofill services.
        /// </summary>
        public void OpenAutofillSettingsPage()
        {
            var activity = (MainActivity)Forms.Context;

            if (!this.AutofillEnabled())
            {
                Intent intent = new Intent("android.settings.REQUEST_SET_AUTOFILL_SERVICE");
                intent.SetData(Android.Net.Uri.Parse("package:com.pelrevio.ocular"));
                activity.StartActivity(intent);
            }
            else
            {
                activity.GetSystemService(Java.Lang.Class.FromType(typeof(AutofillManager))).JavaCast<AutofillManager>().DisableAutofillServices();
            }
        }

        public void OpenAccessibilitySettingsPage()
        {
            var activity = (MainActivity)Forms.Context;

            Intent intent = new Intent("android.settings.ACCESSIBILITY_SETTINGS");
            activity.StartActivity(intent);
        }

        public void Quit()
        {
            var activity = (MainActivity)Forms.Context;
            activity.FinishAndRemoveTask();
        }

        /// <summary>
        /// Below API 26 there is no AutofillManager, so the answer is false. Otherwise autofill
        /// must be enabled on the device and this app's service must be active.
        /// </summary>
        public bool AutofillEnabled()
        {
            var activity = (MainActivity)Forms.Context;

            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                return false;
            }
            var autofillManager = (AutofillManager)activity.GetSystemService(Java.Lang.Class.FromType(typeof(AutofillManager)));

            return autofillManager.IsEnabled && autofillManager.HasEnabledAutofillServices;
        }

        /// <summary>
        /// Returns Ok with an empty intent, so the framework receives no Dataset from this call.
        /// </summary>
        public void AuthenticateForAutofill()
        {
            Activity activity = (MainActivity)Forms.Context;

            Intent intent = new Intent();

            activity.SetResult(Android.App.Result.Ok, intent);
            activity.Finish();
        }

        /// <summary>
        /// In one Realm write, removes every association whose credential no longer exists. It
        /// keeps an association whose credential exists only when another association for the same
        /// credential has a URL containing its URL.
        /// </summary>
        public void SyncAutofillAssociations()
        {
            var realmDB = RealmDBFactory.GetInstance();
            var allCredentials = realmDB.All<Credential>();
            var associations = realmDB.All<Pelrevio.MyPasswordApp.Models.AutofillAssociation>();

            realmDB.Write(() =>
            {
                foreach (var association in associations)
                {
                    if (allCredentials.Any(x => x.Id == association.Password_Id))
                    {
                        if (!associations.Any(x => x.Id != association.Id && x.Password_Id == association.Password_Id && x.URL.Contains(association.URL)))
                            continue;
                    }

                    realmDB.Remove(association);
                }
            });
        }

        /// <summary>
        /// Framework autofill is available from API 26 (Android O).
        /// </summary>
        public bool CanUseAutofill()
        {
            return Build.VERSION.SdkInt >= BuildVersionCodes.O;
        }

        public void ClearAutofillData()
        {
            var activity = (MainActivity)Forms.Context;
            var autofillManager = (AutofillManager)activity.GetSystemService(Java.Lang.Class.FromType(typeof(AutofillManager)));
            // Turns off autofill for this app before the enabled accessibility services are
            // listed.
            autofillManager.DisableAutofillServices();

            var accessibilityManager = (AccessibilityManager)activity.GetSystemService(Java.Lang.Class.FromType(typeof(AccessibilityManager)));
            var accessibilityServices = accessibilityManager.GetEnabledAccessibilityServiceList(FeedbackFlags.Generic);

            foreach (AccessibilityServiceInfo info in accessibilityServices)
            {
                if (info.Id.Contains("pelrevio"))
                    continue;
            }
        }

        public void SetCustomBranding()
        {
        }

        public void SetLastLocalAuthentication(DateTimeOffset lastLocalAuth)
        {
        }

        public void SetUser(UserLogin userLogin, string domain, string appVersion, string encryptedPassphrase, Pelrevio.MyPasswordApp.Models.ApiTokens apiTokens)
        {
        }

        public void SetAutofillSelectionOptions()
        {
        }

        public void CopyDB()
        {
        }
    }
}
