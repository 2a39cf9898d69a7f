// The device program: it stands in for the Android phone (or emulator) the app runs on. It boots the
// app as Android would, shows the current screen as text after each input, and takes typed commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Android.App;
using Android.Content;
using Pelrevio.MyPasswordApp.Droid;
using Plugin.Clipboard;
using Plugin.Fingerprint;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Pelrevio.Device
{
    public partial class AndroidDevice
    {
        /// <summary>The emulator's name for its host machine, which the app's Local Box data centre uses.</summary>
        public const string EmulatorHost = "10.0.2.2";

        readonly Instrumentation instrumentation = new Instrumentation();
        readonly Dictionary<ListView, int> rowsShown = new Dictionary<ListView, int>();
        static MainActivity appActivity;
        Screen screen;

        public const string Commands =
            "tap N | type N text | pick N option | toggle N | enter N | scroll N | answer BUTTON | finger [other] | back | sleep | resume | look | quit\n" +
            "  N is the number shown in [ ], an #id or a shown text\n" + AutofillCommands;

        /// <summary>
        /// Makes a device whose app data lives in the data folder and whose network sends requests for
        /// the emulator's host address to the vault server; it has no other network.
        /// </summary>
        public AndroidDevice(string dataFolder, Uri vaultServer)
        {
            Directory.CreateDirectory(dataFolder);
            Environment.SetEnvironmentVariable("HOME", Path.GetFullPath(dataFolder));
            HttpClient.DefaultProxy = new EmulatorNetwork(vaultServer);
            MainLooper.Start();
            BootAutofill(dataFolder);
        }

        public MainActivity Activity { get; private set; }

        /// <summary>Starts the app from the launcher, or with the given intent, as Android would.</summary>
        public string Start(Intent intent = null)
        {
            MainLooper.Invoke(() =>
            {
                // The alerts of the activity that was on screen go with it.
                lock (AndroidPlatformServices.Dialogs)
                    AndroidPlatformServices.Dialogs.Clear();
                // So does the activity itself (of this device or an earlier one in this process), as
                // when the app is closed: its pages disappear.
                if (appActivity != null)
                    instrumentation.CallActivityOnDestroy(appActivity);
                appActivity = Activity = new MainActivity();
                Activity.Intent = intent ?? new Intent("android.intent.action.MAIN");
                // The activity goes from create straight to resume, unlike Android, which calls
                // onStart in between.
                instrumentation.CallActivityOnCreate(Activity, null);
                instrumentation.CallActivityOnResume(Activity);
                return true;
            });
            return Look();
        }

        /// <summary>The current screen, once the app has settled.</summary>
        public string Look()
        {
            MainLooper.WaitUntilIdle();
            string text = MainLooper.Invoke(Draw);
            // Rows that came into view may have made the app change the screen (a list asking for its next page).
            for (int i = 0; i < 3 && screen.RowsAppeared; i++)
            {
                MainLooper.WaitUntilIdle();
                text = MainLooper.Invoke(Draw);
            }
            if (screen.WebViews.Count > 0)
            {
                foreach (var web in screen.WebViews)
                    Browser.Load(web);
                MainLooper.WaitUntilIdle();
                text = MainLooper.Invoke(Draw);
            }
            return text;
        }

        string Draw()
        {
            KeepSystemSettings();
            screen = new Screen(rowsShown);
            string system = DrawAutofill();
            if (system != null)
                return system;
            var app = Xamarin.Forms.Application.Current;
            var page = app?.MainPage;
            if (Activity != null && Activity.IsFinishing)
                return $"(the app has closed; its result: {Activity.ResultCode})";
            if (page == null)
                return "(blank screen)";
            var modal = page.Navigation.ModalStack.LastOrDefault();
            screen.Page(modal ?? page, 0);
            var text = new StringBuilder(screen.ToString());
            lock (AndroidPlatformServices.Dialogs)
            {
                var dialog = AndroidPlatformServices.Dialogs.LastOrDefault();
                if (dialog != null)
                {
                    screen.Targets.Clear();
                    text.AppendLine($"** dialog: {Screen.Clean(dialog.Title)}" + (string.IsNullOrEmpty(dialog.Message) ? "" : " - " + Screen.Clean(dialog.Message)));
                    text.AppendLine("   " + string.Join("  ", dialog.Buttons.Select(button =>
                    {
                        var target = new Target { Number = screen.Targets.Count + 1, Text = button, Dialog = dialog };
                        screen.Targets.Add(target);
                        return $"[{target.Number}] {button}";
                    })));
                }
            }
            var prompt = CrossFingerprint.Current.Prompt;
            if (prompt != null)
                text.AppendLine($"** fingerprint: {prompt.Title} - {prompt.Reason} (finger: touch the sensor)");
            if (!string.IsNullOrEmpty(CrossClipboard.Current.Text))
                text.AppendLine("clipboard: " + CrossClipboard.Current.Text);
            lock (AndroidPlatformServices.OpenedUris)
            {
                if (AndroidPlatformServices.OpenedUris.Count > 0)
                    text.AppendLine("opened: " + AndroidPlatformServices.OpenedUris.Last());
            }
            return text.ToString();
        }

        /// <summary>Runs one typed command and answers with the screen it leads to.</summary>
        public string Do(string command)
        {
            if (screen == null)
                Look();
            string[] words = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0] == "look")
                return Look();
            string verb = words[0];
            string rest = command.Trim().Substring(verb.Length).Trim();
            try
            {
                if (DoAutofill(verb, rest))
                    return Look();
                switch (verb)
                {
                    case "back":
                        MainLooper.Invoke(() => { Activity.OnBackPressed(); return true; });
                        break;
                    case "sleep":
                        // Only onPause is called, unlike Android, which also stops an activity
                        // when the screen turns off.
                        MainLooper.Invoke(() => { instrumentation.CallActivityOnPause(Activity); return true; });
                        break;
                    case "resume":
                        // Only onResume is called, without the onRestart and onStart that Android
                        // calls after a stop.
                        MainLooper.Invoke(() => { instrumentation.CallActivityOnResume(Activity); return true; });
                        break;
                    case "finger":
                        CrossFingerprint.Current.Touch(rest != "other");
                        break;
                    case "answer":
                        var dialog = AndroidPlatformServices.Dialogs.LastOrDefault() ?? throw new InvalidOperationException("no dialog is open");
                        MainLooper.Invoke(() => { dialog.Answer(dialog.Buttons.First(b => string.Equals(b, rest, StringComparison.OrdinalIgnoreCase))); return true; });
                        break;
                    default:
                        if (words.Length < 2)
                            return "usage: " + Commands;
                        // Only type and pick take a value after the name; the others are named by all the rest.
                        bool takesValue = verb == "type" || verb == "pick";
                        var target = Find(takesValue ? words[1] : rest);
                        string value = takesValue && words.Length > 2 ? words[2] : "";
                        MainLooper.Invoke(() => { Act(verb, target, value); return true; });
                        break;
                }
            }
            catch (Exception e) when (e is InvalidOperationException || e is ArgumentException)
            {
                return "! " + e.Message + "\n" + Look();
            }
            return Look();
        }

        Target Find(string name)
        {
            if (int.TryParse(name, out int number))
                return screen.Targets.FirstOrDefault(t => t.Number == number) ?? throw new ArgumentException($"nothing numbered {number} on the screen");
            if (name.StartsWith("#"))
                return screen.Targets.FirstOrDefault(t => (t.Element as Element)?.AutomationId == name.Substring(1)) ?? throw new ArgumentException($"nothing with id {name} on the screen");
            return screen.Targets.FirstOrDefault(t => string.Equals(Screen.Clean(t.Text), name, StringComparison.OrdinalIgnoreCase))
                ?? screen.Targets.FirstOrDefault(t => Screen.Clean(t.Text).IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                ?? throw new ArgumentException($"nothing called \"{name}\" on the screen");
        }

        void Act(string verb, Target target, string value)
        {
            switch (verb)
            {
                case "tap":
                    Tap(target);
                    break;
                case "type":
                    switch (target.Element)
                    {
                        case InputView input:
                            input.Focus();
                            input.SetValue(VisualElement.IsFocusedPropertyKey, true);
                            // The whole text is set at once, so the entry gets one text change,
                            // where typing on a device changes it key by key.
                            input.Text = value;
                            input.SetValue(VisualElement.IsFocusedPropertyKey, false);
                            break;
                        default:
                            throw new ArgumentException("only an entry, editor or search field takes text");
                    }
                    break;
                case "enter":
                    if (target.Element is Entry entry)
                        entry.SendCompleted();
                    else if (target.Element is SearchBar searchBar)
                        searchBar.OnSearchButtonPressed();
                    else
                        throw new ArgumentException("enter goes to an entry or a search field");
                    break;
                case "pick":
                    var picker = target.Element as Picker ?? throw new ArgumentException("pick goes to a picker");
                    int index = picker.Items.IndexOf(picker.Items.FirstOrDefault(x => string.Equals(x, value, StringComparison.OrdinalIgnoreCase)));
                    if (index < 0 && int.TryParse(value, out int position))
                        index = position - 1;
                    if (index < 0 || index >= picker.Items.Count)
                        throw new ArgumentException($"the picker has no option \"{value}\"");
                    picker.SelectedIndex = index;
                    break;
                case "toggle":
                    if (target.Element is Switch toggle)
                        toggle.IsToggled = !toggle.IsToggled;
                    else if (target.Element is CheckBox check)
                        check.IsChecked = !check.IsChecked;
                    else
                        throw new ArgumentException("toggle goes to a switch or a checkbox");
                    break;
                case "scroll":
                    Scroll(target.List ?? throw new ArgumentException("scroll goes to a list"));
                    break;
                default:
                    throw new ArgumentException("unknown command; " + Commands);
            }
        }

        /// <summary>Scrolls the list down by a screen of rows.</summary>
        void Scroll(ListView list) => rowsShown[list] = (rowsShown.TryGetValue(list, out int shown) ? shown : Screen.RowsPerScreen) + Screen.RowsPerScreen;

        void Tap(Target target)
        {
            if (target.Dialog != null)
            {
                target.Dialog.Answer(target.Text);
                return;
            }
            switch (target.Element)
            {
                case TabChoice tab:
                    tab.Tabs.CurrentPage = tab.Child;
                    break;
                case ToolbarItem item:
                    ((IMenuItemController)item).Activate();
                    break;
                case Button button:
                    // A disabled button gives an error here, where Android just ignores the tap.
                    if (!button.IsEnabled)
                        throw new InvalidOperationException("the button is disabled");
                    button.SendPressed();
                    button.SendReleased();
                    button.SendClicked();
                    break;
                case ImageButton imageButton:
                    imageButton.SendClicked();
                    break;
                case Cell cell:
                    if (target.Group >= 0)
                        target.List.NotifyRowTapped(target.Group, target.Row, cell);
                    else
                        target.List.NotifyRowTapped(target.Row, cell);
                    break;
                case ListView list when target.Text == "refresh":
                    list.BeginRefresh();
                    break;
                case ListView list:
                    Scroll(list);
                    break;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    break;
                case InputView input:
                    input.SetValue(VisualElement.IsFocusedPropertyKey, true);
                    break;
                case View view:
                    foreach (var gesture in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        gesture.SendTapped(view);
                    break;
            }
        }

        /// <summary>
        /// The emulator's network: requests for its host address go to the vault server through a
        /// proxy, this machine's own addresses are reached directly, and nothing else is reachable.
        /// </summary>
        class EmulatorNetwork : IWebProxy
        {
            static readonly Uri unreachable = new Uri("http://127.0.0.1:9");
            readonly Uri vaultServer;

            public EmulatorNetwork(Uri vaultServer)
            {
                this.vaultServer = vaultServer;
            }

            public ICredentials Credentials { get; set; }

            /// <summary>
            /// Only the emulator's host address is reachable here, unlike a real emulator, which
            /// also reaches other hosts through its host's network.
            /// </summary>
            public Uri GetProxy(Uri destination) => destination.Host == EmulatorHost ? vaultServer : unreachable;

            public bool IsBypassed(Uri host) => host.IsLoopback;
        }
    }
}
