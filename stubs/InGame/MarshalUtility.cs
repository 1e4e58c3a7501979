// Stands in for the Nimble SDK bridge's marshalling helpers (MarshalUtility): copying native arrays,
// string lists and string maps into managed values and back, and turning parsed JSON into a
// dictionary. Compiled into the game assembly because it takes the game's SimpleJSON types.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using SimpleJSON;

public static class MarshalUtility
{
    private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Turns a JSON object into a dictionary: objects become dictionaries, arrays lists, numbers
    /// doubles, booleans bools, strings strings, null null.
    /// </summary>
    public static Dictionary<string, object> ConvertJsonToDictionary(JSONClass json)
    {
        return (Dictionary<string, object>)ConvertJsonValue(json);
    }

    private static object ConvertJsonValue(JSONNode node)
    {
        if (node == null)
        {
            return null;
        }
        switch (node.Tag)
        {
            case JSONNodeType.Object:
                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                foreach (KeyValuePair<string, JSONNode> pair in (JSONObject)node)
                {
                    dictionary[pair.Key] = ConvertJsonValue(pair.Value);
                }
                return dictionary;
            case JSONNodeType.Array:
                List<object> list = new List<object>();
                foreach (JSONNode child in node.Children)
                {
                    list.Add(ConvertJsonValue(child));
                }
                return list;
            case JSONNodeType.Number:
                return node.AsDouble;
            case JSONNodeType.Boolean:
                return node.AsBool;
            default:
                return node.Value;
        }
    }

    /// <summary>
    /// Copies count elements from a native array: value types element by element, handle types
    /// (SafeHandle wrappers) from an array of pointers, each wrapped with its IntPtr constructor.
    /// </summary>
    public static T[] ConvertPtrToArray<T>(int count, IntPtr array)
    {
        T[] result = new T[count > 0 ? count : 0];
        if (array == IntPtr.Zero)
        {
            return new T[0];
        }
        if (typeof(T).IsValueType)
        {
            int size = Marshal.SizeOf(typeof(T));
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (T)Marshal.PtrToStructure(new IntPtr(array.ToInt64() + (long)i * size), typeof(T));
            }
        }
        else
        {
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = Wrap<T>(Marshal.ReadIntPtr(array, i * IntPtr.Size));
            }
        }
        return result;
    }

    /// <summary>Copies a native array of pointers that ends with a zero pointer, converting each.</summary>
    public static T[] ConvertPtrToArray<T>(IntPtr array, Func<IntPtr, T> convert)
    {
        List<T> result = new List<T>();
        if (array == IntPtr.Zero)
        {
            return result.ToArray();
        }
        for (int i = 0; ; i++)
        {
            IntPtr element = Marshal.ReadIntPtr(array, i * IntPtr.Size);
            if (element == IntPtr.Zero)
            {
                break;
            }
            result.Add(convert(element));
        }
        return result.ToArray();
    }

    /// <summary>Copies a native array of UTF-8 strings that ends with a zero pointer.</summary>
    public static string[] ConvertPtrToArray(IntPtr array)
    {
        return ConvertPtrToArray<string>(array, Marshal.PtrToStringUTF8);
    }

    /// <summary>A native array of UTF-8 strings ending with a zero pointer; free it with DisposeStringArrayPtr.</summary>
    public static IntPtr ConvertArrayToPtr(IList<string> strings)
    {
        int count = strings != null ? strings.Count : 0;
        IntPtr array = Marshal.AllocHGlobal((count + 1) * IntPtr.Size);
        for (int i = 0; i < count; i++)
        {
            Marshal.WriteIntPtr(array, i * IntPtr.Size, Marshal.StringToCoTaskMemUTF8(strings[i]));
        }
        Marshal.WriteIntPtr(array, count * IntPtr.Size, IntPtr.Zero);
        return array;
    }

    public static void DisposeStringArrayPtr(IntPtr array)
    {
        if (array == IntPtr.Zero)
        {
            return;
        }
        for (int i = 0; ; i++)
        {
            IntPtr element = Marshal.ReadIntPtr(array, i * IntPtr.Size);
            if (element == IntPtr.Zero)
            {
                break;
            }
            Marshal.FreeCoTaskMem(element);
        }
        Marshal.FreeHGlobal(array);
    }

    /// <summary>
    /// A native string map: a zero-terminated array of pointers alternating key and value.
    /// Free it with DisposeMapPtr.
    /// </summary>
    public static IntPtr ConvertDictionaryToPtr(Dictionary<string, string> dictionary)
    {
        List<string> flat = new List<string>();
        if (dictionary != null)
        {
            foreach (KeyValuePair<string, string> pair in dictionary)
            {
                flat.Add(pair.Key);
                flat.Add(pair.Value ?? string.Empty);
            }
        }
        return ConvertArrayToPtr(flat);
    }

    public static void DisposeMapPtr(IntPtr map)
    {
        DisposeStringArrayPtr(map);
    }

    /// <summary>Reads a native string map in the ConvertDictionaryToPtr layout.</summary>
    public static Dictionary<string, string> ConvertPtrToDictionary(IntPtr map)
    {
        Dictionary<string, string> result = new Dictionary<string, string>();
        string[] flat = ConvertPtrToArray(map);
        for (int i = 0; i + 1 < flat.Length; i += 2)
        {
            result[flat[i]] = flat[i + 1];
        }
        return result;
    }

    /// <summary>Seconds since 1970-01-01 UTC.</summary>
    public static double DateTimeToUnixTimeStamp(DateTime dateTime)
    {
        return (dateTime.ToUniversalTime() - UnixEpoch).TotalSeconds;
    }

    private static T Wrap<T>(IntPtr handle)
    {
        ConstructorInfo ctor = typeof(T).GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(IntPtr) }, null);
        if (ctor == null)
        {
            throw new InvalidOperationException(typeof(T).Name + " has no IntPtr constructor");
        }
        return (T)ctor.Invoke(new object[] { handle });
    }
}
