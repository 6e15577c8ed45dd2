// Stand-in for Unity's Android bridge (AndroidJavaObject / AndroidJavaClass): there is no Java side,
// so each call is logged with its arguments and answers the default value.
using System;
using System.Linq;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        protected readonly string className;

        public AndroidJavaObject(string className, params object[] args) { this.className = className; }

        public void CallStatic(string methodName, params object[] args)
        {
            Log(methodName, args);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            Log(methodName, args);
            return default(T);
        }

        private void Log(string methodName, object[] args)
        {
            Debug.Log("[Android] " + className + "." + methodName + "(" + string.Join(", ", args.Select(a => a == null ? "null" : a.ToString())) + ")");
        }

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
