// Stand-in for UnityEngine's Android JNI bridge (AndroidJavaObject/Class, AndroidJNI, jvalue): compile-only, as on a
// WindowsPlayer there is no Java VM; creating a Java object throws and the JNI calls return defaults.
using System;

namespace UnityEngine
{
    public struct jvalue
    {
        public IntPtr l;
    }

    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args)
        {
            throw new NotSupportedException("AndroidJavaObject: no Java VM on this platform (" + className + ")");
        }

        public IntPtr GetRawClass() { return IntPtr.Zero; }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public static class AndroidJNI
    {
        public static IntPtr GetStaticMethodID(IntPtr clazz, string name, string sig) { return IntPtr.Zero; }
        public static IntPtr GetMethodID(IntPtr clazz, string name, string sig) { return IntPtr.Zero; }
        public static IntPtr GetObjectClass(IntPtr obj) { return IntPtr.Zero; }
        public static IntPtr CallStaticObjectMethod(IntPtr clazz, IntPtr methodID, jvalue[] args) { return IntPtr.Zero; }
        public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args) { return IntPtr.Zero; }
        public static string GetStringUTFChars(IntPtr str) { return null; }
        public static void DeleteLocalRef(IntPtr obj) { }
    }
}
