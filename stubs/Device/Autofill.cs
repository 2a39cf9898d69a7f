// The device's part in autofill: it plays Android for the app's two autofill services. Another app's
// login form, or a browser's page, can be brought in front. When the user has chosen the app as the
// device's autofill service, the form's assist structure goes to the app's autofill service in a fill
// request and its answer shows under the form, as Android's suggestions do; choosing one fills the
// form, or, if it needs authentication, starts the app with its intent (plus the assist structure)
// and fills the form with the dataset the activity returns. When the user has turned the app's
// accessibility service on, it is bound and gets the events the other app's window gives; the views
// it adds to the window manager show over the page. The system settings pages the app starts let the
// user turn either service on or off; back returns to the app.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.AccessibilityServices;
using Android.App;
using Android.App.Assist;
using Android.Content;
using Android.OS;
using Android.Service.Autofill;
using Android.Text;
using Android.Views;
using Android.Views.Accessibility;
using Android.Views.Autofill;
using Android.Widget;
using Pelrevio.MyPasswordApp.Droid;
using Xamarin.Forms.Platform.Android;
using Action = System.Action;

namespace Pelrevio.Device
{
    public partial class AndroidDevice
    {
        public const string AutofillCommands =
            "fill PACKAGE [WEB.DOMAIN] [FIELD ...] | browse BROWSER URL: another app's login form (a browser's page with a domain or URL) comes in front\n" +
            "  on it, and on the system settings pages the app opens: tap N (a field, a suggestion, a view over the page, a setting) | back (to Pelrevio)";

        const string AutofillSettings = "android.settings.REQUEST_SET_AUTOFILL_SERVICE";
        const string AccessibilitySettings = "android.settings.ACCESSIBILITY_SETTINGS";

        /// <summary>The browsers on the device: their label and the view id entry of their URL bar.</summary>
        static readonly Dictionary<string, (string Label, string UrlBar)> browsers = new Dictionary<string, (string, string)>
        {
            ["com.android.chrome"] = ("Chrome", "url_bar"),
            ["com.brave.browser"] = ("Brave", "url_bar"),
            ["org.mozilla.firefox"] = ("Firefox", "mozac_browser_toolbar_url_view"),
            ["com.sec.android.app.sbrowser"] = ("Samsung Internet", "location_bar_edit_text"),
        };

        static AndroidDevice running;
        static int windows;

        // Android starts the activity an intent names once the caller's work is done.
        static AndroidDevice() => Context.ActivityStarted += intent =>
        {
            var device = running;
            MainLooper.Post(() => device?.Open(intent));
        };

        static Context Phone => Android.App.Application.Context;
        static AutofillManager Autofill => (AutofillManager)Phone.GetSystemService("autofill");
        static AccessibilityManager Accessibility => (AccessibilityManager)Phone.GetSystemService("accessibility");
        static WindowManagerImpl Windows => (WindowManagerImpl)Phone.GetSystemService("window");

        readonly List<(string Text, Action Act)> systemTargets = new List<(string, Action)>();
        AccessibilityService accessibilityService;
        OtherApp other;
        bool otherInFront;
        string settingsPage;
        Activity autofillActivity;
        string systemSettings, keptSettings;

        bool AppInFront => settingsPage == null && !otherInFront;

        /// <summary>Another app: its screen as accessibility nodes, and its login form's fields as autofill sees them.</summary>
        class OtherApp
        {
            public string Package;
            public string Title;
            public AccessibilityNodeInfo Root;
            public AccessibilityNodeInfo UrlBar;
            public List<(string Name, AccessibilityNodeInfo Node, AutofillId Id)> Fields = new List<(string, AccessibilityNodeInfo, AutofillId)>();
            public AssistStructure Structure;
            public FillResponse Response;
            public string Note;
        }

        /// <summary>
        /// Boots the phone with the autofill service and accessibility service its system settings in the
        /// data folder keep (a new folder is a new phone: no service chosen, none on), nothing over the screen.
        /// </summary>
        void BootAutofill(string dataFolder)
        {
            running = this;
            systemSettings = Path.Combine(dataFolder, "system-settings");
            var kept = File.Exists(systemSettings) ? File.ReadAllLines(systemSettings) : new string[0];
            Autofill.HasEnabledAutofillServices = kept.Contains("autofill");
            Accessibility.EnabledServices.Clear();
            lock (Windows.Views)
                Windows.Views.Clear();
            foreach (var browser in browsers)
                Phone.PackageManager.InstalledApps[browser.Key] = browser.Value.Label;
            if (kept.Contains("accessibility"))
                MainLooper.Invoke(() => { TurnAccessibilityService(true); return true; });
        }

        /// <summary>Android writes its system settings as they change, whether the user or the app changed them.</summary>
        void KeepSystemSettings()
        {
            var settings = (Autofill.HasEnabledAutofillServices ? "autofill\n" : "") + (Accessibility.EnabledServices.Count > 0 ? "accessibility\n" : "");
            if (settings != keptSettings)
                File.WriteAllText(systemSettings, keptSettings = settings);
        }

        /// <summary>
        /// Brings another app's form with these fields in front (a page of the browser when a web domain
        /// is given) and, when the app is the chosen autofill service, sends it the fill request.
        /// </summary>
        void Fill(string package, string webDomain, string[] fields)
        {
            var app = OpenApp(package, webDomain, fields);
            if (!Autofill.HasEnabledAutofillServices)
            {
                app.Note = "(autofill: no autofill service is chosen in the device's settings)";
                return;
            }
            var service = (Android.Service.Autofill.AutofillService)Activator.CreateInstance(ServiceType("android.service.autofill.AutofillService"), true);
            var callback = new FillCallback();
            MainLooper.Invoke(() =>
            {
                service.OnCreate();
                service.OnFillRequest(new FillRequest(new FillContext(app.Structure)), new CancellationSignal(), callback);
                return true;
            });
            // Android waits 5 seconds for the answer.
            if (callback.Answered.Wait(TimeSpan.FromSeconds(5)))
                app.Response = callback.Response;
            if (app.Response == null)
                app.Note = callback.HasResponded ? "(autofill: Pelrevio has no suggestions)" : "(autofill: Pelrevio did not answer)";
        }

        /// <summary>
        /// Brings another app in front, showing a form with these fields (a browser showing the URL in its
        /// URL bar, when one is given); the accessibility service, if bound, gets the window's event.
        /// </summary>
        OtherApp OpenApp(string package, string url, string[] fields)
        {
            // An app not yet on the device is installed, with the last part of its name as its label.
            var installed = Phone.PackageManager.InstalledApps;
            string last = package.Split('.').Last();
            if (!installed.ContainsKey(package))
                installed[package] = char.ToUpper(last[0]) + last.Substring(1);
            string domain = null;
            var app = new OtherApp { Package = package, Title = $"{installed[package]} ({package})" };
            app.Root = new AccessibilityNodeInfo { PackageName = package, WindowId = ++windows, ClassName = "android.widget.FrameLayout" };
            var top = new AssistStructure.ViewNode { ClassName = "android.widget.FrameLayout" };
            var form = top;
            if (url != null)
            {
                if (!browsers.TryGetValue(package, out var browser))
                    throw new ArgumentException($"{package} is no browser; the browsers are {string.Join(", ", browsers.Keys)}");
                domain = new Uri(url.Contains("://") ? url : "https://" + url).Host;
                app.Title = $"{browser.Label}: {url}";
                app.UrlBar = new AccessibilityNodeInfo { ClassName = "android.widget.EditText", ViewIdResourceName = $"{package}:id/{browser.UrlBar}", Text = url, Editable = true };
                app.Root.AddChild(app.UrlBar);
                // The page's own views, as the browser gives them to autofill: HTML inputs under its web domain.
                form = new AssistStructure.ViewNode { ClassName = "android.webkit.WebView", WebDomain = domain };
                top.Children.Add(form);
            }
            foreach (var name in fields)
            {
                bool password = name.Contains("password");
                var node = new AccessibilityNodeInfo { ClassName = "android.widget.EditText", Text = "", Editable = true, Password = password };
                app.Root.AddChild(node);
                var view = new AssistStructure.ViewNode
                {
                    ClassName = "android.widget.EditText",
                    AutofillId = new AutofillId(),
                    InputType = InputTypes.ClassText | (password ? (domain != null ? InputTypes.TextVariationWebPassword : InputTypes.TextVariationPassword) : 0),
                };
                if (domain != null)
                {
                    view.HtmlInfo = new ViewStructure.HtmlInfo.Builder("input").AddAttribute("type", password ? "password" : "text").AddAttribute("name", name).Build();
                }
                else
                {
                    view.IdEntry = name;
                    view.Hint = char.ToUpper(name[0]) + name.Substring(1);
                    view.AutofillHints = new[] { name };
                }
                form.Children.Add(view);
                app.Fields.Add((name, node, view.AutofillId));
            }
            app.Structure = new AssistStructure(new ComponentName(package, package + ".MainActivity"), new AssistStructure.WindowNode(top));
            MainLooper.Invoke(() =>
            {
                LeaveApp();
                settingsPage = null;
                other = app;
                otherInFront = true;
                Send(EventTypes.WindowStateChanged, app.Root);
                return true;
            });
            return app;
        }

        /// <summary>The app's activity goes to the background when something else comes in front.</summary>
        void LeaveApp()
        {
            if (AppInFront && Activity != null && !Activity.IsFinishing)
                instrumentation.CallActivityOnPause(Activity);
        }

        /// <summary>Starts the activity an intent names: the app's, or a settings page of the system.</summary>
        void Open(Intent intent)
        {
            if (intent.Action == AutofillSettings || intent.Action == AccessibilitySettings)
            {
                LeaveApp();
                settingsPage = intent.Action;
                return;
            }
            if (intent.Component?.ClassName != typeof(MainActivity).FullName)
                return;
            LeaveApp();
            settingsPage = null;
            otherInFront = false;
            autofillActivity = Activity = new MainActivity();
            Activity.Intent = intent;
            instrumentation.CallActivityOnCreate(Activity, null);
            instrumentation.CallActivityOnResume(Activity);
        }

        /// <summary>The app's activity started from the other app has finished: the other app is in front again with its result.</summary>
        void BackToOtherApp()
        {
            var activity = autofillActivity;
            autofillActivity = null;
            if (other == null)
                return;
            otherInFront = true;
            if (activity.Intent.GetParcelableExtra(AutofillManager.ExtraAssistStructure) != null)
            {
                var dataset = activity.ResultData?.GetParcelableExtra(AutofillManager.ExtraAuthenticationResult) as Dataset;
                if (activity.ResultCode == Result.Ok && dataset != null)
                {
                    FillIn(other, dataset);
                    other.Note = $"Pelrevio's result: {activity.ResultCode}, with a dataset: {Values(other, dataset)}";
                }
                else
                {
                    other.Note = $"Pelrevio's result: {activity.ResultCode}; nothing filled";
                }
            }
            Send(EventTypes.WindowStateChanged, other.Root);
        }

        /// <summary>Android puts the dataset's values into the other app's fields.</summary>
        static void FillIn(OtherApp app, Dataset dataset)
        {
            foreach (var value in dataset.Values)
            {
                var field = app.Fields.FirstOrDefault(f => f.Id == value.Key);
                if (field.Node != null)
                    field.Node.Text = value.Value?.TextValue;
            }
        }

        static string Values(OtherApp app, Dataset dataset) =>
            string.Join(", ", dataset.Values.Select(v => $"{app.Fields.FirstOrDefault(f => f.Id == v.Key).Name ?? v.Key.ToString()} \"{v.Value?.TextValue}\""));

        /// <summary>Chooses a suggestion: it fills the form, or starts its authentication intent with the assist structure.</summary>
        void Choose(OtherApp app, Dataset dataset)
        {
            app.Response = null;
            if (dataset.Authentication == null)
            {
                FillIn(app, dataset);
                app.Note = "filled: " + Values(app, dataset);
                return;
            }
            var intent = dataset.Authentication.Intent;
            intent.PutExtra(AutofillManager.ExtraAssistStructure, app.Structure);
            Open(intent);
        }

        /// <summary>Sends the bound accessibility service an event of the other app's window; a service that turned itself off is unbound.</summary>
        void Send(EventTypes type, AccessibilityNodeInfo source)
        {
            if (accessibilityService == null)
                return;
            accessibilityService.RootInActiveWindow = other.Root;
            accessibilityService.OnAccessibilityEvent(new AccessibilityEvent(type) { PackageName = other.Package, Source = source });
            if (!Accessibility.EnabledServices.Contains(accessibilityService.ServiceInfo))
                Unbind();
        }

        void Focus(OtherApp app, AccessibilityNodeInfo node)
        {
            foreach (var field in app.Fields)
                field.Node.Focused = field.Node.AccessibilityFocused = false;
            node.Focused = node.AccessibilityFocused = true;
            Send(EventTypes.ViewFocused, node);
        }

        void TurnAccessibilityService(bool on)
        {
            if (!on)
            {
                Accessibility.EnabledServices.Remove(accessibilityService.ServiceInfo);
                Unbind();
                return;
            }
            var type = ServiceType("android.accessibilityservice.AccessibilityService");
            var info = new AccessibilityServiceInfo { Id = Phone.PackageName + "/" + type.FullName, FeedbackType = FeedbackFlags.Generic };
            Accessibility.EnabledServices.Add(info);
            accessibilityService = (AccessibilityService)Activator.CreateInstance(type, true);
            accessibilityService.ServiceInfo = info;
            accessibilityService.OnCreate();
            instrumentation.CallServiceOnServiceConnected(accessibilityService);
        }

        void Unbind()
        {
            accessibilityService.OnDestroy();
            accessibilityService = null;
        }

        /// <summary>The app's service for an intent filter action, as its manifest names it.</summary>
        static Type ServiceType(string action) =>
            typeof(MainActivity).Assembly.GetTypes().First(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));

        static string ServiceLabel(string action) => ServiceType(action).GetCustomAttribute<ServiceAttribute>().Label;

        /// <summary>The device's own commands, and the taps and back on its own screens; false for the app's.</summary>
        bool DoAutofill(string verb, string rest)
        {
            var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (verb)
            {
                case "fill" when words.Length > 0:
                    bool web = words.Length > 1 && words[1].Contains('.');
                    var fields = words.Skip(web ? 2 : 1).ToArray();
                    Fill(words[0], web ? words[1] : null, fields.Length > 0 ? fields : new[] { "username", "password" });
                    return true;
                case "browse" when words.Length == 2:
                    OpenApp(words[0], words[1], new[] { "username", "password" });
                    return true;
                case "fill":
                case "browse":
                    throw new ArgumentException("usage: " + AutofillCommands);
                case "back" when !AppInFront:
                    bool closed = Activity == null || Activity.IsFinishing;
                    MainLooper.Invoke(() =>
                    {
                        settingsPage = null;
                        otherInFront = false;
                        if (!closed)
                            instrumentation.CallActivityOnResume(Activity);
                        return true;
                    });
                    // The app's activity has finished: the launcher starts the app again.
                    if (closed)
                        Start();
                    return true;
                case "tap" when !AppInFront:
                case "toggle" when !AppInFront:
                    var target = int.TryParse(rest, out int number)
                        ? systemTargets.ElementAtOrDefault(number - 1)
                        : systemTargets.Where(t => string.Equals(t.Text, rest, StringComparison.OrdinalIgnoreCase))
                            .Concat(systemTargets.Where(t => t.Text.IndexOf(rest, StringComparison.OrdinalIgnoreCase) >= 0)).FirstOrDefault();
                    if (target.Act == null)
                        throw new ArgumentException($"nothing called \"{rest}\" on the screen");
                    MainLooper.Invoke(() => { target.Act(); return true; });
                    return true;
                default:
                    return false;
            }
        }

        int Target(string text, Action act)
        {
            systemTargets.Add((text, act));
            return systemTargets.Count;
        }

        /// <summary>The device's own screen when one is in front (a settings page, another app); null when the app is.</summary>
        string DrawAutofill()
        {
            if (autofillActivity != null && autofillActivity.IsFinishing)
                BackToOtherApp();
            systemTargets.Clear();
            var text = new StringBuilder();
            if (settingsPage == AutofillSettings)
            {
                text.AppendLine("== Android settings: Autofill service ==");
                text.AppendLine($"[{Target("None", () => Autofill.DisableAutofillServices())}] None" + (Autofill.HasEnabledAutofillServices ? "" : " *"));
                string label = ServiceLabel("android.service.autofill.AutofillService");
                text.AppendLine($"[{Target(label, () => Autofill.HasEnabledAutofillServices = true)}] {label}" + (Autofill.HasEnabledAutofillServices ? " *" : ""));
            }
            else if (settingsPage == AccessibilitySettings)
            {
                text.AppendLine("== Android settings: Accessibility ==");
                string label = ServiceLabel("android.accessibilityservice.AccessibilityService");
                bool on = accessibilityService != null;
                text.AppendLine($"[{Target(label, () => TurnAccessibilityService(!on))}] {label}: " + (on ? "on" : "off"));
            }
            else if (otherInFront)
            {
                var app = other;
                text.AppendLine($"== {app.Title} ==");
                if (app.UrlBar != null)
                    text.AppendLine($"URL bar \"{app.UrlBar.Text}\"");
                foreach (var field in app.Fields)
                    text.AppendLine($"[{Target(field.Name, () => Focus(app, field.Node))}] {field.Name} \"{field.Node.Text}\"" + (field.Node.Focused ? " (focused)" : ""));
                if (app.Response != null)
                {
                    text.AppendLine("autofill suggestions:");
                    foreach (var dataset in app.Response.Datasets)
                    {
                        string shown = Texts(dataset.Presentation.Apply(Phone, null));
                        text.AppendLine($"  [{Target(shown, () => Choose(app, dataset))}] \"{shown}\"" + (dataset.Authentication != null ? " (opens Pelrevio)" : "") + ": " + Values(app, dataset));
                    }
                }
                if (app.Note != null)
                    text.AppendLine(app.Note);
                List<View> overlays;
                lock (Windows.Views)
                    overlays = Windows.Views.ToList();
                foreach (var view in overlays)
                {
                    text.AppendLine("over the screen:");
                    Overlay(view, text);
                }
            }
            else
            {
                return null;
            }
            text.AppendLine("(back goes to Pelrevio)");
            return text.ToString();
        }

        /// <summary>A view added to the window manager; a tap on it is followed by the page's content change.</summary>
        void Overlay(View view, StringBuilder text)
        {
            if (view.Visibility != ViewStates.Visible)
                return;
            Action then = () => Send(EventTypes.WindowContentChanged, other.Root);
            switch (view)
            {
                case ListView list:
                    for (int i = 0; list.Adapter != null && i < list.Adapter.Count; i++)
                    {
                        int position = i;
                        var row = list.Adapter.GetView(i, null, list);
                        string shown = Texts(row);
                        text.AppendLine($"  [{Target(shown, () => { list.PerformItemClick(row, position, list.Adapter.GetItemId(position)); then(); })}] {shown}");
                    }
                    break;
                case ViewGroup group:
                    for (int i = 0; i < group.ChildCount; i++)
                        Overlay(group.GetChildAt(i), text);
                    break;
                case TextView label when !string.IsNullOrEmpty(label.Text):
                    text.AppendLine($"  [{Target(label.Text, () => { label.PerformClick(); then(); })}] " + (label is Button ? "button " : "") + $"\"{label.Text}\"");
                    break;
            }
        }

        /// <summary>The texts a view shows, in order.</summary>
        static string Texts(View view)
        {
            if (view.Visibility != ViewStates.Visible)
                return "";
            if (view is ViewGroup group)
                return string.Join(" ", Enumerable.Range(0, group.ChildCount).Select(i => Texts(group.GetChildAt(i))).Where(t => t != ""));
            return (view as TextView)?.Text ?? "";
        }
    }
}
