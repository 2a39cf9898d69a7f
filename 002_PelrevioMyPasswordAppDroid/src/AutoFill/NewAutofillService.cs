/*
 * Runs an Android autofill service that answers fill requests by finding login fields on the
 * requesting screen and offering datasets for them. On each request, StructureParser flattens the
 * view tree into candidate input nodes and sorts them into password and username fields. It also
 * derives a domain or app name, plus search tags, from the web domain, the app label or the
 * package name. The service keeps the field ids, URL and tags in instance properties, which
 * CreateAutofillPageIntent and the error path read later. When AuthenticationService reports an
 * authenticated state, up to five credentials matched by tag are offered as filled datasets built
 * in parallel tasks; otherwise one dataset that opens MainActivity is offered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.App.Assist;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Service.Autofill;
using Android.Views;
using Android.Views.Autofill;
using Android.Widget;
using Pelrevio.MyPasswordApp.Droid.AutoFill;
using Pelrevio.MyPasswordApp.Helpers;
using Pelrevio.MyPasswordApp.Models;
using Pelrevio.MyPasswordApp.Services;

namespace Pelrevio.MyPasswordApp.Droid.AutoFill
{
    [Service(Name = "com.pelrevio.ocular.Autofill.NewAutofillService", Label = "Pelrevio", Exported = true, Permission = Android.Manifest.Permission.BindAutofillService)]
    [IntentFilter(new[] { "android.service.autofill.AutofillService" })]
    [MetaData("android.autofill", Resource = "@xml/autofillservice")]
    class NewAutofillService : Android.Service.Autofill.AutofillService
    {
        // Incremented before each PendingIntent is created, so every intent gets its own request
        // code and UpdateCurrent cannot overwrite the extras of an earlier pending intent that
        // shares a code.
        private int PendingIntentID { get; set; }
        // Set anew on each fill request and read by CreateAutofillPageIntent and the catch block,
        // so it describes the most recent request this instance handled.
        private string CurrentURL { get; set; }
        private List<string> CurrentTags { get; set; }
        // Holds only one username field; when several nodes qualify, the last one visited wins.
        private AutofillId UsernameNode { get; set; }
        private List<AutofillId> PasswordAutofillIDS { get; set; }

        // Caps the credential datasets. For example, 8 unique matches are cut to the first 5 by
        // GetRange(0, 5).
        private const int SUGGESTION_LIMIT = 5;

        // The Key is both the label shown and the placeholder text put into fields; the Value is
        // used only by CreateCallToActionDataSet, for the first password field.
        KeyValuePair<string, string> SEARCH_FOR_CREDENTIAL_MESSAGE = new KeyValuePair<string, string>("Autofill with Pelrevio", "DEAFAULT VALUE");
        // Used only by the catch path in OnFillRequest.
        KeyValuePair<string, string> VAULT_IS_LOCKED = new KeyValuePair<string, string>("Autofill with Pelrevio", "DEAFAULT VALUE");
        AutofillHelper AutofillHelper = new AutofillHelper();

        public override void OnCreate()
        {
            // Replaces the instance created by the field initializer each time the service is
            // created.
            AutofillHelper = new AutofillHelper();

            base.OnCreate();
        }

        // Every path ends in one call to callback.OnSuccess, passing null when there is nothing to
        // offer. The await sits inside the try, so failures in the tasks' setup are still caught
        // here.
        public override async void OnFillRequest(Android.Service.Autofill.FillRequest request, CancellationSignal cancellationSignal, FillCallback callback)
        {
            try
            {
                // Uses the last fill context, which holds the newest snapshot of the screen.
                AssistStructure structure = request.FillContexts?.LastOrDefault()?.Structure;

                // Requests from this package get an empty response, so no suggestions appear
                // inside that app.
                if (structure.ActivityComponent.PackageName == "com.pelrevio.ocular")
                {
                    callback.OnSuccess(null);
                    return;
                }

                var viewNodes = StructureParser.ParseStructure(structure, 0);
                // Reset on each request so that fields from an earlier request do not carry over.
                PasswordAutofillIDS = new List<AutofillId>();
                UsernameNode = null;

                foreach (var node in viewNodes)
                {
                    if (StructureParser.IsValid(node))
                    {
                        // A node that matches both checks counts as a username only. For example,
                        // a hint "Email or password" contains both "email" and "password" and so
                        // goes to UsernameNode.
                        if (StructureParser.IsPassword(node) && !StructureParser.IsUsername(node))
                        {
                            PasswordAutofillIDS.Add(node.AutofillId);
                        }
                        else if (StructureParser.IsUsername(node))
                        {
                            UsernameNode = node.AutofillId;
                        }
                    }
                }

                // With no password field and no username field there is nothing to fill, so the
                // response is empty.
                if (!PasswordAutofillIDS.Any() && UsernameNode == null)
                {
                    callback.OnSuccess(null);
                    return;
                }
                CurrentURL = "";
                CurrentURL = StructureParser.GetURL(viewNodes, structure, this);
                // A value without a dot is treated as an app. "accounts.example.com" gives false
                // and a label "My Mail" becomes "mymail" and gives true, but the package fallback
                // "mail.com" for com.example.mail contains a dot and counts as web.
                var isApp = !CurrentURL.Contains(".");
                CurrentTags = StructureParser.GetTags(viewNodes, structure, isApp, this);

                // While AppSettings.OldAutofillActive is set, web pages from browsers missing from
                // NewAutofillCompatibleBrowsers get no datasets.
                if (!isApp && AppSettings.OldAutofillActive && !AutofillHelper.NewAutofillCompatibleBrowsers.Contains(structure.ActivityComponent.PackageName))
                {
                    callback.OnSuccess(null);
                    return;
                }

                var fillResponseBuilder = new FillResponse.Builder();

                if (AuthenticationService.IsAuthenticated)
                {
                    // The first dataset is a placeholder. Because SetAuthentication is attached
                    // below, choosing it starts the MainActivity intent under the Android autofill
                    // API, and the label text is not written into the fields.
                    var dataSetBuilder = new Dataset.Builder(new RemoteViews(PackageName, Resource.Layout.keyboard_autofill_item));
                    if (UsernameNode != null)
                    {
                        dataSetBuilder.SetValue(UsernameNode, AutofillValue.ForText(SEARCH_FOR_CREDENTIAL_MESSAGE.Key));
                    }
                    foreach (var passNode in PasswordAutofillIDS)
                    {
                        dataSetBuilder.SetValue(passNode, AutofillValue.ForText(SEARCH_FOR_CREDENTIAL_MESSAGE.Key));
                    }

                    PendingIntent pendingIntent = CreateAutofillPageIntent();
                    dataSetBuilder.SetAuthentication(pendingIntent.IntentSender);
                    fillResponseBuilder.AddDataset(dataSetBuilder.Build());

                    var matchedCredentials = AutofillHelper.GetCredentialsAssociatedWithTags(CurrentTags);
                    // Removes duplicate credentials by Id and keeps the first occurrence of each.
                    matchedCredentials = matchedCredentials.GroupBy(x => x.Id).Select(y => y.First()).ToList();

                    if(matchedCredentials.Count > SUGGESTION_LIMIT)
                    {
                        matchedCredentials = matchedCredentials.GetRange(0, SUGGESTION_LIMIT);
                    }

                    var tasks = new List<Task>();
                    // Copies the properties into locals so the worker tasks capture this request's
                    // values and not the shared properties.
                    var passwordAutofillIds = PasswordAutofillIDS;
                    var usernameNode = UsernameNode;
                    foreach(var credential in matchedCredentials)
                    {
                        // Only the Id crosses into the task. The record is looked up again on the
                        // worker thread because a Realm object is tied to the thread of the
                        // instance that loaded it.
                        var passwordId = credential.Id; 
                        tasks.Add(Task.Run(() =>
                        {
                            try
                            {
                                var cred = RealmDBFactory.GetInstance().All<Credential>().FirstOrDefault(x => x.Id == passwordId);
                                var datasetBuilder = CreateAutoFillDataSetBuilder(passwordAutofillIds, usernameNode, cred);
                                // A null builder means the credential has no password or there is
                                // no password field, so that credential is skipped.
                                if(datasetBuilder != null)
                                {
                                    // Several tasks add datasets at the same time, so access to
                                    // the shared builder is serialized. The datasets therefore
                                    // appear in the order the tasks finish, not the order of the
                                    // matches.
                                    lock (fillResponseBuilder)
                                    {
                                        fillResponseBuilder.AddDataset(datasetBuilder.Build());
                                    }
                                }
                            }
                            catch(Exception ex)
                            {
                                // A failure on one credential is logged and only that dataset is
                                // dropped; the others are still added.
                                Logger.WriteLog("Failed to fill Android Autodill dataset", ex);
                            }
                        }));
                    }
                    // The response is built only after all tasks finish, so it holds every dataset
                    // that succeeded.
                    await Task.WhenAll(tasks.ToArray());
                    callback.OnSuccess(fillResponseBuilder.Build());
                }
                else
                {
                    // Without authentication no credential data is read; only a single tappable
                    // entry is offered, which opens the app.
                    fillResponseBuilder = new FillResponse.Builder();

                    var callToActionDataset = new RemoteViews(PackageName, Resource.Layout.autofill_item);
                    callToActionDataset.SetTextViewText(Resource.Id.entry_username, SEARCH_FOR_CREDENTIAL_MESSAGE.Key);
                    var dataSetBuilder = new Dataset.Builder(callToActionDataset);
                    if (UsernameNode != null)
                    {
                        dataSetBuilder.SetValue(UsernameNode, AutofillValue.ForText(SEARCH_FOR_CREDENTIAL_MESSAGE.Key));
                    }
                    foreach (var passNode in PasswordAutofillIDS)
                    {
                        dataSetBuilder.SetValue(passNode, AutofillValue.ForText(SEARCH_FOR_CREDENTIAL_MESSAGE.Key));
                    }

                    PendingIntent pendingIntent = CreateAutofillPageIntent();
                    dataSetBuilder.SetAuthentication(pendingIntent.IntentSender);
                    fillResponseBuilder.AddDataset(dataSetBuilder.Build());

                    callback.OnSuccess(fillResponseBuilder.Build());
                }
            }
            catch (Exception)
            {
                //This happens if the autofill is still there even when the app is closed
                if (PasswordAutofillIDS?.Any() != true && UsernameNode == null)
                {
                    callback.OnSuccess(null);
                    return;
                }
                // Uses whatever field ids and URL were stored before the failure, and attaches an
                // authentication intent that opens the app.
                var fillResponseBuilder = new FillResponse.Builder();
                var lockedApplicationDataSet = CreateCallToActionDataSet(PasswordAutofillIDS, UsernameNode, VAULT_IS_LOCKED, CurrentURL);
                fillResponseBuilder.AddDataset(lockedApplicationDataSet);
                callback.OnSuccess(fillResponseBuilder.Build());
            }
        }
        
        // Reads CurrentURL and CurrentTags, so it must run after OnFillRequest has set them for
        // the current request.
        private PendingIntent CreateAutofillPageIntent()
        {
            Intent intent = new Intent(this, typeof(MainActivity));
            intent.PutExtra("SelectingPasswordForAutoSelect", true);
            intent.PutExtra("AutofillDomain", AutofillHelper.GetRootDomain(CurrentURL));
            intent.PutExtra("AutofillTags", CurrentTags?.ToArray());
            intent.PutExtra("IsNewAutofillSession", true);
            // NoHistory keeps the launched activity out of the back stack once the user leaves it.
            intent.AddFlags(ActivityFlags.NoHistory);

            PendingIntent pendingIntent = null;

            // Releases after R (Android 12 and later) require an explicit mutability flag. Mutable
            // lets the system add the autofill extras to the intent when it fires.
            if (Android.OS.Build.VERSION.SdkInt > Android.OS.BuildVersionCodes.R)
            {
                pendingIntent = PendingIntent.GetActivity(this, ++PendingIntentID, intent, PendingIntentFlags.Mutable | PendingIntentFlags.UpdateCurrent);
            }
            else
            {
                pendingIntent = PendingIntent.GetActivity(this, ++PendingIntentID, intent, PendingIntentFlags.UpdateCurrent);
            }

            return pendingIntent;
        }

        public override void OnSaveRequest(SaveRequest request, SaveCallback callback)
        {
        }


        // Builds a dataset whose row shows the credential's description and username. It fills the
        // username field, if present, and only the first password field. It returns null when no
        // password is returned or there is no password field.
        private Dataset.Builder CreateAutoFillDataSetBuilder(List<AutofillId> passwordNodes, AutofillId usernameNode, Credential associatedCredential)
        {
            //Remote view is in reality a custom notification. The application is not linked to the autofill's apk so something like a click listener would not work on a build in element
            var remoteViewDataSet = new RemoteViews(PackageName, Resource.Layout.autofill_with_password);
            remoteViewDataSet.SetTextViewText(Resource.Id.app_name, associatedCredential.Description);
            remoteViewDataSet.SetTextViewText(Resource.Id.entry_username, associatedCredential.Username);
            var dataSetBuilder = new Dataset.Builder(remoteViewDataSet);
            if (usernameNode != null)
            {
                dataSetBuilder.SetValue(usernameNode, AutofillValue.ForText(associatedCredential.Username));
            }

            // The password is read synchronously because this method runs inside a worker task,
            // not on an async path.
            var password = MyPasswordApp.Services.DataStore.GetPasswordNonAsync(associatedCredential);

            if (password != null && passwordNodes != null && passwordNodes.Count > 0)
            {
                dataSetBuilder.SetValue(passwordNodes[0], AutofillValue.ForText(password));
                return dataSetBuilder;
            }
            return null;
        }

        // Fills the message Key into the username field and its Value into the first password
        // field. Because the dataset carries an authentication intent, choosing it opens
        // MainActivity.
        private Dataset CreateCallToActionDataSet(List<AutofillId> passwordNodes, AutofillId usernameNode, KeyValuePair<string, string> associatedCredential, string url)
        {
            var callToActionDataset = new RemoteViews(PackageName, Resource.Layout.autofill_item);
            callToActionDataset.SetTextViewText(Resource.Id.entry_username, associatedCredential.Key);
            var dataSetBuilder = new Dataset.Builder(callToActionDataset);
            if (usernameNode != null)
            {
                dataSetBuilder.SetValue(usernameNode, AutofillValue.ForText(associatedCredential.Key));
            }
            if (passwordNodes?.Count > 0)
            {
                dataSetBuilder.SetValue(passwordNodes[0], AutofillValue.ForText(associatedCredential.Value));
            }

            PendingIntent pendingIntent = CreateAutofillPageIntent();
            dataSetBuilder.SetAuthentication(pendingIntent.IntentSender);

            return dataSetBuilder.Build();
        }

        private List<AssistStructure.ViewNode> ParseStructure(AssistStructure structure, int recursionLevel)
        {
            var viewNodes = new List<AssistStructure.ViewNode>();
            for (int i = 0; i < structure.WindowNodeCount; i++)
            {
                viewNodes.AddRange(GetNodes(structure.GetWindowNodeAt(i).RootViewNode, 0));
            }

            return viewNodes;
        }

        private List<AssistStructure.ViewNode> GetNodes(AssistStructure.ViewNode currentNode, int recursionLevel)
        {
            var nodeList = new List<AssistStructure.ViewNode>();
            if (recursionLevel > 20) return nodeList;

            for (int i = 0; i < currentNode.ChildCount; i++)
            {
                var child = currentNode.GetChildAt(i);
                if (child.ClassName.Contains("EditText") || child?.HtmlInfo?.Tag == "input")
                {
                    nodeList.Add(child);
                }

                nodeList.AddRange(GetNodes(child, recursionLevel + 1));
            }

            return nodeList;
        }
    }

    /// <summary>
    /// Static helpers that turn an AssistStructure into candidate input nodes, classify them, and
    /// derive the domain and tags used to match credentials.
    /// </summary>
    internal static class StructureParser
    {
        /// <summary>
        /// Hints are matched as lowercase substrings of a node's hint or id entry, so mixed-case
        /// entries match the same text as their lowercase forms.
        /// </summary>
        static string[] PasswordHints = new[] { "password", "Password", "login_password" };
        static string[] UsernameHints = new[] { "Username", "username", "Email", "email", "Email Address", "email address", "Phone number", "phone number", "login_identifier", "sähköposti", "käyttäjä" };
        static string[] InvalidHints = new[] { "search" };

        public static bool IsPassword(AssistStructure.ViewNode node)
        {
            var nodeHint = node.Hint?.ToLower() ?? "";
            var nodeIdEntry = node.IdEntry?.ToLower() ?? "";
            // InputType is tested bit-wise with HasFlag against the password variations; a hint or
            // id containing a password hint also counts.
            var isPasswordByValue = node.InputType.HasFlag(Android.Text.InputTypes.TextVariationPassword)
                                || node.InputType.HasFlag(Android.Text.InputTypes.TextVariationWebPassword)
                                || node.InputType.HasFlag(Android.Text.InputTypes.NumberVariationPassword)
                                || PasswordHints.Any(n => nodeHint.Contains(n.ToLower()) || nodeIdEntry.Contains(n.ToLower()));

            //If we do not have the proper input type but substantial evidence points towards this being a web password field
            if (!isPasswordByValue && node.HtmlInfo != null && node.HtmlInfo.Tag == "input" && node.HtmlInfo.Attributes?.Any() == true)
            {
                // Each HTML attribute is a name/value pair, and the comparison ignores case. For
                // example, <input type="Password"> qualifies even when the reported InputType has
                // no password flag.
                foreach (var attribute in node.HtmlInfo.Attributes)
                {
                    var first = attribute.First as Java.Lang.String;
                    var second = attribute.Second as Java.Lang.String;

                    if (first != null && second != null && first.ToLowerCase().ToString() == "type" && second.ToLowerCase().ToString() == "password")
                    {
                        isPasswordByValue = true;
                        break;
                    }
                }
            }

            return isPasswordByValue;
        }

        public static bool IsUsername(AssistStructure.ViewNode node)
        {
            var nodeHint = node.Hint?.ToLower() ?? "";
            var nodeIdEntry = node.IdEntry?.ToLower() ?? "";
            var isUserName = UsernameHints.Any(n => nodeHint.Contains(n.ToLower()) || nodeIdEntry.Contains(n.ToLower()));

            if (node.HtmlInfo?.Attributes != null)
            {
                foreach (var attribute in node.HtmlInfo.Attributes)
                {
                    var second = attribute.Second as Java.Lang.String;

                    // Any attribute value containing a hint qualifies. For example,
                    // autocomplete="username" or name="login_identifier" marks the node as a
                    // username field.
                    if (second != null && UsernameHints.Any(n => second.ToString().ToLower().Contains(n)))
                    {
                        isUserName = true;
                        break;
                    }
                }
            }

            return isUserName;
        }

        /// <summary>
        /// Rejects a node when its hint, id entry or any HTML attribute value contains "search", so
        /// a search box is not taken as a login field.
        /// </summary>
        public static bool IsValid(AssistStructure.ViewNode node)
        {
            var isValid = !InvalidHints.Any(n =>
            {
                return node.Hint?.ToLower().Contains(n.ToLower()) == true
                || node.IdEntry?.ToLower().Contains(n.ToLower()) == true;
            });

            if (node.HtmlInfo?.Attributes != null)
            {
                foreach (var attribute in node.HtmlInfo.Attributes)
                {
                    var second = attribute.Second as Java.Lang.String;

                    if (second != null && InvalidHints.Any(n => second.ToString().ToLower().Contains(n.ToLower())))
                    {
                        isValid = false;
                        break;
                    }
                }
            }

            return isValid;
        }

        /// <summary>
        /// Collects candidates from every window's tree in window order. The recursionLevel
        /// parameter is not read, because each walk starts at depth 0.
        /// </summary>
        public static List<AssistStructure.ViewNode> ParseStructure(AssistStructure structure, int recursionLevel)
        {
            var viewNodes = new List<AssistStructure.ViewNode>();
            for (int i = 0; i < structure.WindowNodeCount; i++)
            {
                viewNodes.AddRange(GetNodes(structure.GetWindowNodeAt(i).RootViewNode, 0));
            }

            return viewNodes;
        }

        private static List<AssistStructure.ViewNode> GetNodes(AssistStructure.ViewNode currentNode, int recursionLevel)
        {
            var nodeList = new List<AssistStructure.ViewNode>();
            // Nodes deeper than 50 levels are not visited, which bounds recursion on very deep
            // trees.
            if (recursionLevel > 50) return nodeList;
            for (int i = 0; i < currentNode.ChildCount; i++)
            {
                var child = currentNode.GetChildAt(i);
                // A node counts as a candidate if it is an EditText or a WebView, an HTML input,
                // or has autofill hints. Its children are visited even when the node itself is
                // added, so inputs inside a WebView are found as well.
                if (child.ClassName?.Contains("EditText") == true || child.ClassName?.Contains("WebView") == true || child?.HtmlInfo?.Tag == "input" || child.GetAutofillHints()?.Count() > 0)
                {
                    nodeList.Add(child);
                }

                nodeList.AddRange(GetNodes(child, recursionLevel + 1));
            }

            return nodeList;
        }

        public static string GetURL(List<AssistStructure.ViewNode> viewNodes, AssistStructure structure, Context context)
        {
            var name = GetAppName(structure.ActivityComponent.PackageName, context);
            var packageInfo = structure.ActivityComponent.PackageName.Split('.');
            // Builds "<third segment>.<first segment>". For example, com.example.mail gives
            // segments [com, example, mail], index Min(2, 2) = 2, and the result "mail.com";
            // com.app gives "app.com".
            var packageName = $"{packageInfo[Math.Min(2, packageInfo.Length - 1)]}.{packageInfo[0]}";

            // Takes the first node whose id is url_bar or that has a web domain, and uses that
            // node's WebDomain.
            var domain = viewNodes.Where(n => n.IdEntry == "url_bar" || !string.IsNullOrEmpty(n.WebDomain)).FirstOrDefault()?.WebDomain;

            if (domain == null)
            {
                // Without a web domain, the app label is used in lowercase with spaces removed;
                // when no label is available, the package-derived name is used.
                domain = name?.ToLower().Replace(" ", string.Empty) ?? packageName;
            }

            return domain;
        }

        public static List<string> GetTags(List<AssistStructure.ViewNode> viewNodes, AssistStructure structure, bool isApp, Context context)
        {
            List<string> tags;

            if (isApp)
            {
                var name = GetAppName(structure.ActivityComponent.PackageName, context);
                var packageInfo = structure.ActivityComponent.PackageName.Split('.');
                var packageName = $"{packageInfo[Math.Min(2, packageInfo.Length - 1)]}.{packageInfo[0]}";

                // Indexing packageInfo[1] needs a package name of at least two segments. For
                // example, label "My Mail" with com.example.mail gives ["mymail", "mail.com",
                // "example", "mail"]; a missing label adds a null tag.
                tags = new List<string> { name?.ToLower().Replace(" ", string.Empty), packageName, packageInfo[1], packageInfo[Math.Min(2, packageInfo.Length - 1)] };
            }
            else
            {
                //We need to differentiate between web and mobile app
                var domain = viewNodes.Where(n => n.IdEntry == "url_bar" || !string.IsNullOrEmpty(n.WebDomain)).FirstOrDefault()?.WebDomain;
                var autofillHelper = new AutofillHelper();
                // If the root domain comes back as "example.com", the tags become the full domain
                // plus "example".
                var rootDomain = autofillHelper.GetRootDomain(domain);

                tags = new List<string> { domain };

                if (!string.IsNullOrEmpty(rootDomain))
                {
                    var domainInfo = rootDomain.Split('.');
                    tags.Add(domainInfo[0]);
                }
            }

            return tags;
        }

        /// <summary>
        /// Returns the installed app's label, or null when the package manager cannot find the
        /// package.
        /// </summary>
        private static string GetAppName(string packageName, Context context)
        {
            var pkgManager = context.PackageManager;
            ApplicationInfo info;

            try
            {
                info = pkgManager.GetApplicationInfo(packageName, 0);
            }
            catch (Android.Content.PM.PackageManager.NameNotFoundException)
            {
                return null;
            }

            return pkgManager.GetApplicationLabel(info);
        }
    }
}
