// Stand-in for Android.Views (views, menus, input events, gestures), Android.Views.InputMethods and
// Android.Views.Animations: only what the app calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    [Flags]
    public enum GravityFlags
    {
        Start = 8388611,
        CenterHorizontal = 1,
        Center = 17
    }

    public enum TextAlignment
    {
        Center = 4
    }

    /// <summary>A thing on the screen, known by its id; it keeps the state a caller can read back.</summary>
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; private set; }

        public int Id { get; set; }

        public ViewStates Visibility { get; set; }

        public bool Enabled { get; set; } = true;

        /// <summary>Buttons are clickable; any view becomes so when it is given a click handler.</summary>
        public bool Clickable { get; set; }

        public bool Focusable { get; set; } = true;

        public bool FocusableInTouchMode { get; set; } = true;

        public Java.Lang.Object Tag { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

        /// <summary>
        /// Fixed at 720 here, whatever the layout; on Android this is the laid-out width, which is
        /// 0 before layout.
        /// </summary>
        public int Width { get { return 720; } }

        /// <summary>
        /// Fixed at 96 here; Android gives the laid-out height.
        /// </summary>
        public int Height { get { return 96; } }

        /// <summary>
        /// Equals Height here; Android gives the bottom edge in the parent's coordinates.
        /// </summary>
        public int Bottom { get { return Height; } }

        public int PaddingLeft { get; private set; }

        /// <summary>The name of the background's colour or drawable, for the screen.</summary>
        internal string BackgroundName;

        public Android.Graphics.Drawables.Drawable Background
        {
            get { return background; }
            set { SetBackgroundDrawable(value); }
        }

        Android.Graphics.Drawables.Drawable background;

        public bool DrawingCacheEnabled { get; set; }

        public IBinder WindowToken { get; } = new IBinder();

        public event EventHandler Click
        {
            add { click += value; Clickable = true; }
            remove { click -= value; }
        }

        EventHandler click;

        public event EventHandler<LongClickEventArgs> LongClick;

        public event EventHandler<TouchEventArgs> Touch;

        public event EventHandler<DragEventArgs> Drag;

        /// <summary>This view, or the first of its children that has the id.</summary>
        public View FindViewById(int id)
        {
            if (Id == id)
                return this;
            var group = this as ViewGroup;
            if (group == null)
                return null;
            foreach (var child in group.Children)
            {
                var found = child.FindViewById(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        public bool Post(Action action)
        {
            Android.App.Phone.Post(action);
            return true;
        }

        /// <summary>
        /// Always true here, even for a view that is not focusable or not visible, where Android
        /// returns false.
        /// </summary>
        public bool RequestFocus()
        {
            return true;
        }

        public void Invalidate()
        {
        }

        /// <summary>
        /// Only the left padding is kept here; Android sets all four.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
        }

        public void SetBackgroundColor(Android.Graphics.Color color)
        {
            BackgroundName = color.ToString();
        }

        public void SetBackgroundResource(int resid)
        {
            BackgroundName = Android.Content.Res.Resources.NameOfAny(resid);
        }

        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable d)
        {
            background = d;
            BackgroundName = d == null ? null : d.ToString();
        }

        /// <summary>
        /// No animation runs in this stub; Android plays it on the view.
        /// </summary>
        public void StartAnimation(Android.Views.Animations.Animation animation)
        {
        }

        /// <summary>A picture of the view, as the phone would have drawn it.</summary>
        public Android.Graphics.Bitmap GetDrawingCache(bool autoScale)
        {
            // The autoScale argument and DrawingCacheEnabled are ignored here; Android uses both.
            return DrawingCache();
        }

        internal virtual Android.Graphics.Bitmap DrawingCache()
        {
            return null;
        }

        /// <summary>Starts a drag: the phone hands the drop to the view under the finger.</summary>
        public bool StartDrag(ClipData data, DragShadowBuilder shadowBuilder, Java.Lang.Object myLocalState, int flags)
        {
            // The data, shadow builder, local state and flags are ignored here; Android hands the
            // data and local state to the drag listeners.
            Android.App.Phone.Dragging = this;
            return true;
        }

        /// <summary>A tap: nothing happens on a view that is disabled or not clickable; a check box, switch or toggle button flips.</summary>
        internal void PerformClick()
        {
            if (!Enabled)
                return;
            if (this is Android.Widget.CompoundButton box)
                box.Checked = !box.Checked;
            if (click != null)
            {
                if (Clickable)
                    click(this, EventArgs.Empty);
            }
            else if (Touch != null)
            {
                PerformTouch(MotionEventActions.Down, 0);
                PerformTouch(MotionEventActions.Up, 0);
            }
        }

        internal void PerformLongClick()
        {
            if (LongClick != null)
                LongClick(this, new LongClickEventArgs(true));
        }

        internal void PerformTouch(MotionEventActions action, float x)
        {
            if (Touch != null)
                Touch(this, new TouchEventArgs(true, new MotionEvent(action) { X = x }));
        }

        internal void PerformDrag(DragAction action)
        {
            if (Drag != null)
                Drag(this, new DragEventArgs(true, new DragEvent(action)));
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public MotionEvent Event { get; private set; }

            public bool Handled { get; set; }
        }

        public class DragEventArgs : EventArgs
        {
            public DragEventArgs(bool handled, DragEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public DragEvent Event { get; private set; }

            public bool Handled { get; set; }
        }

        /// <summary>Draws the picture of a view being dragged.</summary>
        public class DragShadowBuilder : Java.Lang.Object
        {
            public DragShadowBuilder(View view)
            {
                View = view;
            }

            public View View { get; private set; }

            public virtual void OnProvideShadowMetrics(Android.Graphics.Point shadowSize, Android.Graphics.Point shadowTouchPoint)
            {
            }

            public virtual void OnDrawShadow(Android.Graphics.Canvas canvas)
            {
            }
        }
    }

    /// <summary>A window's token, handed to the keyboard.</summary>
    public class IBinder : Java.Lang.Object
    {
    }

    /// <summary>What is dragged: the app passes none.</summary>
    public class ClipData : Java.Lang.Object
    {
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount { get { return Children.Count; } }

        public View GetChildAt(int index)
        {
            return index >= 0 && index < Children.Count ? Children[index] : null;
        }

        public void AddView(View child)
        {
            // There is no parent check here; Android throws when the child already has a parent,
            // which also catches adding the same view twice.
            Children.Add(child);
        }

        public void AddView(View child, LayoutParams parameters)
        {
            child.LayoutParameters = parameters;
            Children.Add(child);
        }

        public void RemoveView(View view)
        {
            Children.Remove(view);
        }

        public void RemoveAllViews()
        {
            Children.Clear();
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source) : this(source.Width, source.Height)
            {
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public MarginLayoutParams(LayoutParams source) : base(source)
            {
            }

            public int LeftMargin { get; set; }

            public int TopMargin { get; set; }

            public int RightMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                // Only the left and top margins are set here; Android sets all four.
                LeftMargin = left;
                TopMargin = top;
            }
        }
    }

    /// <summary>Makes views from the app's layouts.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;

        LayoutInflater(Context context)
        {
            this.context = context;
        }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        public static LayoutInflater FromContext(Context context)
        {
            return From(context);
        }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Android.Content.Res.Resources.Instance.Inflate(context, resource);
            if (root != null && attachToRoot)
                root.AddView(view);
            // This always returns the inflated view here; Android returns root instead when root
            // is given and attachToRoot is true.
            return view;
        }

        public View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }
    }

    public interface IMenu
    {
        IMenuItem FindItem(int id);
        void Clear();
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        IMenuItem SetVisible(bool visible);
    }

    /// <summary>An options menu: the items of the menu resources inflated into it.</summary>
    class Menu : IMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();

        public IMenuItem FindItem(int id)
        {
            return Items.FirstOrDefault(i => i.ItemId == id);
        }

        public void Clear()
        {
            Items.Clear();
        }
    }

    class MenuItem : Java.Lang.Object, IMenuItem
    {
        public int ItemId { get; internal set; }

        internal string Title;
        internal bool Visible = true;

        public IMenuItem SetVisible(bool visible)
        {
            Visible = visible;
            return this;
        }
    }

    /// <summary>Reads Resources/menu/NAME.xml into a menu.</summary>
    public class MenuInflater : Java.Lang.Object
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        internal MenuInflater(Context context)
        {
        }

        public void Inflate(int menuRes, IMenu menu)
        {
            var name = Android.Content.Res.Resources.NameOf("Menu", menuRes);
            // Descendants flattens items of nested submenus into this one menu, where Android
            // builds submenus; only the id, title and visibility are read.
            foreach (var item in Android.Content.Res.Resources.Load("menu/" + name + ".xml").Descendants("item"))
            {
                var id = (string)item.Attribute(AndroidNs + "id");
                ((Menu)menu).Items.Add(new MenuItem
                {
                    ItemId = Android.Content.Res.Resources.IdOf("Id", id.Substring(id.IndexOf('/') + 1)),
                    Title = Android.Content.Res.Resources.Instance.Resolve((string)item.Attribute(AndroidNs + "title")),
                    Visible = (string)item.Attribute(AndroidNs + "visible") != "false"
                });
            }
        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2
    }

    public class MotionEvent : Java.Lang.Object
    {
        internal MotionEvent(MotionEventActions action)
        {
            Action = action;
        }

        public MotionEventActions Action { get; private set; }

        internal float X;
    }

    public enum DragAction
    {
        Started = 1,
        Drop = 3,
        Ended = 4,
        Exited = 6
    }

    public class DragEvent : Java.Lang.Object
    {
        internal DragEvent(DragAction action)
        {
            Action = action;
        }

        public DragAction Action { get; private set; }
    }

    public class KeyEvent : Java.Lang.Object
    {
    }

    public enum Keycode
    {
        Back = 4
    }

    public enum SoftInput
    {
        AdjustResize = 16,
        AdjustPan = 32
    }

    /// <summary>Turns a row's touches into a tap or a fling for its listener.</summary>
    public class GestureDetector : Java.Lang.Object
    {
        readonly IOnGestureListener listener;
        MotionEvent down;

        public GestureDetector(IOnGestureListener listener)
        {
            this.listener = listener;
        }

        public interface IOnGestureListener
        {
            bool OnDown(MotionEvent e);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
            void OnLongPress(MotionEvent e);
            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
            void OnShowPress(MotionEvent e);
            bool OnSingleTapUp(MotionEvent e);
        }

        /// <summary>A down then an up in the same place is a tap; with a move between them, a fling.</summary>
        public bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    down = e;
                    return listener.OnDown(e);
                case MotionEventActions.Up:
                    var start = down;
                    down = null;
                    // Any sideways movement makes a fling here, with a velocity of twice the
                    // distance (a move from 50 to 80 gives 60); Android also needs movement past
                    // the touch slop and a velocity above a minimum.
                    if (start != null && Math.Abs(e.X - start.X) > 0)
                        return listener.OnFling(start, e, (e.X - start.X) * 2, 0);
                    return listener.OnSingleTapUp(e);
                default:
                    return false;
            }
        }
    }

    public class ViewConfiguration : Java.Lang.Object
    {
        public static ViewConfiguration Get(Context context)
        {
            return new ViewConfiguration();
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Done = 6
    }

    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1
    }

    public enum ShowFlags
    {
        Implicit = 1,
        Explicit = 0
    }

    /// <summary>The keyboard; the device types into fields, so it is never shown.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            return true;
        }

        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            return true;
        }

        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags)
        {
        }
    }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
        public long Duration { get; set; }

        public int RepeatCount { get; set; }

        public bool FillAfter { get; set; }
    }

    public class ScaleAnimation : Animation
    {
        /// <summary>
        /// The scale arguments are ignored here; Android stores them and scales the view when the
        /// animation runs.
        /// </summary>
        public ScaleAnimation(float fromX, float toX, float fromY, float toY)
        {
        }
    }
}

namespace Android.Animation
{
    /// <summary>The app imports this namespace and calls nothing in it.</summary>
    static class Namespace
    {
    }
}
