// Stands in for Xamarin.Android's Mono.Android (the Android SDK cannot be had here), written from
// the app's callers: the widgets its layouts use, list adapters, and the remote views that autofill
// datasets show (their layout and the texts set per view id).
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context)
        {
        }

        public IOnItemClickListener OnItemClickListener { get; set; }

        /// <summary>Clicks a row as a tap would: calls the listener; false if there is none.</summary>
        public bool PerformItemClick(View view, int position, long id)
        {
            if (OnItemClickListener == null)
                return false;
            OnItemClickListener.OnItemClick(this, view, position, id);
            return true;
        }

        public interface IOnItemClickListener
        {
            void OnItemClick(AdapterView parent, View view, int position, long id);
        }
    }

    /// <summary>A list whose rows come from its adapter (Adapter.GetView for each position).</summary>
    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context)
        {
        }

        public IListAdapter Adapter { get; set; }
        public Drawable Divider { get; set; }
        public int DividerHeight { get; set; }
    }

    public interface IListAdapter
    {
        int Count { get; }

        long GetItemId(int position);

        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        public abstract int Count { get; }

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);
    }

    public class ArrayAdapter<T> : BaseAdapter
    {
        readonly Context context;
        readonly int resource;
        readonly List<T> objects;

        public ArrayAdapter(Context context, int textViewResourceId, T[] objects)
        {
            this.context = context;
            resource = textViewResourceId;
            this.objects = new List<T>(objects);
        }

        public override int Count => objects.Count;

        public T GetItem(int position) => objects[position];

        public override long GetItemId(int position) => position;

        /// <summary>Inflates the row layout, a TextView, showing the item's text.</summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = (TextView)(convertView ?? LayoutInflater.From(context).Inflate(resource, null));
            view.Text = GetItem(position)?.ToString();
            return view;
        }
    }

    /// <summary>A view hierarchy shown by another process: a layout and the texts set on its views.</summary>
    public class RemoteViews : Java.Lang.Object
    {
        public RemoteViews(string packageName, int layoutId)
        {
            Package = packageName;
            LayoutId = layoutId;
        }

        public string Package { get; }
        public int LayoutId { get; }

        /// <summary>Stand-in: the texts set, by view id (Resource.Id).</summary>
        public Dictionary<int, string> Texts { get; } = new Dictionary<int, string>();

        public void SetTextViewText(int viewId, string text) => Texts[viewId] = text;

        /// <summary>Inflates the layout and applies the texts set, as the showing process does.</summary>
        public View Apply(Context context, ViewGroup parent)
        {
            var view = LayoutInflater.From(context).Inflate(LayoutId, parent);
            foreach (var text in Texts)
                view.FindViewById<TextView>(text.Key).Text = text.Value;
            return view;
        }
    }
}
