// The device's part of the phone: it boots the app on the Android stand-in, carries out the
// person's commands on the topmost window (the open dialog, else the current activity with its
// fragments) and prints the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Views;
using Android.Widget;
using Res = Android.Content.Res.Resources;
using PhoneOs = Android.App.Phone;

namespace Device
{
    public class Handset
    {
        readonly System.Reflection.Assembly app = typeof(Caldalor.Droid.ApplicationState).Assembly;

        /// <summary>Starts the app and returns the first screen.</summary>
        public string Boot()
        {
            Environment.SetEnvironmentVariable("PLACES_BASE_URL", PlacesService.Start());
            PhoneOs.Boot(app);
            PhoneOs.Settle(ServicesIdle);
            return Screen();
        }

        /// <summary>The backend serves no request.</summary>
        static bool ServicesIdle()
        {
            return Kinvey.Core.Backend.InFlight == 0;
        }

        public void Quit()
        {
            Kinvey.Core.Backend.Offline = false;
            PhoneOs.Shutdown();
        }

        /// <summary>Carries out one command line, lets the app settle and returns the screen.</summary>
        public string Command(string line)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return Screen();
            string error = null;
            switch (words[0])
            {
                case "wait":
                    Thread.Sleep(int.Parse(words[1]));
                    break;
                case "screen":
                    break;
                case "restart":
                    PhoneOs.Shutdown();
                    Kinvey.Core.KinveyFactory.GetUserService().LogOut();
                    PhoneOs.Boot(app);
                    break;
                case "network":
                    Kinvey.Core.Backend.Offline = words[1] == "off";
                    break;
                case "location":
                    Android.Locations.LocationManager.Instance.Fix(Number(words[1]), Number(words[2]));
                    break;
                default:
                    error = OnUi(() => Act(words, line));
                    break;
            }
            PhoneOs.Settle(ServicesIdle);
            var screen = Screen();
            return error == null ? screen : "error: " + error + "\n" + screen;
        }

        static double Number(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>Runs the action on the UI thread and waits for it; returns its error, if any.</summary>
        static string OnUi(Action action)
        {
            string error = null;
            using (var done = new ManualResetEventSlim())
            {
                PhoneOs.Post(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e.Message; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            return error;
        }

        static Dialog TopDialog
        {
            get { return PhoneOs.Dialogs.LastOrDefault(d => d.Owner == null || d.Owner == PhoneOs.Top); }
        }

        /// <summary>An id by its name: the app's, or "list", the list of a list fragment.</summary>
        static int IdOf(string name)
        {
            return name == "list" ? Android.Resource.Id.List : Res.IdOf("Id", name);
        }

        static string NameOf(int id)
        {
            return id == Android.Resource.Id.List ? "list" : Res.NameOf("Id", id);
        }

        /// <summary>The view of that id name in the topmost window.</summary>
        static View Find(string name)
        {
            int id = IdOf(name);
            var dialog = TopDialog;
            View root = dialog != null ? dialog.Content : PhoneOs.Top?.Content;
            var view = root?.FindViewById(id);
            if (view == null)
                throw new ArgumentException("no view " + name + " on the screen");
            return view;
        }

        static View Target(string name, string[] words, int index)
        {
            var view = Find(name);
            if (words.Length <= index)
                return view;
            var child = ((ViewGroup)view).GetChildAt(int.Parse(words[index]));
            if (child == null)
                throw new ArgumentException(name + " has no row " + words[index]);
            return child;
        }

        static void Act(string[] words, string line)
        {
            switch (words[0])
            {
                case "tap":
                    Tap(words);
                    break;
                case "longtap":
                    Find(words[1]).PerformLongClick();
                    break;
                case "drag":
                    var from = Find(words[1]);
                    var to = Find(words[2]);
                    from.PerformLongClick();
                    if (PhoneOs.Dragging != null)
                    {
                        // On Android, ACTION_DRAG_STARTED goes to every view that listens for
                        // drags, and the view under the finger gets ACTION_DRAG_ENTERED and
                        // ACTION_DRAG_LOCATION before ACTION_DROP; ACTION_DRAG_ENDED then goes to
                        // every view that got Started. Here only the target gets Started and Drop,
                        // and only the source gets Ended. A listener that waits for Entered or
                        // Location therefore never runs.
                        to.PerformDrag(DragAction.Started);
                        to.PerformDrag(DragAction.Drop);
                        from.PerformDrag(DragAction.Ended);
                        PhoneOs.Dragging = null;
                    }
                    break;
                case "fling":
                    var flung = Target(words[1], words, 2);
                    flung.PerformTouch(MotionEventActions.Down, 0);
                    flung.PerformTouch(MotionEventActions.Move, 100);
                    flung.PerformTouch(MotionEventActions.Up, 200);
                    break;
                case "type":
                    var prefix = words[0] + " " + words[1];
                    var text = line.Trim().Length > prefix.Length ? line.Trim().Substring(prefix.Length + 1) : string.Empty;
                    ((TextView)Find(words[1])).Text = text;
                    break;
                case "done":
                    ((TextView)Find(words[1])).PerformEditorAction(Android.Views.InputMethods.ImeAction.Done);
                    break;
                case "check":
                    ((CompoundButton)Find(words[1])).PerformClick();
                    break;
                case "progress":
                    ((SeekBar)Find(words[1])).Slide(int.Parse(words[2]));
                    break;
                case "range":
                    var range = (RangeSlider.RangeSliderView)Find(words[1]);
                    range.LeftValue = float.Parse(words[2], CultureInfo.InvariantCulture);
                    range.RightValue = float.Parse(words[3], CultureInfo.InvariantCulture);
                    break;
                case "date":
                    ((DatePicker)Find(words[1])).DateTime = DateTime.ParseExact(words[2], "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    break;
                case "time":
                    var picker = (TimePicker)Find(words[1]);
                    var time = TimeSpan.ParseExact(words[2], "h\\:mm", CultureInfo.InvariantCulture);
                    picker.CurrentHour = time.Hours;
                    picker.CurrentMinute = time.Minutes;
                    break;
                case "menu":
                    Menu(words[1]);
                    break;
                case "dialog":
                    DialogCommand(words);
                    break;
                case "back":
                    var dialog = TopDialog;
                    if (dialog != null)
                        dialog.Dismiss();
                    else
                        PhoneOs.Top?.Back();
                    break;
                case "push":
                    // KEY=VALUE pairs; a word without '=' goes on with the value before it.
                    var message = new Intent();
                    string key = null;
                    foreach (var word in line.Trim().Substring(5).Split(' ', StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (word.Contains('='))
                            message.PutExtra(key = word.Split('=')[0], word.Substring(word.IndexOf('=') + 1));
                        else if (key != null)
                            message.PutExtra(key, message.GetStringExtra(key) + " " + word);
                    }
                    Gcm.Client.GcmServiceBase.Create().Message(message);
                    break;
                case "notification":
                    var notification = PhoneOs.Notifications[int.Parse(words[1])];
                    if ((notification.Flags & NotificationFlags.AutoCancel) != 0)
                        PhoneOs.Notifications.Remove(notification);
                    PhoneOs.StartActivity((Context)PhoneOs.Top ?? PhoneOs.Application, notification.ContentIntent.Intent, null);
                    break;
                case "result":
                    Result(words[1]);
                    break;
                case "cancel":
                    if (PhoneOs.AwaitingResult == null)
                        throw new InvalidOperationException("no other app waits for an answer");
                    PhoneOs.AnswerOtherApp(Android.App.Result.Canceled, null);
                    break;
                default:
                    throw new ArgumentException("unknown command " + words[0]);
            }
        }

        static void Tap(string[] words)
        {
            var view = Find(words[1]);
            if (words.Length > 2 && view is AdapterView list)
            {
                int row = int.Parse(words[2]);
                if (row >= list.ChildCount)
                    throw new ArgumentException(words[1] + " has no row " + row);
                if (list.HasItemClick)
                    list.PerformItemClick(row);
                else
                    list.GetChildAt(row).PerformClick();
                return;
            }
            Target(words[1], words, 2).PerformClick();
        }

        static void Menu(string name)
        {
            var activity = PhoneOs.Top;
            IMenuItem item;
            if (name == "home")
                item = new Android.Views.MenuItem { ItemId = Android.Resource.Id.Home };
            else
            {
                int id = IdOf(name);
                item = activity.Menu.Items.FirstOrDefault(i => i.ItemId == id && i.Visible);
                if (item == null)
                    throw new ArgumentException("no menu item " + name);
            }
            activity.OnOptionsItemSelected(item);
        }

        static void DialogCommand(string[] words)
        {
            var dialog = TopDialog as AlertDialog;
            if (dialog == null)
                throw new InvalidOperationException("no dialog");
            if (words[1] == "item")
            {
                int n = int.Parse(words[2]);
                if (dialog.Checked != null)
                {
                    dialog.Checked[n] = !dialog.Checked[n];
                    dialog.MultiChoiceClicked?.Invoke(dialog, new DialogMultiChoiceClickEventArgs(n, dialog.Checked[n]));
                }
                else
                {
                    bool single = dialog.Choice >= 0;
                    dialog.Choice = single ? n : -1;
                    dialog.ItemClicked?.Invoke(dialog, new DialogClickEventArgs(n));
                    if (!single)
                        dialog.Dismiss();
                }
                return;
            }
            int which = words[1] == "positive" ? -1 : words[1] == "negative" ? -2 : words[1] == "neutral" ? -3 : 0;
            KeyValuePair<string, EventHandler<DialogClickEventArgs>> button;
            if (!dialog.Buttons.TryGetValue(which, out button))
                throw new ArgumentException("the dialog has no " + words[1] + " button");
            // An Android AlertDialog runs the button's listener first and dismisses afterwards.
            // Here the dialog is dismissed before the handler is invoked, so the handler runs on a
            // dialog that is already closed.
            dialog.Dismiss();
            button.Value?.Invoke(dialog, new DialogClickEventArgs(which));
        }

        /// <summary>The other app answers with a picture file: a camera writes it where it was asked to, a gallery hands its address.</summary>
        static void Result(string file)
        {
            var intent = PhoneOs.AwaitingResult;
            if (intent == null)
                throw new InvalidOperationException("no other app waits for an answer");
            var path = Path.GetFullPath(file);
            if (!File.Exists(path))
                throw new FileNotFoundException("no file " + file);
            var output = intent.Values.TryGetValue(Android.Provider.MediaStore.ExtraOutput, out var target) ? target as Android.Net.Uri : null;
            if (output != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(output.Path));
                File.Copy(path, output.Path, true);
                PhoneOs.AnswerOtherApp(Android.App.Result.Ok, null);
            }
            else
                PhoneOs.AnswerOtherApp(Android.App.Result.Ok, new Intent { Data = Android.Net.Uri.FromFile(new Java.IO.File(path)) });
        }

        /// <summary>What the person sees: the current screen with its views, then what appeared since the last command.</summary>
        public string Screen()
        {
            var text = new StringBuilder();
            OnUi(() => Draw(text));
            return text.ToString().TrimEnd();
        }

        static void Draw(StringBuilder text)
        {
            foreach (var crash in PhoneOs.Crashes)
                text.AppendLine("crash: " + crash.GetType().Name + ": " + crash.Message);
            PhoneOs.Crashes.Clear();
            var activity = PhoneOs.Top;
            if (activity == null)
                text.AppendLine("(no activity) the app is closed");
            else
            {
                text.Append("== ").Append(activity.GetType().Name);
                if (activity.ActionBar.Showing)
                    text.Append("  title: \"").Append(activity.ActionBar.Title ?? activity.Title).Append('"');
                text.AppendLine();
                var items = activity.Menu.Items.Where(i => i.Visible).Select(i => i.Title + " (" + NameOf(i.ItemId) + ")").ToList();
                if (activity.ActionBar.HomeAsUp)
                    items.Insert(0, "home");
                if (activity.ActionBar.Showing && items.Count > 0)
                    text.AppendLine("menu: " + string.Join(" | ", items));
                if (activity.Content != null)
                    DrawViews(text, activity.Content, 1);
            }
            foreach (var dialog in PhoneOs.Dialogs.Where(d => d.Owner == null || d.Owner == activity))
                DrawDialog(text, dialog);
            foreach (var toast in PhoneOs.Toasts)
                text.AppendLine("toast: " + toast);
            PhoneOs.Toasts.Clear();
            for (int i = 0; i < PhoneOs.Notifications.Count; i++)
                text.AppendLine("notification " + i + ": " + PhoneOs.Notifications[i].Title);
            foreach (var intent in PhoneOs.OtherApps)
                text.AppendLine("intent: " + intent + (intent == PhoneOs.AwaitingResult ? "  (waits for result FILE or cancel)" : ""));
            PhoneOs.OtherApps.RemoveAll(i => i != PhoneOs.AwaitingResult);
        }

        static void DrawDialog(StringBuilder text, Dialog dialog)
        {
            text.Append("dialog");
            if (dialog.TitleText != null)
                text.Append(" \"").Append(dialog.TitleText).Append('"');
            text.AppendLine();
            var alert = dialog as AlertDialog;
            if (alert != null && alert.Message != null)
                text.AppendLine("  " + alert.Message);
            if (alert != null && alert.Items != null)
                for (int i = 0; i < alert.Items.Length; i++)
                {
                    var mark = alert.Checked != null ? (alert.Checked[i] ? "[x] " : "[ ] ") : alert.Choice >= 0 ? (alert.Choice == i ? "(o) " : "( ) ") : "";
                    text.AppendLine("  item " + i + ": " + mark + alert.Items[i]);
                }
            if (dialog.Content != null)
                DrawViews(text, dialog.Content, 1);
            if (alert != null)
                foreach (var button in alert.Buttons.OrderBy(b => b.Key))
                    text.AppendLine("  " + (button.Key == -1 ? "positive" : button.Key == -2 ? "negative" : "neutral") + ": " + button.Value.Key);
        }

        static void DrawViews(StringBuilder text, View view, int depth)
        {
            if (view.Visibility == ViewStates.Gone)
                return;
            if (view.Id != 0)
            {
                text.Append(new string(' ', depth * 2)).Append(NameOf(view.Id)).Append(": ").Append(Describe(view)).AppendLine();
                depth++;
            }
            if (view is AdapterView list)
            {
                for (int i = 0; i < list.ChildCount; i++)
                {
                    var row = new StringBuilder();
                    DrawRow(row, list.GetChildAt(i));
                    text.Append(new string(' ', depth * 2)).Append('[').Append(i).Append("] ").AppendLine(row.ToString().Trim());
                }
                return;
            }
            if (view is ViewGroup group)
            {
                // A switcher shows only its current child.
                var children = view is ViewAnimator switcher ? new List<View> { switcher.CurrentView } : group.Children.ToList();
                for (int i = 0; i < children.Count; i++)
                {
                    var child = children[i];
                    if (child.Id == 0 && child.Visibility != ViewStates.Gone && !(child is ViewGroup) && Shows(child))
                        text.Append(new string(' ', depth * 2)).Append('(').Append(i).Append(") ").AppendLine(Describe(child));
                    else
                        DrawViews(text, child, depth);
                }
            }
        }

        /// <summary>A view without an id is shown when it shows something: a text or a picture.</summary>
        static bool Shows(View view)
        {
            return (view is TextView t && !string.IsNullOrEmpty(t.Text)) || (view is ImageView i && (i.Image != null || i.BackgroundName != null));
        }

        /// <summary>A row on one line: its views with an id, or its texts.</summary>
        static void DrawRow(StringBuilder row, View view)
        {
            if (view.Visibility == ViewStates.Gone)
                return;
            if (view.Id != 0)
                row.Append(NameOf(view.Id)).Append(": ").Append(Describe(view)).Append("  ");
            else if (view is TextView t && !string.IsNullOrEmpty(t.Text))
                row.Append('"').Append(t.Text).Append("\"  ");
            else if (view is ImageView i && i.Image != null)
                row.Append("image=").Append(i.Image).Append("  ");
            if (view is ViewGroup group)
                foreach (var child in group.Children.ToList())
                    DrawRow(row, child);
        }

        static string Describe(View view)
        {
            var parts = new List<string> { view is FragmentHolder ? "fragment" : view.GetType().Name };
            if (view is CompoundButton c)
                parts.Add(c.Checked ? "[x]" : "[ ]");
            if (view is TextView t && t.Text != null)
                parts.Add("\"" + t.Text.Replace("\n", "\\n") + "\"");
            if (view is ViewAnimator switcher && switcher.CurrentView != null && switcher.CurrentView.Id == 0)
                parts.Add(Describe(switcher.CurrentView).Substring(switcher.CurrentView.GetType().Name.Length).Trim());
            if (view is SeekBar s)
                parts.Add("progress=" + s.Progress);
            if (view is ImageView i && i.Image != null)
                parts.Add("image=" + i.Image);
            else if (view is ImageView && view.BackgroundName != null)
                parts.Add("image=" + view.BackgroundName);
            if (view is DatePicker d)
                parts.Add(d.DateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            if (view is TimePicker tp)
                parts.Add(((int)tp.CurrentHour).ToString("00") + ":" + ((int)tp.CurrentMinute).ToString("00"));
            if (view is RangeSlider.RangeSliderView r)
                parts.Add(r.LeftValue + "-" + r.RightValue);
            if (view is FragmentHolder holder && holder.Fragment is MapFragment map)
                parts.Add(map.Map.ToString());
            if (view.Visibility == ViewStates.Invisible)
                parts.Add("(invisible)");
            if (!view.Enabled)
                parts.Add("(disabled)");
            return string.Join(" ", parts);
        }
    }
}
