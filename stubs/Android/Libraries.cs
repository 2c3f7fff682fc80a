// Stand-in for the outside Android libraries the app calls: the GCM client (Gcm.Client), Picasso
// (Squareup.Picasso), UrlImageViewHelper and RangeSlider. Only what the app calls.
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Widget;

namespace Gcm.Client
{
    /// <summary>The app's push service: told of its registration and of each message.</summary>
    public abstract class GcmServiceBase : Service
    {
        protected GcmServiceBase(params string[] senderIds)
        {
        }

        protected abstract void OnRegistered(Context context, string registrationId);

        protected abstract void OnUnRegistered(Context context, string registrationId);

        protected abstract void OnMessage(Context context, Intent intent);

        protected virtual bool OnRecoverableError(Context context, string errorId)
        {
            return true;
        }

        protected abstract void OnError(Context context, string errorId);

        internal void Registered(string registrationId) { OnRegistered(Phone.Application, registrationId); }

        internal void Message(Intent intent) { OnMessage(Phone.Application, intent); }

        /// <summary>The app's service, the subclass of GcmServiceBase.</summary>
        internal static GcmServiceBase Create()
        {
            var type = Phone.AppAssembly.GetTypes().First(t => typeof(GcmServiceBase).IsAssignableFrom(t) && !t.IsAbstract);
            return (GcmServiceBase)Activator.CreateInstance(type);
        }
    }

    public abstract class GcmBroadcastReceiverBase<T> : BroadcastReceiver where T : GcmServiceBase
    {
    }

    public static class GcmClient
    {
        public static void CheckDevice(Context context)
        {
        }

        public static void CheckManifest(Context context)
        {
        }

        /// <summary>Hands a new registration id to the app's service.</summary>
        public static void Register(Context context, params string[] senderIds)
        {
            var id = "device-" + Guid.NewGuid().ToString("N");
            // A registration id is made up locally and handed to the app's service on the UI loop.
            // The real client gets one from Google's servers instead.
            Phone.Post(() => GcmServiceBase.Create().Registered(id));
        }
    }

    public static class Resource
    {
        public static class String
        {
            public static int library_name;
        }
    }
}

namespace Squareup.Picasso
{
    /// <summary>Loads a picture from its address into an image view.</summary>
    public class Picasso : Java.Lang.Object
    {
        internal static readonly HttpClient Http = new HttpClient();

        public static Picasso With(Context context)
        {
            // Each call gives a new instance, unlike Picasso, whose With gives one shared
            // instance.
            return new Picasso();
        }

        public RequestCreator Load(string path)
        {
            return new RequestCreator(path);
        }

        /// <summary>
        /// Does nothing here, so a download already started still lands in the view; Picasso
        /// cancels it.
        /// </summary>
        public void CancelRequest(ImageView view)
        {
        }

        /// <summary>Downloads the picture, then shows it in the view on the UI thread.</summary>
        internal static void Show(ImageView view, string path, ICallback callback)
        {
            System.Threading.Interlocked.Increment(ref Phone.Downloads);
            // Every call downloads the picture again, with no memory cache as Picasso keeps.
            Task.Run(async () =>
            {
                Bitmap bitmap = null;
                try { bitmap = Bitmap.Decode(await Http.GetByteArrayAsync(path)); } catch (Exception) { }
                finally { System.Threading.Interlocked.Decrement(ref Phone.Downloads); }
                Phone.Post(() =>
                {
                    if (bitmap != null)
                        view.SetImageBitmap(bitmap);
                    if (callback != null)
                    {
                        if (bitmap != null)
                            callback.OnSuccess();
                        else
                            callback.OnError();
                    }
                });
            });
        }
    }

    public class RequestCreator : Java.Lang.Object
    {
        readonly string path;

        internal RequestCreator(string path)
        {
            this.path = path;
        }

        public void Into(ImageView target)
        {
            Into(target, null);
        }

        public void Into(ImageView target, ICallback callback)
        {
            Picasso.Show(target, path, callback);
        }

        /// <summary>The picture itself, downloaded now.</summary>
        public Bitmap Get()
        {
            // Blocks on any thread; Picasso's Get throws when called on the main thread.
            return Bitmap.Decode(Picasso.Http.GetByteArrayAsync(path).Result);
        }
    }

    /// <summary>Told when a picture has been loaded into its view, or failed to.</summary>
    public interface ICallback
    {
        void OnSuccess();
        void OnError();
    }
}

namespace UrlImageViewHelper
{
    public static class UrlImageViewHelperExtensions
    {
        public static void SetUrlDrawable(this ImageView imageView, string url)
        {
            Squareup.Picasso.Picasso.Show(imageView, url, null);
        }
    }
}

namespace RangeSlider
{
    public delegate void ValueChangedEventHandler(float value);

    /// <summary>A slider with two thumbs, a low and a high value.</summary>
    public class RangeSliderView : Android.Views.View
    {
        float left;
        float right;

        public RangeSliderView(Context context) : base(context)
        {
        }

        public float LeftValue
        {
            get { return left; }
            set { left = value; if (LeftValueChanged != null) LeftValueChanged(value); }
        }

        public float RightValue
        {
            get { return right; }
            set { right = value; if (RightValueChanged != null) RightValueChanged(value); }
        }

        public event ValueChangedEventHandler LeftValueChanged;

        public event ValueChangedEventHandler RightValueChanged;
    }
}
