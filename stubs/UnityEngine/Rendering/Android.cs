// Stand-in for UnityEngine.AndroidJavaObject, AndroidJavaClass and AndroidJavaProxy: this is a desktop player, where
// no Java classes exist; calls do nothing and getters return default values (the scripts check
// Application.platform before reaching them).
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        readonly string className;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
        }

        public void Call(string methodName, params object[] args) { }

        /// <summary>
        /// Gives default(ReturnType), unlike Unity, which calls the named Java method through JNI.
        /// </summary>
        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return default(ReturnType);
        }

        public void CallStatic(string methodName, params object[] args) { }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            return default(ReturnType);
        }

        public FieldType Get<FieldType>(string fieldName)
        {
            return default(FieldType);
        }

        public void Set<FieldType>(string fieldName, FieldType val) { }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            return default(FieldType);
        }

        public void SetStatic<FieldType>(string fieldName, FieldType val) { }

        public IntPtr GetRawObject()
        {
            return IntPtr.Zero;
        }

        public override string ToString()
        {
            return className;
        }

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public class AndroidJavaProxy
    {
        public readonly AndroidJavaClass javaInterface;

        public AndroidJavaProxy(string javaInterface)
        {
            this.javaInterface = new AndroidJavaClass(javaInterface);
        }

        /// <summary>
        /// Gives null, unlike Unity, whose default looks up a matching C# method on the proxy by
        /// reflection.
        /// </summary>
        public virtual AndroidJavaObject Invoke(string methodName, object[] args)
        {
            return null;
        }
    }
}
