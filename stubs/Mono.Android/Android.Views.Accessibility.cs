// Stands in for Xamarin.Android's Mono.Android (the Android SDK cannot be had here), written from
// the app's callers: accessibility nodes (another app's screen as a tree: text, view ids, editable,
// password and focus flags; setting text really changes the node), events, the accessibility
// service and the device's list of enabled accessibility services. Android builds the nodes from
// that app's views; here the device program builds them, so the setters are public.
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.OS;
using Android.Views.Accessibility;

namespace Android.Views.Accessibility
{
    public class AccessibilityNodeInfo : Java.Lang.Object
    {
        public const string ActionArgumentSetTextCharsequence = "ACTION_ARGUMENT_SET_TEXT_CHARSEQUENCE";

        readonly List<AccessibilityNodeInfo> children = new List<AccessibilityNodeInfo>();
        readonly Rect boundsInParent = new Rect();
        string packageName;
        int? windowId;

        public AccessibilityNodeInfo Parent { get; private set; }

        /// <summary>The app the node's window belongs to; a child added with none takes its parent's.</summary>
        public string PackageName
        {
            get => packageName ?? Parent?.PackageName;
            set => packageName = value;
        }

        /// <summary>The node's window; a child added with none takes its parent's.</summary>
        public int WindowId
        {
            get => windowId ?? Parent?.WindowId ?? -1;
            set => windowId = value;
        }

        public string ClassName { get; set; }
        public string Text { get; set; }

        /// <summary>"package:id/entry", for example "com.android.chrome:id/url_bar".</summary>
        public string ViewIdResourceName { get; set; }

        public bool Editable { get; set; }
        public bool Password { get; set; }
        public bool Focused { get; set; }
        public bool AccessibilityFocused { get; set; }

        public int ChildCount => children.Count;

        public AccessibilityNodeInfo GetChild(int index) => children[index];

        /// <summary>Stand-in: appends a child node (Android adds a child view).</summary>
        public void AddChild(AccessibilityNodeInfo child)
        {
            child.Parent = this;
            children.Add(child);
        }

        public void GetBoundsInParent(Rect outBounds) => outBounds.Set(boundsInParent);

        public void SetBoundsInParent(Rect bounds) => boundsInParent.Set(bounds);

        /// <summary>This node and its descendants with that view id, in tree order.</summary>
        public IList<AccessibilityNodeInfo> FindAccessibilityNodeInfosByViewId(string viewId)
        {
            var found = new List<AccessibilityNodeInfo>();
            Walk(node => { if (node.ViewIdResourceName == viewId) found.Add(node); });
            return found;
        }

        public AccessibilityNodeInfo FindFocus(NodeFocus focus)
        {
            AccessibilityNodeInfo found = null;
            Walk(node => { if (found == null && (focus == NodeFocus.Input ? node.Focused : node.AccessibilityFocused)) found = node; });
            return found;
        }

        public bool PerformAction(Action action) => PerformAction(action, null);

        /// <summary>SetText replaces an editable node's text with the argument's; Focus gives it input focus, ClearFocus clears it.</summary>
        public bool PerformAction(Action action, Bundle arguments)
        {
            switch (action)
            {
                case Action.SetText when Editable:
                    Text = arguments?.GetString(ActionArgumentSetTextCharsequence);
                    return true;
                case Action.Focus when Editable:
                    Focused = true;
                    return true;
                case Action.ClearFocus when Focused:
                    Focused = false;
                    return true;
                default:
                    return false;
            }
        }

        void Walk(Action<AccessibilityNodeInfo> visit)
        {
            visit(this);
            foreach (var child in children)
                child.Walk(visit);
        }
    }

    public enum Action
    {
        Focus = 0x1,
        ClearFocus = 0x2,
        SetText = 0x200000,
    }

    public enum NodeFocus
    {
        Input = 1,
        Accessibility = 2,
    }

    public class AccessibilityEvent : Java.Lang.Object
    {
        int? windowId;

        public AccessibilityEvent(EventTypes eventType)
        {
            EventType = eventType;
        }

        public EventTypes EventType { get; }
        public string PackageName { get; set; }
        public AccessibilityNodeInfo Source { get; set; }

        /// <summary>The window the event comes from; by default its source's.</summary>
        public int WindowId
        {
            get => windowId ?? Source?.WindowId ?? -1;
            set => windowId = value;
        }
    }

    [Flags]
    public enum EventTypes
    {
        ViewFocused = 0x8,
        WindowStateChanged = 0x20,
        WindowContentChanged = 0x800,
    }

    /// <summary>The device's accessibility settings: the services the user has turned on.</summary>
    public sealed class AccessibilityManager : Java.Lang.Object
    {
        /// <summary>Stand-in: the enabled accessibility services (the device's to set).</summary>
        public List<Android.AccessibilityServices.AccessibilityServiceInfo> EnabledServices { get; } = new List<Android.AccessibilityServices.AccessibilityServiceInfo>();

        public bool IsEnabled => EnabledServices.Count > 0;

        public IList<Android.AccessibilityServices.AccessibilityServiceInfo> GetEnabledAccessibilityServiceList(Android.AccessibilityServices.FeedbackFlags feedbackTypeFlags) =>
            EnabledServices.FindAll(info => (info.FeedbackType & feedbackTypeFlags) != 0);
    }
}

namespace Android.AccessibilityServices
{
    public class AccessibilityServiceInfo : Java.Lang.Object
    {
        /// <summary>"package/class" of the service.</summary>
        public string Id { get; set; }
        public FeedbackFlags FeedbackType { get; set; }
    }

    [Flags]
    public enum FeedbackFlags
    {
        Generic = 16,
    }

    /// <summary>
    /// A service the device binds when the user turns it on: OnCreate, then OnServiceConnected
    /// (Instrumentation.CallServiceOnServiceConnected), then an OnAccessibilityEvent for each event,
    /// read against RootInActiveWindow, which the device sets to the node tree of the app in front.
    /// </summary>
    public abstract class AccessibilityService : Android.App.Service
    {
        /// <summary>The service's entry in the device's settings (the device's to set when it binds it).</summary>
        public AccessibilityServiceInfo ServiceInfo { get; set; }

        public AccessibilityNodeInfo RootInActiveWindow { get; set; }

        protected internal virtual void OnServiceConnected()
        {
        }

        public abstract void OnAccessibilityEvent(AccessibilityEvent e);

        public abstract void OnInterrupt();

        /// <summary>Turns the service off: its ServiceInfo leaves the device's enabled services.</summary>
        public void DisableSelf()
        {
            var manager = (AccessibilityManager)GetSystemService("accessibility");
            manager.EnabledServices.Remove(ServiceInfo);
        }
    }
}
