// Stands in for Xamarin.Android's Mono.Android (the Android SDK cannot be had here), written from
// the app's callers: views (ids, visibility, clicks), the layout inflater, which builds views from
// the app's own layout XML files, and the window manager, which keeps the views added to the
// device's screen for the device program to show.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        /// <summary>The view's id from the layout (a Resource.Id constant), -1 if none.</summary>
        public int Id { get; set; } = -1;

        public ViewStates Visibility { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public IBinder WindowToken { get; set; }

        public event EventHandler Click;

        /// <summary>Clicks the view as a tap would: runs its Click handlers; false if it has none.</summary>
        public bool PerformClick()
        {
            var click = Click;
            if (click == null)
                return false;
            click(this, EventArgs.Empty);
            return true;
        }

        public View FindViewById(int id) => FindViewTraversal(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;
    }

    public abstract class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        protected ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => children[index];

        public void AddView(View child) => children.Add(child);

        internal override View FindViewTraversal(int id)
        {
            if (Id == id)
                return this;
            foreach (var child in children)
            {
                var found = child.FindViewTraversal(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public enum TextAlignment
    {
        TextEnd = 3,
    }

    /// <summary>Builds views from the app's layout files (Resources/layout/NAME.xml in its package).</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        readonly Context context;

        internal LayoutInflater(Context context)
        {
            this.context = context;
        }

        public static LayoutInflater From(Context context) => (LayoutInflater)context.GetSystemService("layout_inflater");

        /// <summary>Inflates the layout with this Resource.Layout id; the views get their Resource.Id ids, texts and visibility.</summary>
        public View Inflate(int resource, ViewGroup root)
        {
            var name = Apk.ResourceName("Layout", resource);
            XDocument layout;
            using (var stream = Apk.Open($"Resources/layout/{name}.xml"))
                layout = XDocument.Load(stream);
            var view = Create(layout.Root);
            root?.AddView(view);
            return view;
        }

        View Create(XElement element)
        {
            View view = element.Name.LocalName switch
            {
                "LinearLayout" => new LinearLayout(context),
                "TextView" => new TextView(context),
                "Button" => new Button(context),
                "ListView" => new ListView(context),
                var other => throw new InvalidOperationException($"Layout names a view class the stand-in does not have: {other}"),
            };
            var id = (string)element.Attribute(AndroidNs + "id");
            if (id != null)
                view.Id = Apk.ResourceId("Id", id.Substring(id.IndexOf('/') + 1));
            if (view is TextView textView)
                textView.Text = (string)element.Attribute(AndroidNs + "text");
            var visibility = (string)element.Attribute(AndroidNs + "visibility");
            if (visibility != null)
                view.Visibility = Enum.Parse<ViewStates>(visibility, ignoreCase: true);
            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(Create(child));
            return view;
        }
    }

    public interface IWindowManager : Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }

        void AddView(View view, ViewGroup.LayoutParams @params);

        void RemoveViewImmediate(View view);
    }

    /// <summary>The device's window manager: the views on the screen above the apps, in the order added.</summary>
    public sealed class WindowManagerImpl : Java.Lang.Object, IWindowManager
    {
        /// <summary>Stand-in: the views added and not yet removed, each with its LayoutParameters.</summary>
        public List<View> Views { get; } = new List<View>();

        public Display DefaultDisplay { get; } = new Display();

        public void AddView(View view, ViewGroup.LayoutParams @params)
        {
            view.LayoutParameters = @params;
            lock (Views)
                Views.Add(view);
        }

        public void RemoveViewImmediate(View view)
        {
            lock (Views)
                if (!Views.Remove(view))
                    throw new Java.Lang.IllegalArgumentException($"View={view} not attached to window manager");
        }
    }

    public sealed class Display : Java.Lang.Object
    {
        /// <summary>The screen's width in pixels (the device's to set).</summary>
        public int Width { get; set; } = 1080;
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public GravityFlags Gravity { get; set; }
        public WindowManagerTypes Type { get; set; }
        public WindowManagerFlags Flags { get; set; }
        public Format Format { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
    }

    [Flags]
    public enum GravityFlags
    {
        Center = 17,
    }

    public enum WindowManagerTypes
    {
        AccessibilityOverlay = 2032,
    }

    [Flags]
    public enum WindowManagerFlags
    {
        NotFocusable = 8,
    }

    public abstract class ViewStructure : Java.Lang.Object
    {
        /// <summary>The HTML element behind a web page's view node.</summary>
        public class HtmlInfo : Java.Lang.Object
        {
            HtmlInfo(string tag, IList<Pair> attributes)
            {
                Tag = tag;
                Attributes = attributes;
            }

            public string Tag { get; }

            /// <summary>Name and value pairs of Java.Lang.String; null when the element has none.</summary>
            public IList<Pair> Attributes { get; }

            public class Builder : Java.Lang.Object
            {
                readonly string tag;
                readonly List<Pair> attributes = new List<Pair>();

                public Builder(string tag)
                {
                    this.tag = tag;
                }

                public Builder AddAttribute(string name, string value)
                {
                    attributes.Add(new Pair(new Java.Lang.String(name), new Java.Lang.String(value)));
                    return this;
                }

                public HtmlInfo Build() => new HtmlInfo(tag, attributes.Count > 0 ? attributes.ToArray() : null);
            }
        }
    }
}
