// Stand-in for Android.App: the application, activities, fragments, the action bar, dialogs and
// notifications, and the attributes that declare them. Only what the app calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public string Theme { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public string Value { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        /// <summary>
        /// The actions are dropped in this stub, while Xamarin.Android writes the filter's actions
        /// into the generated manifest.
        /// </summary>
        public IntentFilterAttribute(string[] actions)
        {
        }

        public string[] Categories { get; set; }
    }

    /// <summary>The app's process: created once, before its first activity.</summary>
    public class Application : Context
    {
        public Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        public static Context Context { get { return Phone.Application; } }

        /// <summary>The folder beside the backend's data where the phone keeps its own files.</summary>
        internal static string DataRoot
        {
            get
            {
                var folder = System.Environment.GetEnvironmentVariable("KINVEY_DATA_DIR");
                if (string.IsNullOrEmpty(folder))
                    folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "caldalor-data");
                return System.IO.Path.Combine(folder, "phone");
            }
        }

        public virtual void OnCreate()
        {
        }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    /// <summary>A screen. Its lifecycle methods are called by the phone as it is started, covered and finished.</summary>
    public class Activity : Context
    {
        View content;
        internal Activity Caller;
        internal Fragment CallerFragment;
        internal int RequestCode = -1;
        internal Android.App.Result ResultCode = Android.App.Result.Canceled;
        internal Intent ResultData;
        internal bool Finished;
        internal readonly Android.Views.Menu Menu = new Android.Views.Menu();
        string title;

        public Application Application { get { return Phone.Application; } }

        public Intent Intent { get; set; }

        public ActionBar ActionBar { get; } = new ActionBar();

        public FragmentManager FragmentManager { get { return fragments ?? (fragments = new FragmentManager(this)); } }
        FragmentManager fragments;

        public LayoutInflater LayoutInflater { get { return LayoutInflater.From(this); } }

        public MenuInflater MenuInflater { get { return new MenuInflater(this); } }

        public string Title
        {
            get { return title ?? Android.Content.Res.Resources.Instance.Resolve(GetType().GetCustomAttributes(typeof(ActivityAttribute), false).Cast<ActivityAttribute>().Select(a => a.Label).FirstOrDefault()); }
            set { title = value; }
        }

        /// <summary>The screen's view tree.</summary>
        internal View Content { get { return content; } }

        public void SetContentView(int layoutResId)
        {
            content = LayoutInflater.Inflate(layoutResId, null, false);
        }

        public View FindViewById(int id)
        {
            return content == null ? null : content.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        /// <summary>Runs the action now when on the UI thread, else queues it there.</summary>
        public void RunOnUiThread(Action action)
        {
            if (Phone.OnUiThread)
                action();
            else
                Phone.Post(action);
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Phone.StartActivity(this, intent, requestCode);
        }

        public void SetResult(Result resultCode)
        {
            ResultCode = resultCode;
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public virtual void Finish()
        {
            Phone.Finish(this);
        }

        public void InvalidateOptionsMenu()
        {
            Phone.Post(() => Phone.PrepareMenu(this));
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnPostCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnPrepareOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            return false;
        }

        public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            return false;
        }

        public virtual void OnLowMemory()
        {
        }

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
        }

        /// <summary>
        /// Both callbacks always get a null bundle here, whereas Android passes the saved state
        /// when it recreates an activity.
        /// </summary>
        internal void Create() { OnCreate(null); OnPostCreate(null); }

        /// <summary>The back key: the activity may take it, else the last fragment transaction is undone, else it finishes.</summary>
        internal void Back()
        {
            if (OnKeyDown(Keycode.Back, new KeyEvent()) || OnKeyUp(Keycode.Back, new KeyEvent()))
                return;
            if (!FragmentManager.PopBackStack())
                Finish();
        }
        internal void NewIntent(Intent intent) { OnNewIntent(intent); }
        internal void Resume() { OnResume(); }
        internal void Pause() { OnPause(); }
        internal void Destroy() { OnDestroy(); }
        internal void Result(int requestCode, Android.App.Result resultCode, Intent data) { OnActivityResult(requestCode, resultCode, data); }
    }

    /// <summary>The bar at the top of a screen: its title, logo and home button.</summary>
    public class ActionBar : Java.Lang.Object
    {
        public string Title { get; set; }

        /// <summary>
        /// A fixed 96 while showing in this stub, where Android reports the bar's measured height.
        /// </summary>
        public int Height { get { return Showing ? 96 : 0; } }

        internal bool Showing = true;
        internal bool HomeAsUp;
        internal int Logo;

        public void Hide() { Showing = false; }

        public void Show() { Showing = true; }

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { HomeAsUp = showHomeAsUp; }

        public void SetHomeButtonEnabled(bool enabled) { }

        public void SetLogo(int resId) { Logo = resId; }

        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable d) { }
    }

    /// <summary>A part of a screen with its own view, placed in an activity.</summary>
    public class Fragment : Java.Lang.Object
    {
        public Activity Activity { get; internal set; }

        public View View { get; internal set; }

        public Android.Content.Res.Resources Resources { get { return Android.Content.Res.Resources.Instance; } }

        public void StartActivity(Intent intent)
        {
            Activity.StartActivity(intent);
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Phone.StartActivity(Activity, intent, requestCode, this);
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnLowMemory()
        {
        }

        /// <summary>Creates the fragment's view inside the container, as the fragment manager does.</summary>
        internal void Attach(Activity activity, ViewGroup container)
        {
            Activity = activity;
            OnCreate(null);
            CreateView(container);
        }

        /// <summary>Creates the fragment's view again when the back key puts it back.</summary>
        internal void CreateView(ViewGroup container)
        {
            View = OnCreateView(Activity.LayoutInflater, container, null);
            if (View != null)
            {
                container.AddView(View);
                OnViewCreated(View, null);
            }
            OnResume();
        }
    }

    /// <summary>A fragment that is a list.</summary>
    public class ListFragment : Fragment
    {
        ListView list;

        public BaseAdapter ListAdapter
        {
            get { return list == null ? null : list.Adapter; }
            set { ListView.Adapter = value; }
        }

        public ListView ListView
        {
            get
            {
                if (list == null)
                {
                    list = new ListView(Activity) { Id = Android.Resource.Id.List };
                    // The id passed is the position in this stub, whereas Android passes the
                    // adapter's item id for that row.
                    list.ItemClick += (sender, e) => OnListItemClick(list, e.View, e.Position, e.Position);
                }
                return list;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return ListView;
        }

        public virtual void OnListItemClick(ListView l, View v, int position, long id)
        {
        }
    }

    /// <summary>Places fragments in an activity's containers.</summary>
    public class FragmentManager : Java.Lang.Object
    {
        readonly Activity activity;
        internal readonly Stack<Action> BackStack = new Stack<Action>();
        internal readonly Dictionary<int, Fragment> Shown = new Dictionary<int, Fragment>();

        internal FragmentManager(Activity activity)
        {
            this.activity = activity;
        }

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(activity);
        }

        internal bool PopBackStack()
        {
            if (BackStack.Count == 0)
                return false;
            BackStack.Pop()();
            return true;
        }

        /// <summary>The fragment of a layout's fragment element.</summary>
        public Fragment FindFragmentById(int id)
        {
            var holder = activity.FindViewById(id) as FragmentHolder;
            return holder == null ? null : holder.Fragment;
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly Activity activity;
        readonly List<Action> steps = new List<Action>();
        bool addToBackStack;

        internal FragmentTransaction(Activity activity)
        {
            this.activity = activity;
        }

        /// <summary>The back key undoes the transaction.</summary>
        public FragmentTransaction AddToBackStack(string name)
        {
            addToBackStack = true;
            return this;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            steps.Add(() =>
            {
                var container = activity.FindViewById<ViewGroup>(containerViewId);
                var previous = container.Children.ToList();
                Fragment replaced;
                activity.FragmentManager.Shown.TryGetValue(containerViewId, out replaced);
                if (addToBackStack)
                    activity.FragmentManager.BackStack.Push(() =>
                    {
                        container.RemoveAllViews();
                        activity.FragmentManager.Shown[containerViewId] = replaced;
                        if (replaced != null)
                            replaced.CreateView(container);
                        else
                            previous.ForEach(container.AddView);
                    });
                container.RemoveAllViews();
                activity.FragmentManager.Shown[containerViewId] = fragment;
                fragment.Attach(activity, container);
            });
            return this;
        }

        public int Commit()
        {
            Phone.Post(() => steps.ForEach(step => step()));
            // Always 0 in this stub; Android returns the back-stack entry's identifier when
            // AddToBackStack was called, and a negative number otherwise.
            return 0;
        }
    }

    /// <summary>The view that a layout's fragment element becomes; it holds the fragment named there.</summary>
    class FragmentHolder : FrameLayout
    {
        internal FragmentHolder(Context context, string className) : base(context)
        {
            var type = Type.GetType(className.Replace("com.google.android.gms.maps", "Android.Gms.Maps"));
            if (type == null)
                throw new Android.Content.Res.InflateException("unknown fragment " + className);
            Fragment = (Fragment)Activator.CreateInstance(type);
            Fragment.Activity = context as Activity;
        }

        internal Fragment Fragment { get; private set; }
    }

    public abstract class Service : Context
    {
    }

    /// <summary>A window over the screen.</summary>
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        readonly Context context;
        View content;

        public Dialog(Context context)
        {
            this.context = context;
        }

        /// <summary>The activity the dialog shows over.</summary>
        internal Activity Owner { get { return context as Activity; } }

        /// <summary>The dialog's own views: its content view, or the view an alert was given.</summary>
        internal View Content { get { return content ?? (this as AlertDialog)?.View; } }

        internal string TitleText;
        internal bool Showing;

        public bool IsShowing { get { return Showing; } }

        public void SetTitle(string title) { TitleText = title; }

        public void SetContentView(int layoutResId)
        {
            content = LayoutInflater.From(context).Inflate(layoutResId, null, false);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return content == null ? null : (T)content.FindViewById(id);
        }

        public void Show()
        {
            Showing = true;
            Phone.ShowDialog(this);
        }

        public void Dismiss()
        {
            Showing = false;
            Phone.DismissDialog(this);
        }
    }

    /// <summary>A dialog with a title, a message or a list of items, and up to three buttons.</summary>
    public class AlertDialog : Dialog
    {
        public const int ThemeHoloLight = 3;

        internal string Message;
        internal string[] Items;
        internal bool[] Checked;
        internal int Choice = -1;
        internal EventHandler<DialogClickEventArgs> ItemClicked;
        internal EventHandler<DialogMultiChoiceClickEventArgs> MultiChoiceClicked;
        internal readonly Dictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>> Buttons = new Dictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();
        internal View View;

        internal AlertDialog(Context context) : base(context)
        {
        }

        public void SetMessage(string message) { Message = message; }

        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler)
        {
            Buttons[-1] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler);
        }

        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler)
        {
            Buttons[-2] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler);
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog;
            readonly Context context;

            public Builder(Context context)
            {
                this.context = context;
                dialog = new AlertDialog(context);
            }

            /// <summary>
            /// The theme is ignored in this stub, whereas Android styles the dialog with it.
            /// </summary>
            public Builder(Context context, int theme) : this(context)
            {
            }

            string Text(int resId) { return context.Resources.GetString(resId); }

            public Builder SetTitle(string title) { dialog.TitleText = title; return this; }

            public Builder SetTitle(int titleId) { return SetTitle(Text(titleId)); }

            public Builder SetMessage(string message) { dialog.Message = message; return this; }

            public Builder SetMessage(int messageId) { return SetMessage(Text(messageId)); }

            public Builder SetIconAttribute(int attrId) { return this; }

            public Builder SetIcon(int iconId) { return this; }

            /// <summary>
            /// Ignored in this stub; on Android a non-cancelable dialog cannot be cancelled with
            /// the back key.
            /// </summary>
            public Builder SetCancelable(bool cancelable) { return this; }

            public Builder SetView(View view) { dialog.View = view; return this; }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { return Button(-1, text, handler); }

            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) { return Button(-1, Text(textId), handler); }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { return Button(-2, text, handler); }

            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) { return Button(-2, Text(textId), handler); }

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { return Button(-3, text, handler); }

            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) { return Button(-3, Text(textId), handler); }

            Builder Button(int which, string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Buttons[which] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler);
                return this;
            }

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Items = items;
                dialog.ItemClicked = handler;
                return this;
            }

            public Builder SetItems(int itemsId, EventHandler<DialogClickEventArgs> handler)
            {
                return SetItems(context.Resources.GetStringArray(itemsId), handler);
            }

            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
            {
                SetItems(items, handler);
                dialog.Choice = checkedItem;
                return this;
            }

            public Builder SetSingleChoiceItems(int itemsId, int checkedItem, EventHandler<DialogClickEventArgs> handler)
            {
                return SetSingleChoiceItems(context.Resources.GetStringArray(itemsId), checkedItem, handler);
            }

            public Builder SetMultiChoiceItems(string[] items, bool[] checkedItems, EventHandler<DialogMultiChoiceClickEventArgs> handler)
            {
                dialog.Items = items;
                dialog.Checked = checkedItems ?? new bool[items.Length];
                dialog.MultiChoiceClicked = handler;
                return this;
            }

            public Builder SetMultiChoiceItems(int itemsId, bool[] checkedItems, EventHandler<DialogMultiChoiceClickEventArgs> handler)
            {
                return SetMultiChoiceItems(context.Resources.GetStringArray(itemsId), checkedItems, handler);
            }

            public AlertDialog Create()
            {
                // The same dialog comes back on each call in this stub, whereas Android builds a
                // new AlertDialog each time create is called.
                return dialog;
            }

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }
    }

    public enum ProgressDialogStyle
    {
        Spinner = 0
    }

    /// <summary>A dialog with a spinner and a message.</summary>
    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context)
        {
        }

        public bool Indeterminate { get; set; }

        /// <summary>
        /// Ignored in this stub; on Android, false keeps the back key from cancelling the dialog,
        /// which the sign-up screens set while saving.
        /// </summary>
        public void SetCancelable(bool flag) { }

        public void SetProgressStyle(ProgressDialogStyle style) { }
    }

    [Flags]
    public enum NotificationFlags
    {
        AutoCancel = 16
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1
    }

    /// <summary>A notification: its icon, its title and what opening it starts.</summary>
    public class Notification : Java.Lang.Object
    {
        public Notification(int icon, string tickerText)
        {
            Icon = icon;
            TickerText = tickerText;
        }

        internal int Icon;

        internal string TickerText;

        public NotificationFlags Flags { get; set; }

        public NotificationDefaults Defaults { get; set; }

        internal int Id;
        internal string Title;
        internal string Text;
        internal PendingIntent ContentIntent;

        public void SetLatestEventInfo(Context context, string contentTitle, string contentText, PendingIntent contentIntent)
        {
            Title = contentTitle;
            Text = contentText;
            ContentIntent = contentIntent;
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public void Notify(int id, Notification notification)
        {
            Phone.Notify(id, notification);
        }
    }

    /// <summary>An intent that the phone starts later, when a notification is opened.</summary>
    public class PendingIntent : Java.Lang.Object
    {
        internal Intent Intent;

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, int flags)
        {
            // The request code and flags are ignored in this stub, so each call gives a new
            // pending intent, whereas Android uses them to match or update an existing one.
            return new PendingIntent { Intent = intent };
        }
    }
}
