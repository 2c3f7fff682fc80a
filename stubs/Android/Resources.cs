// Stand-in for Android's resource system: the app's Resources/ folder (layouts, values, menus)
// read by the names of the app's Resource constants, as aapt would have compiled them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Views;

namespace Android.Content.Res
{
    /// <summary>The app's strings, arrays, colours and drawables, by their Resource constants.</summary>
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        Dictionary<string, XElement> values;

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        public Configuration Configuration { get; } = new Configuration();

        /// <summary>A file of the app's Resources/ folder (layout/, values/, menu/), which the app's assembly holds.</summary>
        internal static XDocument Load(string path)
        {
            var stream = Android.App.Phone.AppAssembly.GetManifestResourceStream("Resources/" + path);
            if (stream == null)
                throw new NotFoundException(path);
            using (stream)
                return XDocument.Load(stream);
        }

        /// <summary>The name of a constant of the app's Resource class, e.g. ("Layout", 2130903040).</summary>
        internal static string NameOfAny(int id)
        {
            foreach (var kind in new[] { "Drawable", "Color", "Layout", "String" })
                if (Constants(kind).Any(f => (int)f.GetValue(null) == id))
                    return NameOf(kind, id);
            return id.ToString();
        }

        internal static string NameOf(string kind, int id)
        {
            var field = Constants(kind).FirstOrDefault(f => (int)f.GetValue(null) == id);
            if (field == null)
                throw new NotFoundException(kind + " " + id);
            return field.Name;
        }

        internal static int IdOf(string kind, string name)
        {
            var field = Constants(kind).FirstOrDefault(f => f.Name == name);
            if (field == null)
                throw new NotFoundException(kind + " " + name);
            return (int)field.GetValue(null);
        }

        static IEnumerable<FieldInfo> Constants(string kind)
        {
            var resource = Android.App.Phone.AppAssembly.GetTypes().First(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
            var nested = resource.GetNestedType(kind);
            return nested == null ? Enumerable.Empty<FieldInfo>() : nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral);
        }

        /// <summary>The value elements of values/*.xml by "kind/name", e.g. "string/Ok".</summary>
        XElement Value(string kind, string name)
        {
            if (values == null)
            {
                var all = new Dictionary<string, XElement>();
                var files = Android.App.Phone.AppAssembly.GetManifestResourceNames().Where(n => n.Replace('\\', '/').StartsWith("Resources/values/"));
                foreach (var file in files)
                    foreach (var element in Load(file.Substring("Resources/".Length)).Root.Elements())
                        all[element.Name.LocalName + "/" + (string)element.Attribute("name")] = element;
                values = all;
            }
            XElement value;
            if (!values.TryGetValue(kind + "/" + name, out value))
                throw new NotFoundException(kind + " " + name);
            return value;
        }

        public string GetString(int id)
        {
            return Text(Value("string", NameOf("String", id)).Value);
        }

        public string[] GetStringArray(int id)
        {
            return Value("string-array", NameOf("Array", id)).Elements("item").Select(i => Text(Resolve(i.Value))).ToArray();
        }

        public Android.Graphics.Color GetColor(int id)
        {
            return Android.Graphics.Color.ParseColor(Value("color", NameOf("Color", id)).Value.Trim());
        }

        /// <summary>The activity's theme: the action bar is 96 pixels high.</summary>
        public class Theme : Java.Lang.Object
        {
            /// <summary>
            /// The requested attributes are ignored and the TypedArray returned gives 96 for any
            /// dimension, where Android reads each attribute from the theme.
            /// </summary>
            public TypedArray ObtainStyledAttributes(int[] attrs)
            {
                return new TypedArray();
            }
        }

        /// <summary>A drawable is known by its name alone.</summary>
        public Android.Graphics.Drawables.Drawable GetDrawable(int id)
        {
            return new Android.Graphics.Drawables.Drawable(NameOf("Drawable", id));
        }

        /// <summary>Reads "@string/x" as that string, and anything else as written.</summary>
        internal string Resolve(string text)
        {
            if (text != null && text.StartsWith("@string/"))
                return Text(Value("string", text.Substring(8)).Value);
            return text;
        }

        static string Text(string raw)
        {
            // Only the escapes \', \n and \" are undone; unlike Android's resource compiler, other
            // escapes and enclosing quotes are left as written and whitespace is not collapsed.
            return raw.Replace("\\'", "'").Replace("\\n", "\n").Replace("\\\"", "\"");
        }

        /// <summary>A layout's views, made from their element names and attributes.</summary>
        internal View Inflate(Context context, int layout)
        {
            return Make(context, Load("layout/" + NameOf("Layout", layout) + ".xml").Root);
        }

        /// <summary>
        /// Only android:id, text, src and visibility are applied; every other attribute, such as
        /// sizes and layout parameters, is ignored, unlike Android's inflater.
        /// </summary>
        View Make(Context context, XElement element)
        {
            var view = ViewFor(context, element);
            var id = (string)element.Attribute(AndroidNs + "id");
            if (id != null)
                view.Id = IdOf("Id", id.Substring(id.IndexOf('/') + 1));
            var text = (string)element.Attribute(AndroidNs + "text");
            if (text != null && view is Android.Widget.TextView textView)
                textView.Text = Resolve(text);
            var src = (string)element.Attribute(AndroidNs + "src");
            if (src != null && view is Android.Widget.ImageView image)
                image.Image = src.Substring(src.IndexOf('/') + 1);
            var visibility = (string)element.Attribute(AndroidNs + "visibility");
            if (visibility != null)
                view.Visibility = (ViewStates)Enum.Parse(typeof(ViewStates), visibility, true);
            if (view is ViewGroup group)
                foreach (var child in element.Elements())
                    group.AddView(Make(context, child));
            return view;
        }

        /// <summary>
        /// A widget by its element name (TextView, LinearLayout...), a class of the app by its
        /// full name, a fragment element by its android:name.
        /// </summary>
        static View ViewFor(Context context, XElement element)
        {
            var name = element.Name.LocalName;
            if (name == "fragment")
                return new Android.App.FragmentHolder(context, (string)element.Attribute(AndroidNs + "name"));
            var type = Type.GetType("Android.Widget." + name) ?? Type.GetType("Android.Views." + name)
                ?? typeof(View).Assembly.GetTypes().FirstOrDefault(t => t.FullName.Equals(name, StringComparison.OrdinalIgnoreCase))
                ?? Android.App.Phone.AppAssembly.GetTypes().FirstOrDefault(t => t.FullName.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (type == null)
                throw new InflateException("unknown view " + name);
            return (View)Activator.CreateInstance(type, context);
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base("Resource not found: " + message)
            {
            }
        }
    }

    public class TypedArray : Java.Lang.Object
    {
        public float GetDimension(int index, float defValue)
        {
            // Fixed at 96 whatever the index or defValue, unlike Android, which returns the
            // attribute's value or defValue when it is missing.
            return 96;
        }

        /// <summary>
        /// Does nothing here; Android returns the array to a shared pool and forbids its further
        /// use.
        /// </summary>
        public void Recycle()
        {
        }
    }

    public class InflateException : Exception
    {
        public InflateException(string message) : base(message)
        {
        }
    }

    public class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale { get; } = new Java.Util.Locale();
    }
}
