// Stand-in for Android.Widget: text, buttons, images, layouts, lists and their adapters, pickers
// and toasts. Each widget keeps the state a caller or the device's screen reads back. Only what
// the app calls.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }

        public GravityFlags Gravity { get; set; }

        public new TextAlignment TextAlignment { get; set; }

        /// <summary>
        /// This is an estimate here of one line plus one per 40 characters, so 85 characters give
        /// 3; Android counts the lines of the laid-out text and gives 0 before layout.
        /// </summary>
        public int LineCount { get { return string.IsNullOrEmpty(Text) ? 0 : 1 + Text.Length / 40; } }

        internal string TextColor;

        public Android.Text.Method.ScrollingMovementMethod MovementMethod { get; set; }

        public event EventHandler<EditorActionEventArgs> EditorAction;

        public void SetText(string text)
        {
            Text = text;
        }

        public void SetText(int resid)
        {
            Text = Context.Resources.GetString(resid);
        }

        public void SetTextColor(Android.Graphics.Color color)
        {
            TextColor = color.ToString();
        }

        internal void PerformEditorAction(Android.Views.InputMethods.ImeAction action)
        {
            if (EditorAction != null)
                EditorAction(this, new EditorActionEventArgs(action));
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(Android.Views.InputMethods.ImeAction actionId)
            {
                ActionId = actionId;
            }

            public Android.Views.InputMethods.ImeAction ActionId { get; private set; }

            public bool Handled { get; set; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        public void SetCursorVisible(bool visible)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
            Clickable = true;
        }
    }

    public class CompoundButton : Button
    {
        public CompoundButton(Context context) : base(context)
        {
        }

        public bool Checked { get; set; }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context)
        {
        }
    }

    public class ToggleButton : CompoundButton
    {
        public ToggleButton(Context context) : base(context)
        {
        }
    }

    /// <summary>Shows a picture: a drawable by its name, or a bitmap.</summary>
    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        /// <summary>What the view shows, for the screen: a drawable's name, a bitmap's size or an address.</summary>
        internal string Image;

        internal Android.Graphics.Bitmap Bitmap;

        public void SetImageResource(int resId)
        {
            Image = Android.Content.Res.Resources.NameOf("Drawable", resId);
            Bitmap = null;
        }

        public void SetImageBitmap(Android.Graphics.Bitmap bm)
        {
            Bitmap = bm;
            Image = bm == null ? null : bm.ToString();
        }

        public void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable)
        {
            Bitmap = drawable is Android.Graphics.Drawables.BitmapDrawable b ? b.Bitmap : null;
            Image = drawable == null ? null : drawable.ToString();
        }

        public void SetScaleType(ScaleType scaleType)
        {
        }

        internal override Android.Graphics.Bitmap DrawingCache()
        {
            return Bitmap;
        }

        public enum ScaleType
        {
            CenterCrop,
            FitCenter
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }

        public bool Indeterminate { get; set; }
    }

    public class SeekBar : ProgressBar
    {
        int progress;

        public SeekBar(Context context) : base(context)
        {
        }

        public int Progress
        {
            get { return progress; }
            set
            {
                // There is no clamping, and the event fires even for an unchanged value; Android
                // clamps to the bar's range and notifies only when the value changes.
                progress = value;
                if (ProgressChanged != null)
                    ProgressChanged(this, new ProgressChangedEventArgs(this, value, false));
            }
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        internal void Slide(int value)
        {
            progress = value;
            if (ProgressChanged != null)
                ProgressChanged(this, new ProgressChangedEventArgs(this, value, true));
        }

        public class ProgressChangedEventArgs : EventArgs
        {
            /// <summary>
            /// fromUser is dropped here; Android's event args expose it as FromUser.
            /// </summary>
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser)
            {
                SeekBar = seekBar;
                Progress = progress;
            }

            public SeekBar SeekBar { get; private set; }

            public int Progress { get; private set; }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            /// <summary>
            /// The weight is ignored here; Android keeps it as Weight for sharing out spare space.
            /// </summary>
            public LayoutParams(int width, int height, float weight) : base(width, height)
            {
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            public GravityFlags Gravity { get; set; }
        }
    }

    public enum LayoutRules
    {
        LeftOf = 0,
        RightOf = 1,
        Below = 3,
        AlignParentLeft = 9,
        AlignParentRight = 11,
        CenterVertical = 15
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            /// <summary>
            /// Rules are ignored in this stub; Android positions the child by them.
            /// </summary>
            public void AddRule(LayoutRules verb)
            {
            }

            public void AddRule(LayoutRules verb, int anchor)
            {
            }
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }

        public void ScrollTo(int x, int y)
        {
        }
    }

    public class TableRow : LinearLayout
    {
        public TableRow(Context context) : base(context)
        {
        }
    }

    /// <summary>Two children of which one is shown; setting new content shows the other.</summary>
    public class ViewAnimator : FrameLayout
    {
        int current;

        public ViewAnimator(Context context) : base(context)
        {
        }

        public bool AnimationCacheEnabled { get; set; }

        public View CurrentView { get { return GetChildAt(current); } }

        internal View ShowNext()
        {
            if (ChildCount > 1)
                current = (current + 1) % ChildCount;
            return CurrentView;
        }

        public void SetInAnimation(Context context, int resourceId)
        {
        }

        public void SetOutAnimation(Context context, int resourceId)
        {
        }
    }

    public class TextSwitcher : ViewAnimator
    {
        public TextSwitcher(Context context) : base(context)
        {
        }

        public void SetText(string text)
        {
            ((TextView)ShowNext()).Text = text;
        }
    }

    public class ImageSwitcher : ViewAnimator
    {
        public ImageSwitcher(Context context) : base(context)
        {
        }

        public void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable)
        {
            ((ImageView)ShowNext()).SetImageDrawable(drawable);
        }
    }

    /// <summary>A list or grid: one row for each item of its adapter, made by the adapter's GetView.</summary>
    public class AdapterView : ViewGroup
    {
        BaseAdapter adapter;

        public AdapterView(Context context) : base(context)
        {
        }

        public BaseAdapter Adapter
        {
            get { return adapter; }
            set
            {
                adapter = value;
                Fill();
            }
        }

        /// <summary>
        /// Every row is built once, with no view to reuse, when the adapter is set; Android builds
        /// only the visible rows, reuses scrolled-away ones and rebuilds them when the adapter's
        /// data changes.
        /// </summary>
        void Fill()
        {
            RemoveAllViews();
            if (adapter != null)
                for (int i = 0; i < adapter.Count; i++)
                    AddView(adapter.GetView(i, null, this));
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        internal bool HasItemClick { get { return ItemClick != null; } }

        internal void PerformItemClick(int position)
        {
            // The position is passed as the id here; Android passes the adapter's item id.
            if (ItemClick != null)
                ItemClick(this, new ItemClickEventArgs(this, GetChildAt(position), position, position));
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                View = view;
                Position = position;
            }

            public View View { get; private set; }

            public int Position { get; private set; }
        }
    }

    public class AbsListView : AdapterView
    {
        public AbsListView(Context context) : base(context)
        {
        }

        public void SetClipToPadding(bool clipToPadding)
        {
        }

        /// <summary>Every row is created and none is scrolled away, so the first one shows.</summary>
        public int FirstVisiblePosition { get { return 0; } }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context)
        {
        }

        internal int CheckedItem = -1;

        public void SetItemChecked(int position, bool value)
        {
            // The choice mode is ignored, and unchecking any position clears the checked one;
            // Android does nothing in no-choice mode and unchecks only the given position.
            CheckedItem = value ? position : -1;
        }
    }

    public class GridView : AbsListView
    {
        public GridView(Context context) : base(context)
        {
        }
    }

    /// <summary>Gives a list or grid its rows.</summary>
    public abstract class BaseAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }

        public override Java.Lang.Object GetItem(int position)
        {
            return this[position] as Java.Lang.Object;
        }
    }

    /// <summary>Rows made from a layout, each showing an item's text in one of its views.</summary>
    public class ArrayAdapter<T> : BaseAdapter<T>
    {
        readonly Context context;
        readonly int resource;
        readonly int textViewResourceId;
        readonly IList<T> objects;

        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects)
        {
            this.context = context;
            this.resource = resource;
            this.textViewResourceId = textViewResourceId;
            this.objects = objects;
        }

        public override int Count { get { return objects.Count; } }

        public override T this[int position] { get { return objects[position]; } }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // convertView is ignored, so each call inflates a new row; Android's ArrayAdapter
            // reuses it when it is given.
            var view = LayoutInflater.From(context).Inflate(resource, parent, false);
            view.FindViewById<TextView>(textViewResourceId).Text = objects[position].ToString();
            return view;
        }
    }

    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context)
        {
        }

        public DateTime DateTime { get; set; } = DateTime.Today;
    }

    public class TimePicker : FrameLayout
    {
        public TimePicker(Context context) : base(context)
        {
        }

        /// <summary>
        /// Starts at 0 here; Android's picker starts at the current time.
        /// </summary>
        public Java.Lang.Integer CurrentHour { get; set; } = 0;

        public Java.Lang.Integer CurrentMinute { get; set; } = 0;
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    /// <summary>A short message over the screen.</summary>
    public class Toast : Java.Lang.Object
    {
        internal string Text;

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            // The duration is ignored here; Android shows the toast for a short or long time.
            return new Toast { Text = text };
        }

        public static Toast MakeText(Context context, int resId, ToastLength duration)
        {
            return MakeText(context, context.Resources.GetString(resId), duration);
        }

        public void Show()
        {
            Android.App.Phone.ShowToast(Text);
        }
    }
}
