// Stand-in for Android.Runtime, Android.OS and Android.Util: the binding's plumbing, bundles,
// the storage folders and display metrics. Only what the app calls.
using System;
using System.Collections.Generic;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer,
        TransferLocalRef
    }

    public static class ResourceIdManager
    {
        /// <summary>Resource ids are constants here; there is nothing to update.</summary>
        public static void UpdateIdValues()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.OS
{
    /// <summary>Saved state handed to OnCreate.</summary>
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values;

        internal Bundle(Dictionary<string, object> values)
        {
            this.values = values;
        }

        public string GetString(string key)
        {
            object value;
            return values.TryGetValue(key, out value) ? value as string : null;
        }
    }

    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";

        /// <summary>The phone's shared storage is a folder beside the backend's data.</summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            return new Java.IO.File(System.IO.Path.Combine(Android.App.Application.DataRoot, "storage", type));
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 2;

        public int WidthPixels { get; set; } = 720;
    }
}
