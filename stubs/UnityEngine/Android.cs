// Stand-in for the Unity engine (host program): AndroidJavaObject/Class/Proxy with no device — calls are logged and answer defaults (a few host facts excepted).
using System;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public partial class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    /// <summary>
    /// No Java VM: the constructor works, Call/CallStatic/Get/GetStatic log the call and answer a
    /// default (0, false, null string, empty array; a placeholder AndroidJavaObject for object
    /// results so chains like GetStatic&lt;AndroidJavaObject&gt;("currentActivity").Call(...) don't throw).
    /// Host facts answered: android.os.StatFs block size/available blocks (free disk of the path),
    /// android.os.Build$VERSION.SDK_INT (28). Tests may set Answer to reply to other calls.
    /// </summary>
    public partial class AndroidJavaObject : IDisposable
    {
        /// <summary>Optional hook: (className, member, args, resultType) → answer; return null to fall back to the defaults.</summary>
        public static Func<string, string, object[], Type, object> Answer;

        /// <summary>Log each call with Debug.Log (default true; env UNITY_LOG_ANDROID=0 turns it off).</summary>
        public static bool LogCalls = Environment.GetEnvironmentVariable("UNITY_LOG_ANDROID") != "0";

        protected readonly string m_className;
        readonly object[] m_ctorArgs;

        public AndroidJavaObject(string className, params object[] args)
        {
            m_className = className ?? "";
            m_ctorArgs = args ?? new object[0];
            Trace("new", args);
        }

        internal AndroidJavaObject(string className, bool quiet) { m_className = className ?? ""; m_ctorArgs = new object[0]; }

        public string ClassName { get { return m_className; } }

        void Trace(string member, object[] args)
        {
            if (LogCalls) Debug.Log("AndroidJava (no device): " + m_className + "." + member + "(" + string.Join(", ", args ?? new object[0]) + ")");
        }

        object Reply(string member, object[] args, Type t)
        {
            Trace(member, args);
            if (Answer != null)
            {
                var a = Answer(m_className, member, args, t);
                if (a != null) return a;
            }
            if (m_className == "android.os.StatFs" && (member == "getBlockSize" || member == "getAvailableBlocks" || member == "getAvailableBytes" || member == "getBlockSizeLong" || member == "getAvailableBlocksLong"))
            {
                long free = 1L << 32;
                try { free = new DriveInfo(Path.GetFullPath(m_ctorArgs.Length > 0 ? m_ctorArgs[0] as string ?? "/" : "/")).AvailableFreeSpace; } catch (Exception) { }
                long v = member.StartsWith("getBlockSize") ? 4096 : member == "getAvailableBytes" ? free : Math.Min(free / 4096, int.MaxValue);
                return Convert.ChangeType(v, t);
            }
            if (m_className == "android.os.Build$VERSION" && member == "SDK_INT" && t == typeof(int)) return 28;
            return Default(t, member);
        }

        static object Default(Type t, string member)
        {
            if (t == null || t == typeof(void)) return null;
            if (typeof(AndroidJavaObject).IsAssignableFrom(t))
                return t == typeof(AndroidJavaClass) ? new AndroidJavaClass(member, true) : new AndroidJavaObject(member, true);
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            return t.IsValueType ? Activator.CreateInstance(t) : null;
        }

        public void Call(string methodName, params object[] args) { Reply(methodName, args, typeof(void)); }
        public T Call<T>(string methodName, params object[] args) { return (T)Reply(methodName, args, typeof(T)); }
        public void CallStatic(string methodName, params object[] args) { Reply(methodName, args, typeof(void)); }
        public T CallStatic<T>(string methodName, params object[] args) { return (T)Reply(methodName, args, typeof(T)); }
        public T Get<T>(string fieldName) { return (T)Reply(fieldName, null, typeof(T)); }
        public void Set<T>(string fieldName, T val) { Trace("set " + fieldName, new object[] { val }); }
        public T GetStatic<T>(string fieldName) { return (T)Reply(fieldName, null, typeof(T)); }
        public void SetStatic<T>(string fieldName, T val) { Trace("set " + fieldName, new object[] { val }); }
        public IntPtr GetRawObject() { return IntPtr.Zero; }
        public IntPtr GetRawClass() { return IntPtr.Zero; }
        public void Dispose() { }
        public override string ToString() { return "AndroidJavaObject(" + m_className + ")"; }
    }

    public partial class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, true) { }
        internal AndroidJavaClass(string className, bool quiet) : base(className, true) { }
    }

    /// <summary>A C# object standing for a Java interface; Invoke calls the method of that name by reflection.</summary>
    public partial class AndroidJavaProxy
    {
        public readonly AndroidJavaClass javaInterface;

        public AndroidJavaProxy(string javaInterface) { this.javaInterface = new AndroidJavaClass(javaInterface); }
        public AndroidJavaProxy(AndroidJavaClass javaInterface) { this.javaInterface = javaInterface; }

        public virtual AndroidJavaObject Invoke(string methodName, object[] args)
        {
            args = args ?? new object[0];
            foreach (var m in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (m.Name == methodName && m.GetParameters().Length == args.Length)
                {
                    var r = m.Invoke(this, args);
                    return r as AndroidJavaObject;
                }
            throw new Exception("No such proxy method: " + GetType().Name + "." + methodName);
        }

        public virtual AndroidJavaObject Invoke(string methodName, AndroidJavaObject[] javaArgs) { return Invoke(methodName, (object[])javaArgs); }
        public virtual bool equals(AndroidJavaObject obj) { return false; }
        public virtual int hashCode() { return GetHashCode(); }
        public virtual string toString() { return ToString(); }
    }
}
