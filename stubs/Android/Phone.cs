// Stand-in for the phone that runs the app: the app's process, its UI thread with its message
// queue and SynchronizationContext, the stack of activities, and what is shown over them
// (dialogs, toasts, notifications, intents to other apps). The device program (stubs/Device)
// boots it and drives it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Android.Content;
using Android.Views;

[assembly: InternalsVisibleTo("Device")]

namespace Android.App
{
    public static class Phone
    {
        static BlockingCollection<Action> queue;
        static Thread uiThread;
        static Assembly appAssembly;
        static int busy;
        static int operations;

        internal static Application Application;
        internal static readonly List<Activity> Activities = new List<Activity>();
        internal static readonly List<Dialog> Dialogs = new List<Dialog>();
        internal static readonly List<string> Toasts = new List<string>();
        internal static readonly List<Notification> Notifications = new List<Notification>();
        internal static readonly List<Intent> OtherApps = new List<Intent>();
        internal static readonly List<Exception> Crashes = new List<Exception>();
        internal static View Dragging;

        /// <summary>The intent to another app that waits for the device's result, and who asked.</summary>
        internal static Intent AwaitingResult;
        internal static Activity ResultCaller;
        internal static Fragment ResultFragment;
        internal static int ResultRequest;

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

        internal static bool OnUiThread { get { return Thread.CurrentThread == uiThread; } }

        /// <summary>
        /// Starts the app's process: the UI thread, the [Application] class with its OnCreate,
        /// then the activity marked MainLauncher.
        /// </summary>
        internal static void Boot(Assembly app)
        {
            appAssembly = app;
            queue = new BlockingCollection<Action>();
            var context = new UiContext(queue);
            uiThread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(context);
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    Interlocked.Exchange(ref busy, 1);
                    try { action(); }
                    catch (Exception e) { Crashes.Add(e); }
                    finally { Interlocked.Exchange(ref busy, 0); }
                }
            }) { IsBackground = true, Name = "UI thread" };
            uiThread.Start();
            Post(() =>
            {
                var type = app.GetTypes().First(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
                Application = (Application)Activator.CreateInstance(type, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
                Application.OnCreate();
                var launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>() is ActivityAttribute a && a.MainLauncher);
                StartActivity(Application, new Intent(Application, launcher), null);
            });
        }

        /// <summary>Ends the app's process: its UI thread and all it showed are gone.</summary>
        internal static void Shutdown()
        {
            if (queue != null)
                queue.CompleteAdding();
            if (uiThread != null && !OnUiThread)
                uiThread.Join(5000);
            Android.Locations.LocationManager.Instance.RemoveAll();
            Application = null;
            Activities.Clear();
            Dialogs.Clear();
            Notifications.Clear();
            OtherApps.Clear();
            Toasts.Clear();
            AwaitingResult = null;
            Dragging = null;
            operations = 0;
        }

        /// <summary>Runs the action on the UI thread, after what is already queued.</summary>
        internal static void Post(Action action)
        {
            if (queue == null)
                action();
            else
                Add(queue, action);
        }

        /// <summary>What is posted to a process that has ended is dropped.</summary>
        static void Add(BlockingCollection<Action> to, Action action)
        {
            try { to.Add(action); }
            catch (InvalidOperationException) { }
        }

        /// <summary>Pictures being downloaded.</summary>
        internal static int Downloads;

        /// <summary>
        /// Waits until the app has nothing left to do for a while: the queue is empty, no async
        /// method of the UI thread is still running, no picture is being downloaded, and the
        /// outside services the device names are idle.
        /// </summary>
        internal static void Settle(Func<bool> servicesIdle, int timeoutMs = 10000)
        {
            var quiet = 0;
            var waited = 0;
            while (quiet < 150 && waited < timeoutMs)
            {
                Thread.Sleep(5);
                waited += 5;
                bool idle = queue.Count == 0 && busy == 0 && Downloads == 0 && servicesIdle() && ThreadPool.PendingWorkItemCount == 0
                    && (operations == 0 || waited > timeoutMs / 2);
                quiet = idle ? quiet + 5 : 0;
            }
        }

        /// <summary>Counts the async void methods started on the UI thread, so Settle waits for them.</summary>
        class UiContext : SynchronizationContext
        {
            readonly BlockingCollection<Action> queue;

            internal UiContext(BlockingCollection<Action> queue)
            {
                this.queue = queue;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                Add(queue, () => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (OnUiThread)
                    d(state);
                else
                {
                    using (var done = new ManualResetEventSlim())
                    {
                        Add(queue, () => { try { d(state); } finally { done.Set(); } });
                        done.Wait();
                    }
                }
            }

            public override void OperationStarted()
            {
                Interlocked.Increment(ref operations);
            }

            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref operations);
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }

        internal static Activity Top { get { return Activities.LastOrDefault(); } }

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

        static ActivityAttribute Declaration(Type type)
        {
            return type.GetCustomAttribute<ActivityAttribute>() ?? new ActivityAttribute();
        }

        /// <summary>
        /// Starts an activity of the app over the current one (a single-task activity already on
        /// the stack is brought back instead), or shows the intent to another app.
        /// </summary>
        internal static void StartActivity(Context from, Intent intent, int? requestCode, Fragment fragment = null)
        {
            Post(() =>
            {
                if (intent.Component == null)
                {
                    OtherApps.Add(intent);
                    if (requestCode != null)
                    {
                        AwaitingResult = intent;
                        ResultCaller = from as Activity;
                        ResultFragment = fragment;
                        ResultRequest = requestCode.Value;
                    }
                    return;
                }
                var top = Top;
                if ((intent.Flags & ActivityFlags.ClearTask) != 0)
                {
                    foreach (var old in Activities.ToList())
                        Remove(old);
                    top = null;
                }
                var existing = Activities.FirstOrDefault(a => a.GetType() == intent.Component);
                if (existing != null && Declaration(intent.Component).LaunchMode == Android.Content.PM.LaunchMode.SingleTask)
                {
                    foreach (var above in Activities.Skip(Activities.IndexOf(existing) + 1).Reverse().ToList())
                        Remove(above);
                    if (top != null && top != existing)
                        top.Pause();
                    existing.NewIntent(intent);
                    PrepareMenu(existing);
                    existing.Resume();
                    return;
                }
                var activity = (Activity)Activator.CreateInstance(intent.Component);
                activity.Intent = intent;
                activity.Caller = from as Activity;
                activity.CallerFragment = fragment;
                activity.RequestCode = requestCode ?? -1;
                if (top != null)
                    top.Pause();
                Activities.Add(activity);
                activity.Create();
                PrepareMenu(activity);
                activity.Resume();
                if (top != null && Declaration(top.GetType()).NoHistory && !top.Finished)
                    Remove(top);
            });
        }

        static void Remove(Activity activity)
        {
            activity.Finished = true;
            Activities.Remove(activity);
            activity.Destroy();
        }

        /// <summary>Pops the activity; the one below it is resumed and gets the result it asked for.</summary>
        internal static void Finish(Activity activity)
        {
            Post(() =>
            {
                if (activity.Finished)
                    return;
                bool wasTop = Top == activity;
                Remove(activity);
                var top = Top;
                DeliverResult(activity);
                if (wasTop && top != null)
                {
                    PrepareMenu(top);
                    top.Resume();
                }
            });
        }

        /// <summary>The result a finished activity set reaches the activity or fragment that started it for a result.</summary>
        static void DeliverResult(Activity activity)
        {
            if (activity.RequestCode < 0)
                return;
            if (activity.CallerFragment != null)
                activity.CallerFragment.OnActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
            else if (activity.Caller != null && !activity.Caller.Finished)
                activity.Caller.Result(activity.RequestCode, activity.ResultCode, activity.ResultData);
        }

        /// <summary>The other app started for a result answers: Ok with the data, or Canceled.</summary>
        internal static void AnswerOtherApp(Result result, Intent data)
        {
            var caller = ResultCaller;
            var fragment = ResultFragment;
            var request = ResultRequest;
            AwaitingResult = null;
            Post(() =>
            {
                if (fragment != null)
                    fragment.OnActivityResult(request, result, data);
                else if (caller != null)
                    caller.Result(request, result, data);
                if (caller != null)
                    caller.Resume();
            });
        }

        /// <summary>
        /// Finishes the activities above the target, and the result the source set reaches its caller; a target of the
        /// standard launch mode is finished and created anew. When the target is not on the stack, it is started in their place.
        /// </summary>
        internal static void NavigateUpTo(Activity source, Intent upIntent)
        {
            Post(() =>
            {
                var target = Activities.LastOrDefault(a => a.GetType() == upIntent.Component && a != source);
                if (target == null)
                {
                    var below = Activities.Take(Math.Max(0, Activities.IndexOf(source))).LastOrDefault();
                    Remove(source);
                    StartActivity(below ?? (Context)Application, upIntent, null);
                    return;
                }
                foreach (var above in Activities.Skip(Activities.IndexOf(target) + 1).Reverse().ToList())
                    Remove(above);
                DeliverResult(source);
                if (Declaration(target.GetType()).LaunchMode == Android.Content.PM.LaunchMode.Multiple)
                {
                    Remove(target);
                    StartActivity(Top ?? (Context)Application, upIntent, null);
                    return;
                }
                PrepareMenu(target);
                target.Resume();
            });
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
            notification.Id = id;
            Notifications.RemoveAll(n => n.Id == id);
            Notifications.Add(notification);
        }
    }
}
