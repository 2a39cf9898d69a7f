// Stands in for Xamarin.Android's Mono.Android (the Android SDK cannot be had here), written from
// the app's callers: the assist structure of another app's screen that an autofill request
// carries. Android builds it from that app's views; here the device program builds it, so the
// constructors and setters are public.
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.Autofill;

namespace Android.App.Assist
{
    public sealed class AssistStructure : Java.Lang.Object, IParcelable
    {
        readonly WindowNode[] windowNodes;

        public AssistStructure(ComponentName activityComponent, params WindowNode[] windowNodes)
        {
            ActivityComponent = activityComponent;
            this.windowNodes = windowNodes;
        }

        public ComponentName ActivityComponent { get; }

        public int WindowNodeCount => windowNodes.Length;

        public WindowNode GetWindowNodeAt(int index) => windowNodes[index];

        public sealed class WindowNode : Java.Lang.Object
        {
            public WindowNode(ViewNode rootViewNode)
            {
                RootViewNode = rootViewNode;
            }

            public ViewNode RootViewNode { get; }
        }

        public sealed class ViewNode : Java.Lang.Object
        {
            public string ClassName { get; set; }
            public string IdEntry { get; set; }
            public string Hint { get; set; }
            public InputTypes InputType { get; set; }
            public AutofillId AutofillId { get; set; }
            public string WebDomain { get; set; }
            public ViewStructure.HtmlInfo HtmlInfo { get; set; }

            /// <summary>Stand-in: the hints GetAutofillHints returns.</summary>
            public string[] AutofillHints { get; set; }

            /// <summary>Stand-in: the child nodes, in order.</summary>
            public IList<ViewNode> Children { get; } = new List<ViewNode>();

            public string[] GetAutofillHints() => AutofillHints;

            public int ChildCount => Children.Count;

            public ViewNode GetChildAt(int index) => Children[index];
        }
    }
}
