// Stand-in for the phone that runs the app: the app's process, its UI thread and message queue,
// the stack of activities, and what is shown over them (dialogs, toasts, notifications, intents
// to other apps). The device program (stubs/Device) drives it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Views;

namespace Android.App
{
    public static class Phone
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread uiThread;
        static Assembly appAssembly;

        internal static Application Application;
        internal static readonly List<Activity> Activities = new List<Activity>();
        internal static readonly List<Dialog> Dialogs = new List<Dialog>();
        internal static readonly List<string> Toasts = new List<string>();
        internal static readonly List<Notification> Notifications = new List<Notification>();
        internal static readonly List<Intent> OtherApps = new List<Intent>();
        internal static View Dragging;

        /// <summary>The app's assembly: the one whose class is marked [Application].</summary>
        internal static Assembly AppAssembly
        {
            get
            {
                if (appAssembly == null)
                    appAssembly = AppDomain.CurrentDomain.GetAssemblies().First(a => !a.IsDynamic
                        && a.GetTypes().Any(t => t.GetCustomAttribute<ApplicationAttribute>() != null));
                return appAssembly;
            }
        }

        /// <summary>Runs the action on the UI thread, after what is already queued.</summary>
        internal static void Post(Action action)
        {
            if (uiThread == null)
                action();
            else
                queue.Add(action);
        }

        internal static Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case Context.ConnectivityService: return new Android.Net.ConnectivityManager();
                case Context.LocationService: return Android.Locations.LocationManager.Instance;
                case Context.NotificationService: return new NotificationManager();
                case Context.InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
                default: return null;
            }
        }

        /// <summary>Starts an activity of the app, or shows the intent to another app.</summary>
        internal static void StartActivity(Context from, Intent intent, int? requestCode, Fragment fragment = null)
        {
            if (intent.Component == null)
            {
                OtherApps.Add(intent);
                return;
            }
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            activity.Caller = from as Activity;
            activity.RequestCode = requestCode ?? -1;
            var top = Activities.LastOrDefault();
            Activities.Add(activity);
            if (top != null)
                top.Pause();
            activity.Create();
            PrepareMenu(activity);
            activity.Resume();
        }

        internal static void Finish(Activity activity)
        {
            if (activity.Finished)
                return;
            activity.Finished = true;
            bool wasTop = Activities.LastOrDefault() == activity;
            Activities.Remove(activity);
            var top = Activities.LastOrDefault();
            if (!wasTop || top == null)
                return;
            if (activity.RequestCode >= 0 && activity.Caller == top)
                top.Result(activity.RequestCode, activity.ResultCode, activity.ResultData);
            PrepareMenu(top);
            top.Resume();
        }

        /// <summary>Finishes the activities above the target; when the target is not on the stack, it is started in their place.</summary>
        internal static void NavigateUpTo(Activity source, Intent upIntent)
        {
            var target = Activities.LastOrDefault(a => a.GetType() == upIntent.Component && a != source);
            if (target == null)
            {
                Finish(source);
                StartActivity(Activities.LastOrDefault(), upIntent, null);
                return;
            }
            foreach (var above in Activities.Skip(Activities.IndexOf(target) + 1).Reverse().ToList())
                Finish(above);
        }

        internal static void PrepareMenu(Activity activity)
        {
            activity.Menu.Items.Clear();
            activity.OnCreateOptionsMenu(activity.Menu);
            activity.OnPrepareOptionsMenu(activity.Menu);
        }

        internal static void ShowIntent(Intent intent)
        {
            OtherApps.Add(intent);
        }

        internal static void ShowDialog(Dialog dialog)
        {
            if (!Dialogs.Contains(dialog))
                Dialogs.Add(dialog);
        }

        internal static void DismissDialog(Dialog dialog)
        {
            Dialogs.Remove(dialog);
        }

        internal static void ShowToast(string text)
        {
            Toasts.Add(text);
        }

        internal static void Notify(int id, Notification notification)
        {
            Notifications.Add(notification);
        }
    }
}
