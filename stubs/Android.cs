// Stand-in for Unity's Android bridge (AndroidJavaClass, AndroidJavaObject) and the device behind
// it, for the calls that the snapshot makes. External storage is the folder named by
// EXTERNAL_STORAGE, else "external" beside persistentDataPath. A class or method that it does not
// know throws, as the bridge does.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        static readonly string[] Known = { "com.unity3d.player.UnityPlayer", "android.net.Uri", "android.os.Environment", "android.content.Intent" };
        protected readonly string className;
        readonly object[] values;

        public AndroidJavaObject(string className, params object[] args) : this(className, args, true) { }

        internal AndroidJavaObject(string className, object[] values, bool fromScript)
        {
            if (fromScript && !Known.Contains(className)) throw new Exception("java.lang.ClassNotFoundException: " + className);
            this.className = className;
            this.values = values;
        }

        public T Call<T>(string methodName, params object[] args)
        {
            // Only getAbsolutePath on a File answers. Calls on the Uri from parse, such as
            // toString, throw here, though they exist on a device.
            if (className == "java.io.File" && methodName == "getAbsolutePath") return (T)values[0];
            throw new Exception("java.lang.NoSuchMethodError: " + className + "." + methodName);
        }

        public void Call(string methodName, params object[] args)
        {
            if (className != "android.app.Activity" || methodName != "sendBroadcast" || !(args[0] is AndroidJavaObject intent))
                throw new Exception("java.lang.NoSuchMethodError: " + className + "." + methodName);
            // The intent's action and its Uri string are only logged; no receiver gets the
            // broadcast, as one would on a device.
            Debug.Log("Android: broadcast " + intent.values[0] + " " + ((AndroidJavaObject)intent.values[1]).values[0]);
        }

        internal static AndroidJavaObject Make(string className, params object[] values)
        {
            return new AndroidJavaObject(className, values, false);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, new object[0], true) { }

        public T GetStatic<T>(string fieldName)
        {
            if (className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity") return (T)(object)Make("android.app.Activity");
            throw new Exception("java.lang.NoSuchFieldError: " + className + "." + fieldName);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            if (className == "android.net.Uri" && methodName == "parse") return (T)(object)Make("android.net.Uri", args[0]);
            if (className == "android.os.Environment" && methodName == "getExternalStorageDirectory") {
                string path = Environment.GetEnvironmentVariable("EXTERNAL_STORAGE");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetDirectoryName(Application.persistentDataPath), "external");
                return (T)(object)Make("java.io.File", path);
            }
            throw new Exception("java.lang.NoSuchMethodError: " + className + "." + methodName);
        }
    }
}
