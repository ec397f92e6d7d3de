// Stand-in for Unity's UnityEngine.AndroidJavaObject and AndroidJavaClass (engine not available here):
// a device stand-in that answers the few calls the game makes (current activity, application context,
// runOnUiThread, which runs the runnable at once, Toast.makeText(...).show(), moveTaskToBack) and prints one
// log line for each action.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        private readonly object m_Value;

        public AndroidJavaObject(string className, params object[] args)
        {
            ClassName = className;
            m_Value = className == "java.lang.String" && args != null && args.Length > 0 ? args[0] : null;
        }

        internal string ClassName { get; }

        public T Call<T>(string methodName, params object[] args) => (T)Answer(this, methodName, args, typeof(T));
        public void Call(string methodName, params object[] args) => Answer(this, methodName, args, typeof(void));
        public T CallStatic<T>(string methodName, params object[] args) => (T)Answer(this, methodName, args, typeof(T));
        public T GetStatic<T>(string fieldName) => (T)Answer(this, fieldName, null, typeof(T));

        /// <summary>
        /// This does nothing, while Unity's Dispose releases the Java object reference.
        /// </summary>
        public void Dispose() { }

        public override string ToString() => m_Value != null ? m_Value.ToString() : ClassName;

        private static object Answer(AndroidJavaObject target, string member, object[] args, Type result)
        {
            string call = target.ClassName + "." + member;
            switch (call)
            {
                case "com.unity3d.player.UnityPlayer.currentActivity":
                    return new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity");
                case "com.unity3d.player.UnityPlayerActivity.getApplicationContext":
                    return new AndroidJavaObject("android.app.Application");
                case "com.unity3d.player.UnityPlayerActivity.runOnUiThread":
                    ((AndroidJavaRunnable)args[0])();
                    return null;
                case "android.widget.Toast.LENGTH_SHORT":
                    return 0;
                case "android.widget.Toast.LENGTH_LONG":
                    return 1;
                case "android.widget.Toast.makeText":
                    return new Toast(args != null && args.Length > 1 ? Convert.ToString(args[1]) : "");
                case "android.widget.Toast.show":
                    Debug.Log("[Android] Toast: " + ((Toast)target).Text);
                    return null;
                case "com.unity3d.player.UnityPlayerActivity.moveTaskToBack":
                    Debug.Log("[Android] moveTaskToBack: the app goes to the background");
                    return true;
            }
            // A call not matched above only logs and returns the result type's default (0, false
            // or null), where Unity throws an AndroidJavaException for a missing Java member.
            Debug.Log("[Android] " + call + " is not available on this device stand-in");
            return result.IsValueType && result != typeof(void) ? Activator.CreateInstance(result) : null;
        }

        private sealed class Toast : AndroidJavaObject
        {
            public Toast(string text) : base("android.widget.Toast") { Text = text; }
            public string Text { get; }
        }
    }

    public delegate void AndroidJavaRunnable();

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
