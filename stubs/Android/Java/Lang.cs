// Stands in for the Android device/platform: the Java.Lang base types (Object, Throwable, exceptions) of the Android runtime.
namespace Java.Lang
{
    public class Object
    {
        public Object()
        {
        }

        // Wraps a managed array as a Java array object, as the runtime does when it hands one to Java.
        public static Object FromArray<T>(T[] value)
        {
            return new JavaArray<T>(value);
        }
    }

    sealed class JavaArray<T> : Object
    {
        public JavaArray(T[] items)
        {
            Items = items;
        }

        public T[] Items { get; }
    }

    public class Throwable : System.Exception
    {
        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }
    }

    public class Exception : Throwable
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException()
        {
        }

        public RuntimeException(string message) : base(message)
        {
        }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message)
        {
        }
    }
}
