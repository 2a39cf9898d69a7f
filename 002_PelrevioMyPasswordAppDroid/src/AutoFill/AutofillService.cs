/*
 * Watches supported browsers as an accessibility service. When a password field gains focus, it
 * reads the address bar and floats an overlay listing up to five stored credentials whose tags
 * match the page's root domain. OnAccessibilityEvent drives everything: focus events build the
 * overlay through SetupAutofillSuggestionViewOverlay, and window change events remove an overlay
 * whose page has changed and fill the fields when a choice is pending. A choice is pending when
 * AppSettings.OldAutofillCredentialId is not -1. OnItemClick here or DeviceAction_Android.Autofill
 * sets it, and the next window event that reaches the fill block consumes it. URL and
 * OldAutofillPage are shared across these callbacks, and OldAutofillPage is set to null at every
 * removal so the null checks before later removals hold.
 */
using Android.AccessibilityServices;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Service.Autofill;
using Android.Text;
using Android.Views;
using Android.Views.Accessibility;
using Android.Views.Autofill;
using Android.Widget;
using Pelrevio.MyPasswordApp.Droid.AutoFill;
using Pelrevio.MyPasswordApp.Helpers;
using Pelrevio.MyPasswordApp.Models;
using Pelrevio.MyPasswordApp.Services;
using Realms;
using System;
using System.Collections.Generic;
using System.Linq;
using static Android.Views.ViewGroup;

namespace Pelrevio.MyPasswordApp.Droid.AutoFill
{
    /// <summary>
    /// Registered as an exported accessibility service guarded by the bind-accessibility
    /// permission, which only the system holds. Its event and feedback settings come from the
    /// referenced XML resource.
    /// </summary>
    [Service(Exported = true, Permission = "android.permission.BIND_ACCESSIBILITY_SERVICE", Label = "Pelrevio")]
    [IntentFilter(new string[] { "android.accessibilityservice.AccessibilityService" })]
    [MetaData("android.accessibilityservice", Resource = "@xml/accessibilityservice")]
    class AutofillService : AccessibilityService, AdapterView.IOnItemClickListener
    {
        // LastAutofillCall starts at MinValue, so the first password focus after start passes the
        // 30-second throttle at once.
        public AutofillService()
        {
            LastAutofillCall = DateTimeOffset.MinValue;
            TimeBetweenCalls = new TimeSpan(0, 0, 30);
            // Keys are browser package names and values are bare view ids of their address bars.
            // OnAccessibilityEvent builds the full id as package + ":id/" + value, so package p
            // with value url_bar is looked up as p:id/url_bar. Apps not in this map never get the
            // overlay.
            BrowserURLBars = new Dictionary<string, string>()
            {
                {"com.android.chrome", "url_bar"},
                {"com.chrome.beta", "url_bar"},
                {"org.chromium.chrome", "url_bar"},
                {"com.android.browser", "url"},
                {"com.brave.browser", "url_bar"},
                {"com.opera.browser", "url_field"},
                {"com.opera.browser.beta", "url_field"},
                {"com.opera.mini.native", "url_field"},
                {"com.chrome.dev", "url_bar"},
                {"com.chrome.canary", "url_bar"},
                {"com.google.android.apps.chrome", "url_bar"},
                {"com.google.android.apps.chrome_dev", "url_bar"},
                {"org.codeaurora.swe.browser", "url_bar"},
                {"org.iron.srware", "url_bar"},
                {"com.sec.android.app.sbrowser", "location_bar_edit_text"},
                {"com.sec.android.app.sbrowser.beta", "location_bar_edit_text"},
                {"org.mozilla.firefox", "mozac_browser_toolbar_url_view"},
                {"org.mozilla.firefox_beta", "url_bar_title"},
                {"org.mozilla.fennec_aurora", "url_bar_title"},
                {"org.mozilla.focus", "display_url"},
                {"org.mozilla.klar", "display_url"},
                {"com.ghostery.android.ghostery", "search_field"},
                {"org.adblockplus.browser", "url_bar_title"},
                {"com.htc.sense.browser", "title"},
                {"com.amazon.cloud9", "url"},
                {"mobi.mgeek.TunnyBrowser", "title"},
                {"com.nubelacorp.javelin", "enterUrl"},
                {"com.jerky.browser2", "enterUrl"},
                {"com.mx.browser", "address_editor_with_progress"},
                {"com.mx.browser.tablet", "address_editor_with_progress"},
                {"com.linkbubble.playstore", "url_text"},
                {"com.ksmobile.cb", "address_bar_edit_text"},
                {"acr.browser.lightning", "search"},
                {"acr.browser.barebones", "search"},
                {"com.microsoft.emmx", "url_bar"},
                {"com.duckduckgo.mobile.android", "omnibarTextInput"},
                {"mark.via.gp", "aw"},
                {"org.bromite.bromite", "url_bar"},
                {"com.kiwibrowser.browser", "url_bar"},
                {"com.ecosia.android", "url_bar"}
            };
        }
        // Root domain read from the address bar when the overlay was opened. Window events compare
        // the current domain against it to decide whether the overlay and a pending fill still
        // apply, and it is split on dots to build search tags.
        private string URL;
        private AutofillHelper AutofillHelper;
        private IWindowManager windowManager;
        // Overlay currently attached to the window manager, or null when none is shown.
        private View OldAutofillPage;
        // Rows backing the overlay list in adapter order, so OnItemClick can index it directly by
        // position.
        private List<Credential> SelectedCredentials;
        private DateTimeOffset LastAutofillCall;
        private TimeSpan TimeBetweenCalls;
        // Maximum number of rows shown in the overlay after duplicates are removed.
        private const int SUGGESTION_LIMIT = 5;
        private Dictionary<string, string> BrowserURLBars;
        // Creates the helper and window manager that the event handlers use, and flags in settings
        // that this accessibility flow is running; OnDestroy clears the flag.
        public override void OnCreate()
        {
            AutofillHelper = new AutofillHelper();
            windowManager = GetSystemService("window").JavaCast<IWindowManager>();
            AppSettings.OldAutofillActive = true;
            base.OnCreate();
        }

        public override void OnDestroy()
        {
            AppSettings.OldAutofillActive = false;
            base.OnDestroy();
        }

        // Every event first passes the login, package and window filters. After that, ViewFocused
        // may open the overlay, and WindowStateChanged or WindowContentChanged may close it or
        // fill a pending credential.
        public override void OnAccessibilityEvent(AccessibilityEvent e)
        {
            try
            {
                if (!AppSettings.LoggedIn)
                {
                    // DisableSelf stops the service, but the rest of this event is still
                    // processed.
                    this.DisableSelf();
                }

                var rootInActiveWindow = this.RootInActiveWindow;

                // Leaves, and removes any overlay, when the active app has no mapped address bar
                // or is listed among the browsers handled by the newer autofill path.
                if (rootInActiveWindow != null && (!this.BrowserURLBars.ContainsKey(rootInActiveWindow.PackageName) || AutofillHelper.NewAutofillCompatibleBrowsers.Contains(rootInActiveWindow.PackageName)))
                {
                    if (this.OldAutofillPage != null)
                    {
                        this.windowManager.RemoveViewImmediate(this.OldAutofillPage);
                        this.OldAutofillPage = null;
                    }

                    return;
                }

                // Ignores events whose package differs from the active window's, and events from
                // the package named here.
                if (rootInActiveWindow == null || rootInActiveWindow.PackageName != e.PackageName || e.PackageName == "com.pelrevio.ocular")
                {
                    return;
                }

                switch (e.EventType)
                {
                    case EventTypes.ViewFocused:
                        // Reacts only to password fields and at most once per TimeBetweenCalls. A
                        // focus 20 s after the last accepted one is ignored, and one 31 s after
                        // opens the overlay again.
                        if (e.Source != null && e.Source.Password && (DateTimeOffset.Now - LastAutofillCall) >= this.TimeBetweenCalls)
                        {
                            // Collects editable nodes of the event's window depth-first, so the
                            // password node picked below is the first one in tree order, not
                            // necessarily the focused one.
                            var nodes = this.GetNodes(rootInActiveWindow, e, (n => n?.Editable ?? false), 0);
                            // The timestamp is set before the address bar lookup, so a page
                            // without an address bar node still uses up the 30-second interval.
                            LastAutofillCall = DateTimeOffset.Now;

                            var passwordNode = nodes.Where(n => n.Password).FirstOrDefault();

                            Rect passwordEntryRect = new Rect();
                            // Bounds relative to the parent node;
                            // SetupAutofillSuggestionViewOverlay uses Left and Bottom as the
                            // overlay's offsets.
                            passwordNode.GetBoundsInParent(passwordEntryRect);

                            AccessibilityNodeInfo urlInfo = rootInActiveWindow.FindAccessibilityNodeInfosByViewId(rootInActiveWindow.PackageName + ":id/" + this.BrowserURLBars[rootInActiveWindow.PackageName]).FirstOrDefault();
                            // Without an address bar there is no domain to match tags against, so
                            // no overlay is shown.
                            if (null == urlInfo) return;

                            URL = AutofillHelper.GetRootDomain(urlInfo.Text);
                            // Removes any earlier overlay first, because the new one overwrites
                            // the OldAutofillPage reference.
                            if (OldAutofillPage != null)
                            {
                                windowManager.RemoveViewImmediate(OldAutofillPage);
                                OldAutofillPage = null;
                            }
                            SetupAutofillSuggestionViewOverlay(passwordEntryRect);
                        }


                        break;

                    case EventTypes.WindowStateChanged:
                    case EventTypes.WindowContentChanged:
                        // Editable nodes are gathered here but are used only when a pending
                        // credential is filled below.
                        var nodesPage = GetNodes(rootInActiveWindow, e, (n => n?.Editable ?? false), 0);
                        string currentUrl;

                        // Any failure while reading the address bar leaves currentUrl empty. If no
                        // node is found, FirstOrDefault returns null and reading Text throws,
                        // which lands in the catch.
                        try
                        {
                            AccessibilityNodeInfo currentUrlInfo = rootInActiveWindow.FindAccessibilityNodeInfosByViewId(rootInActiveWindow.PackageName + ":id/" + this.BrowserURLBars[rootInActiveWindow.PackageName]).FirstOrDefault();
                            currentUrl = AutofillHelper.GetRootDomain(currentUrlInfo.Text);
                        }
                        catch (Exception)
                        {
                            currentUrl = "";
                        }

                        if (OldAutofillPage != null)
                        {
                            // An empty or different domain means the page the overlay was built
                            // for is gone. The overlay is removed, and the event returns without
                            // touching a pending choice.
                            if (string.IsNullOrEmpty(currentUrl) || currentUrl != URL)
                            {
                                windowManager.RemoveViewImmediate(OldAutofillPage);
                                OldAutofillPage = null;
                                return;
                            }
                        }

                        // -1 means no pending choice. Any other value is a credential Id set by
                        // OnItemClick or by DeviceAction_Android.Autofill.
                        if (AppSettings.OldAutofillCredentialId != -1)
                        {
                            var selectedCredential = RealmDBFactory.GetInstance().All<Pelrevio.MyPasswordApp.Models.Credential>().FirstOrDefault(x => x.Id == AppSettings.OldAutofillCredentialId);
                            // Fills only when the stored credential still exists and the page
                            // domain still equals the one captured when the overlay opened.
                            if (selectedCredential != null && !string.IsNullOrEmpty(currentUrl) && currentUrl == URL)
                            {
                                var passwordNode = nodesPage.Where(n => n.Password).FirstOrDefault();

                                // The username field is the last editable node before the first
                                // password node, so nodes [search, email, password] give email.
                                var usernameNode = nodesPage.TakeWhile(n => !n.Password).LastOrDefault();

                                string pass = DataStore.GetPasswordNonAsync(selectedCredential);

                                // Both a password and a stored username are required; otherwise
                                // neither field is written.
                                if (!string.IsNullOrEmpty(pass) && !string.IsNullOrEmpty(selectedCredential.Username))
                                {
                                    SetText(usernameNode, selectedCredential.Username);
                                    SetText(passwordNode, pass);
                                }
                            }

                            // Once this block runs, the pending Id is cleared whether or not
                            // filling happened, so a choice is applied at most once.
                            AppSettings.OldAutofillCredentialId = -1;
                        }
                        break;
                }
            }
            catch (Exception)
            {
                // Any exception also drops the pending choice, so later events don't retry it.
                AppSettings.OldAutofillCredentialId = -1;
            }
        }

        // Opens the main activity in selection mode, passing the domain and search tags. The
        // credential picked there comes back through AppSettings.OldAutofillCredentialId and is
        // filled on a later window event.
        private void OpenListButton_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(this, typeof(MainActivity));
            intent.PutExtra("SelectingPasswordForAutoSelect", true);
            intent.PutExtra("AutofillDomain", AutofillHelper.GetRootDomain(URL));

            // Tags are the full domain and its first label, so example.com gives example.com and
            // example.
            string[] URLSections = URL.Split('.');
            intent.PutExtra("AutofillTags", new string[] { URL, URLSections[0] });

            intent.PutExtra("IsNewAutofillSession", false);
            intent.PutExtra("OldAutofillURL", URL);
            // NewTask is required because the activity is started from the service's application
            // context rather than from an activity.
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);

            this.windowManager.RemoveViewImmediate(OldAutofillPage);
            this.OldAutofillPage = null;

            ApplicationContext.StartActivity(intent);
        }

        // Writes text through the accessibility SetText action and then focuses the node. Failures
        // are swallowed, so a failing username write doesn't stop the caller's password write.
        private void SetText(AccessibilityNodeInfo node, string value)
        {
            try
            {
                var args = new Bundle();
                args.PutString(AccessibilityNodeInfo.ActionArgumentSetTextCharsequence, value);
                node.PerformAction(Android.Views.Accessibility.Action.SetText, args);
                node.PerformAction(Android.Views.Accessibility.Action.Focus);
            }
            catch (Exception)
            {
            }
        }

        // Builds the suggestion panel: 800 pixels high, 80% of display width and not focusable, so
        // key input stays with the underlying app. With Center gravity, X and Y are offsets from
        // the screen center, so a field with Left 40 and Bottom 300 shifts the panel 40 right and
        // 300 down.
        public async void SetupAutofillSuggestionViewOverlay(Rect passwordEntryRect)
        {
            var layoutParams = new WindowManagerLayoutParams()
            {
                Gravity = GravityFlags.Center,
                Height = 800,
                Width = (int)(this.windowManager.DefaultDisplay.Width * .8f),
                Type = WindowManagerTypes.AccessibilityOverlay,
                Flags = WindowManagerFlags.NotFocusable,
                Format = Format.Translucent
            };

            layoutParams.X = passwordEntryRect.Left;
            layoutParams.Y = passwordEntryRect.Bottom;

            var layoutInflater = (LayoutInflater)this.GetSystemService("layout_inflater");
            OldAutofillPage = layoutInflater.Inflate(Resource.Layout.view_overlay_autofill, null);

            // AddView is posted to the main thread and may run after the buttons and list below
            // are wired on the inflated, still unattached view.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                windowManager.AddView(OldAutofillPage, layoutParams);
            });

            ((Button)OldAutofillPage.FindViewById(Resource.Id.closeButton)).Click += CloseButton_Click;
            ((Button)OldAutofillPage.FindViewById(Resource.Id.closeButton)).TextAlignment = TextAlignment.TextEnd;
            ((Button)OldAutofillPage.FindViewById(Resource.Id.btnOpenList)).Click += OpenListButton_Click;

            var listView = OldAutofillPage.FindViewById<ListView>(Resource.Id.listViewSuggestions);
            SelectedCredentials = new List<Credential>();

            // While the app is locked no lookup happens, SelectedCredentials stays empty, and the
            // prompt below explains the lock.
            if (AuthenticationService.IsAuthenticated)
            {
                string[] URLSections = URL.Split('.');

                List<string> searchParameters = new List<string>()
                {
                    URL,
                    URLSections[0],
                };

                SelectedCredentials = this.AutofillHelper.GetCredentialsAssociatedWithTags(searchParameters);

                // Keeps only the first credential per Pass_Id, in order, then trims to
                // SUGGESTION_LIMIT, so 7 unique matches show the first 5.
                SelectedCredentials = SelectedCredentials.GroupBy(x => x.Pass_Id).Select(y => y.First()).ToList();

                if (this.SelectedCredentials.Count > SUGGESTION_LIMIT)
                {
                    SelectedCredentials = SelectedCredentials.GetRange(0, SUGGESTION_LIMIT);
                }

                var adaptor = new CustomListViewAdapter(this.SelectedCredentials, this);

                listView.Divider = null;
                listView.DividerHeight = 0;
                listView.Adapter = adaptor;
                // Row taps go to this service's OnItemClick.
                listView.OnItemClickListener = this;
            }

            // With nothing to list, the prompt becomes visible and, like the list button, opens
            // the main activity to search.
            if (this.SelectedCredentials.Count <= 0)
            {
                TextView noCredentialsPrompt = (TextView)OldAutofillPage.FindViewById(Resource.Id.textViewNoCredentials);
                noCredentialsPrompt.Visibility = ViewStates.Visible;
                noCredentialsPrompt.Click += OpenListButton_Click;

                if (!AuthenticationService.IsAuthenticated)
                {
                    noCredentialsPrompt.Text = "Credentials are locked. Select the search button to unlock them.";
                }
            }
        }

        // Dismisses the overlay without recording any choice.
        private void CloseButton_Click(object sender, EventArgs e)
        {
            this.windowManager.RemoveViewImmediate(this.OldAutofillPage);
            this.OldAutofillPage = null;
        }

        // Records the tapped credential as pending and links it to the current domain. It then
        // clears accessibility and input focus and removes the overlay; the fields are filled on
        // the next window change event.
        public void OnItemClick(AdapterView parent, View view, int position, long id)
        {
            // Position maps straight into SelectedCredentials because the adapter was built from
            // this same list.
            Credential credential = SelectedCredentials[position];
            this.AutofillHelper.LinkCredentialToURL(credential.Id.ToString(), URL);
            AppSettings.OldAutofillCredentialId = credential.Id;

            var accessFocused = RootInActiveWindow.FindFocus(NodeFocus.Accessibility);

            if (accessFocused != null)
            {
                accessFocused.PerformAction(Android.Views.Accessibility.Action.ClearFocus);
            }

            var fieldFocused = RootInActiveWindow.FindFocus(NodeFocus.Input);

            if (fieldFocused != null)
            {
                fieldFocused.PerformAction(Android.Views.Accessibility.Action.ClearFocus);
            }

            this.windowManager.RemoveViewImmediate(this.OldAutofillPage);
            this.OldAutofillPage = null;
        }

        public override void OnInterrupt()
        {
            return;
        }

        // Depth-first walk returning descendants of root that satisfy condition, parents before
        // their children, and stopping past depth 100. The window check compares the parent's
        // window id with the event's.
        List<AccessibilityNodeInfo> GetNodes(AccessibilityNodeInfo root, AccessibilityEvent evnt, Func<AccessibilityNodeInfo, bool> condition, int recursionLevel)
        {
            List<AccessibilityNodeInfo> ret = new List<AccessibilityNodeInfo>();
            if (recursionLevel > 100 || root == null) return ret;

            for (int i = 0; i < root.ChildCount; i++)
            {
                AccessibilityNodeInfo childNode = root.GetChild(i);
                if (root.WindowId == evnt.WindowId && condition(childNode))
                    ret.Add(childNode);
                ret.AddRange(GetNodes(childNode, evnt, condition, recursionLevel + 1));
            }

            return ret;
        }
    }

    /// <summary>
    /// List adapter that shows each credential as a description and a username row, reusing the
    /// recycled row view when one is supplied.
    /// </summary>
    class CustomListViewAdapter : ArrayAdapter<Credential>
    {
        List<Credential> Credentials;
        Context CurrentContext;

        /// <summary>
        /// ToArray hands the base adapter a new array, so GetItem reads from that array while
        /// Credentials keeps the original list.
        /// </summary>
        public CustomListViewAdapter(List<Credential> data, Context context)
            : base(context, Resource.Layout.list_item_credential, data.ToArray())
        {
            Credentials = data;
            CurrentContext = context;
        }

        /// <summary>
        /// Inflates a row only when convertView is null; otherwise it rewrites the two text fields
        /// of the recycled view.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            if (view == null)
            {
                view = Android.Views.LayoutInflater.From(this.CurrentContext).Inflate(Resource.Layout.list_item_credential, null);
            }

            var credential = this.GetItem(position);

            view.FindViewById<TextView>(Resource.Id.textViewCredentialDescription).Text = credential.Description;
            view.FindViewById<TextView>(Resource.Id.textViewCredentialUsername).Text = credential.Username;

            return view;
        }
    }
}
