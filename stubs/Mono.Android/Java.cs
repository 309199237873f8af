// Stand-in for Mono.Android's Java.* types that DALVINOR.MAP.Droid uses: Java objects are plain .NET objects here.
using System;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object()
        {
        }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
        }

        public IntPtr Handle => IntPtr.Zero;

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public static implicit operator Object(Object[] value) => new JavaArray(value);

        class JavaArray : Object
        {
            public JavaArray(Object[] items) => Items = items;

            public Object[] Items { get; }
        }
    }

    public interface ICharSequence
    {
    }

    public sealed class String : Object, ICharSequence
    {
        readonly string _value;

        public String(string value) => _value = value;

        public override string ToString() => _value;
    }

    public class Throwable : Exception
    {
        public Throwable(string message, Exception inner = null) : base(message, inner)
        {
        }

        public static Throwable FromException(Exception e) => e as Throwable ?? new Throwable(e.Message, e);
    }

    public class RuntimeException : Throwable
    {
        public RuntimeException(string message = null) : base(message)
        {
        }
    }

    public class ClassCastException : RuntimeException
    {
        public ClassCastException(string message = null) : base(message)
        {
        }
    }

    public static class Math
    {
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) => Path = path;

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
    }
}

namespace Java.Interop
{
    /// <summary>Exports a method to Java under a name (the web views' script bridge).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name) => Name = name;

        public string Name { get; }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }

    /// <summary>Resource ids are built into the app here, so there is nothing to update.</summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}
