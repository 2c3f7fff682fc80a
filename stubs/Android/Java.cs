// Stand-in for the Java runtime classes that Xamarin.Android exposes (Java.Lang, Java.IO,
// Java.Util): only what the app calls.
using System;

namespace Java.Lang
{
    /// <summary>The base of the platform's objects; a string or a number can stand where one is asked.</summary>
    public class Object : IDisposable
    {
        public Object()
        {
        }

        /// <summary>A string stands where an object is asked, as the binding allows.</summary>
        public static implicit operator Object(string value)
        {
            return value == null ? null : new String(value);
        }

        /// <summary>One instance a type, so classes compare as Java's do.</summary>
        public Class Class
        {
            get
            {
                lock (Classes)
                {
                    Class c;
                    if (!Classes.TryGetValue(GetType(), out c))
                        Classes[GetType()] = c = new Class(GetType());
                    return c;
                }
            }
        }

        static readonly System.Collections.Generic.Dictionary<Type, Class> Classes = new System.Collections.Generic.Dictionary<Type, Class>();

        public virtual void Dispose()
        {
        }
    }

    public sealed class String : Object
    {
        readonly string value;

        public String(string value)
        {
            this.value = value;
        }

        public override string ToString()
        {
            return value;
        }
    }

    public sealed class Integer : Object
    {
        readonly int value;

        public Integer(int value)
        {
            this.value = value;
        }

        public static implicit operator Integer(int value)
        {
            return new Integer(value);
        }

        public static explicit operator int(Integer value)
        {
            return value.value;
        }
    }

    public class Class
    {
        readonly Type type;

        internal Class(Type type)
        {
            this.type = type;
        }

        internal Type Type { get { return type; } }

        /// <summary>The stand-in's classes have no hidden fields: asking for one throws, as Java does for a missing one.</summary>
        public Reflect.Field GetDeclaredField(string name)
        {
            throw new NoSuchFieldException(type.Name + "." + name);
        }
    }

    public class NoSuchFieldException : System.Exception
    {
        public NoSuchFieldException(string message) : base(message)
        {
        }
    }

    public interface ICharSequence
    {
    }

    public static class Math
    {
        public const double Pi = System.Math.PI;

        public static double Sin(double a) { return System.Math.Sin(a); }

        public static double Cos(double a) { return System.Math.Cos(a); }

        public static int Round(float a) { return (int)System.Math.Floor(a + 0.5f); }
    }
}

namespace Java.Lang.Reflect
{
    public class Field : Java.Lang.Object
    {
        public bool Accessible { get; set; }

        public void SetBoolean(Java.Lang.Object obj, bool value)
        {
        }
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
    }
}

namespace Java.IO
{
    /// <summary>A path on the disk.</summary>
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public File(File parent, string name) : this(System.IO.Path.Combine(parent.Path, name))
        {
        }

        public string Path { get; private set; }

        public bool Exists()
        {
            return System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);
        }

        public bool Mkdirs()
        {
            System.IO.Directory.CreateDirectory(Path);
            return true;
        }
    }
}

namespace Java.Text
{
    /// <summary>The app imports this namespace and calls nothing in it.</summary>
    static class Namespace
    {
    }
}
