// Stand-in for Android.Content (contexts, intents, preferences, dialog events), Android.Content.PM,
// Android.Content.Res, Android.Net, Android.Provider, Android.Database and Android.Media: only what
// the app calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Newtonsoft.Json;

namespace Android.Content
{
    /// <summary>What every activity, service and the application are: access to the app's resources and services.</summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        public const string InputMethodService = "input_method";

        public virtual Context ApplicationContext { get { return Phone.Application; } }

        public Android.Content.Res.Resources Resources { get { return Android.Content.Res.Resources.Instance; } }

        public Android.Content.Res.Resources.Theme Theme { get { return new Android.Content.Res.Resources.Theme(); } }

        public virtual void StartActivity(Intent intent)
        {
            Phone.StartActivity(this, intent, null);
        }

        public void SendBroadcast(Intent intent)
        {
            Phone.ShowIntent(intent);
        }

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            // Unlike Android, which keeps one preferences object per name, each call here makes a
            // new object that rereads the file, so two objects got for the same name do not see
            // each other's changes until one commits and the other is fetched again.
            return new SharedPreferences(name);
        }

        public Java.Lang.Object GetSystemService(string name)
        {
            return Phone.GetSystemService(name);
        }
    }

    public enum FileCreationMode
    {
        Private = 0
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        SingleTop = 0x20000000,
        ClearTask = 0x8000
    }

    /// <summary>A request to start an activity of the app (by its class) or another app (by its action).</summary>
    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";

        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context context, Type type)
        {
            Component = type;
        }

        public Intent(Context context, Java.Lang.Class type) : this(context, type.Type)
        {
        }

        /// <summary>The activity of the app the intent starts; null for another app's action.</summary>
        internal Type Component { get; private set; }

        internal string Action { get; private set; }

        public Android.Net.Uri Data { get; set; }

        internal string Type { get; private set; }

        internal ActivityFlags Flags { get; private set; }

        /// <summary>
        /// Extras is never null here; Android gives null when no extra was put.
        /// </summary>
        public Android.OS.Bundle Extras { get { return new Android.OS.Bundle(Values); } }

        public static Intent CreateChooser(Intent target, string title)
        {
            // The title is dropped and the target comes back unchanged, whereas Android wraps it
            // in a new chooser intent.
            return target;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value) { Values[name] = value; return this; }

        public Intent PutExtra(string name, string[] value) { Values[name] = value; return this; }

        public Intent PutExtra(string name, int value) { Values[name] = value; return this; }

        public Intent PutExtra(string name, bool value) { Values[name] = value; return this; }

        public Intent PutExtra(string name, Android.Net.Uri value) { Values[name] = value; return this; }

        public string GetStringExtra(string name)
        {
            object value;
            return Values.TryGetValue(name, out value) ? value as string : null;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            object value;
            return Values.TryGetValue(name, out value) && value is int ? (int)value : defaultValue;
        }

        public override string ToString()
        {
            var text = Component != null ? Component.Name : Action;
            if (Data != null)
                text += " " + Data;
            if (Type != null)
                text += " " + Type;
            foreach (var extra in Values)
                text += " " + extra.Key + "=" + (extra.Value is string[] list ? string.Join(",", list) : extra.Value);
            return text;
        }
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Clear();
        bool Commit();
    }

    /// <summary>Preferences kept as a JSON file in the phone's folder, so they survive a restart.</summary>
    class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        static readonly object Gate = new object();
        readonly string path;
        Dictionary<string, string> values;

        internal SharedPreferences(string name)
        {
            path = Path.Combine(Application.DataRoot, "shared_prefs", name + ".json");
            lock (Gate)
                values = File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                    : new Dictionary<string, string>();
        }

        public string GetString(string key, string defValue)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : defValue;
        }

        public ISharedPreferencesEditor Edit()
        {
            // Edit gives back the preferences object itself, so PutString and Clear change what
            // GetString returns at once, before Commit. On Android these edits stay in a separate
            // editor until it is committed.
            return this;
        }

        public ISharedPreferencesEditor PutString(string key, string value)
        {
            values[key] = value;
            return this;
        }

        public ISharedPreferencesEditor Clear()
        {
            values.Clear();
            return this;
        }

        public bool Commit()
        {
            lock (Gate)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(values));
            }
            return true;
        }
    }

    public interface IDialogInterface
    {
        void Dismiss();
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; private set; }
    }

    public class DialogMultiChoiceClickEventArgs : DialogClickEventArgs
    {
        public DialogMultiChoiceClickEventArgs(int which, bool isChecked) : base(which)
        {
            IsChecked = isChecked;
        }

        public bool IsChecked { get; private set; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
        public string Permission { get; set; }
    }

    /// <summary>Asks the media store about a picture's address; the phone's pictures are files.</summary>
    public class CursorLoader : Java.Lang.Object
    {
        readonly Android.Net.Uri uri;

        public CursorLoader(Context context, Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            this.uri = uri;
        }

        public Java.Lang.Object LoadInBackground()
        {
            // Projection, selection and sort order are ignored, and no media store is queried. The
            // cursor just carries the URI's own path, where Android would run a content-provider
            // query.
            return new Android.Database.FileCursor(uri.Path);
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Portrait = 1
    }

    public enum LaunchMode
    {
        Multiple,
        SingleTop,
        SingleTask
    }
}

namespace Android.Net
{
    /// <summary>An address: a web page, a place on the map or a file.</summary>
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public static Uri FromFile(Java.IO.File file)
        {
            return new Uri("file://" + file.Path);
        }

        public string Path
        {
            get { return text.StartsWith("file://") ? text.Substring(7) : new System.Uri(text).AbsolutePath; }
        }

        public override string ToString()
        {
            return text;
        }
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo GetNetworkInfo(ConnectivityType networkType)
        {
            // The network type is ignored and a new NetworkInfo comes back every time, never null.
            // Its GetState always reports Connected, whatever the real connection is.
            return new NetworkInfo();
        }
    }

    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1
    }

    /// <summary>The phone is on Wi-Fi.</summary>
    public class NetworkInfo : Java.Lang.Object
    {
        public enum State
        {
            Connected,
            Disconnected
        }

        public State GetState()
        {
            return State.Connected;
        }
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }
}

namespace Android.Database
{
    public interface ICursor
    {
        int GetColumnIndexOrThrow(string columnName);
        bool MoveToFirst();
        string GetString(int columnIndex);
        void Close();
    }

    /// <summary>One row with one column, "_data": the picture's file path.</summary>
    class FileCursor : Java.Lang.Object, ICursor
    {
        readonly string path;

        internal FileCursor(string path)
        {
            this.path = path;
        }

        public int GetColumnIndexOrThrow(string columnName)
        {
            if (columnName != "_data")
                throw new ArgumentException(columnName);
            return 0;
        }

        public bool MoveToFirst()
        {
            return true;
        }

        public string GetString(int columnIndex)
        {
            return path;
        }

        public void Close()
        {
        }
    }
}

namespace Android.Media
{
    /// <summary>The app imports this namespace and calls nothing in it.</summary>
    static class Namespace
    {
    }
}
