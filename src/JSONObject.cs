/*
 * Wraps one raw MiniJSON value (a Dictionary<string, object>, List<object>, string, number, bool
 * or null) held in _value and offers typed reads, keyed writes and serialization over it. Each
 * scalar getter checks the runtime type of _value and either converts it or falls back to a
 * default given by the caller. Keyed getters go through GetValue, which wraps the child without
 * copying it, so a write through a child wrapper changes the parent's underlying dictionary.
 * Writers act only when the wrapped value is a dictionary. The converters unwrap JSONObject lists
 * and dictionaries to raw objects before storing or serializing them.
 */
using System;
using System.Collections.Generic;

using Fabric.Internal.ThirdParty.MiniJSON;

#pragma warning disable 0108

/**
 * KISS JSONObject class to work with Unity
 *
 * Not very performat as it utilizes the .Net DOM like structure forced on it by MiniJSON
 * Should not really be used when serializing anything sizable as it would be to slow and
 * would create too much garbage. Though for smaller read/writes it's ok
 */
public class JSONObject
{
    /// <summary>
    /// The raw value this wrapper reads and writes. It is readonly, so a wrapper's kind (object,
    /// array, scalar, null) is fixed at construction, though a dictionary or list it points to can
    /// still be mutated.
    /// </summary>
    private readonly object _value;

    /// <summary>
    /// Starts as an empty JSON object so the SetValue overloads, which need a dictionary, work at
    /// once.
    /// </summary>
    public JSONObject()
    {
        _value = new Dictionary<string, object>();
    }

    public JSONObject(string jsonString)
    {
        // An empty string skips parsing and leaves _value null, so the result reports IsNull. A
        // null string throws when Length is read.
        if (jsonString.Length > 0)
        {
            _value = Json.Deserialize(jsonString);
        }
    }

    /// <summary>
    /// Keeps the caller's dictionary itself, so later changes on either side are seen by both.
    /// </summary>
    public JSONObject(Dictionary<string, object> values)
    {
        _value = values;
    }

    /// <summary>
    /// Unwraps each element to its RawValue. C# prefers the non-generic RawList over the generic
    /// overload for a List&lt;JSONObject&gt;, so that is the one called here.
    /// </summary>
    public JSONObject(List<JSONObject> values)
    {
        _value = RawList(values);
    }

    /// <summary>
    /// Copies the strings into a new List&lt;object&gt; so that IsArray, which tests for
    /// List&lt;object&gt;, is true.
    /// </summary>
    public JSONObject(List<string> values)
    {
        _value = RawList(values);
    }

    /// <summary>
    /// Stores any value as is. GetValue and the collection getters use this to wrap children
    /// without parsing.
    /// </summary>
    public JSONObject(object value)
    {
        _value = value;
    }

    public object RawValue
    {
        get { return _value; }
    }

    /// <summary>
    /// The cast to object selects the storing constructor instead of the parsing string one, so
    /// "abc" becomes a string value rather than being fed to Json.Deserialize.
    /// </summary>
    public static JSONObject FromStringValue(string value)
    {
        return new JSONObject((object)value);
    }

    #region Object Helper Methods

    /// <summary>
    /// Checks IsObject first, so a non-object yields an empty list without the warning
    /// GetDictionaryValue would log.
    /// </summary>
    public List<string> GetKeys()
    {
        if (!IsObject)
        {
            return new List<string>();
        }

        return new List<string>(GetDictionaryValue().Keys);
    }

    /// <summary>
    /// True even for a key whose value is null; HasValue excludes that case.
    /// </summary>
    public bool HasKey(string identifier)
    {
        if (!IsObject) return false;

        Dictionary<string, object> dict = (Dictionary<string, object>)_value;
        return dict.ContainsKey(identifier);
    }

    /// <summary>
    /// For {"a":null}, HasKey("a") is true but HasValue("a") is false. Each GetDictionaryValue call
    /// here rebuilds a full map of wrappers.
    /// </summary>
    public bool HasValue(string identifier)
    {
        if (!IsObject) return false;
        return GetDictionaryValue().ContainsKey(identifier) && GetDictionaryValue()[identifier] != null;
    }

    /// <summary>
    /// Silently ignores the call when not wrapping a dictionary; the typed overloads below log a
    /// warning first.
    /// </summary>
    public void SetValue(string identifier, object value)
    {
        if (!IsObject) return;

        Dictionary<string, object> dict = (Dictionary<string, object>)_value;
        dict[identifier] = value;
    }

    /// <summary>
    /// Stores the child's raw value, not the wrapper, so Serialize sees plain MiniJSON types.
    /// </summary>
    public void SetValue(string identifier, JSONObject json)
    {
        if (!IsObject)
        {
            UnityEngine.Debug.LogWarning("Trying to set member value on non-object JSONObject");
            return;
        }

        SetValue(identifier, json.RawValue);
    }

    public void SetValue(string identifier, List<JSONObject> jsonList)
    {
        if (!IsObject)
        {
            UnityEngine.Debug.LogWarning("Trying to set member value on non-object JSONObject");
            return;
        }

        SetValue(identifier, RawList(jsonList));
    }

    public void SetValue(string identifier, Dictionary<string, JSONObject> jsonDict)
    {
        if (!IsObject)
        {
            UnityEngine.Debug.LogWarning("Trying to set member value on non-object JSONObject");
            return;
        }

        SetValue(identifier, RawDictionary(jsonDict));
    }

    /// <summary>
    /// Copies each top-level key of jsonObject onto this one and overwrites keys that already
    /// exist. Nested dictionaries and lists are shared by reference, not cloned. A non-object
    /// source contributes no keys.
    /// </summary>
    public void AddValues(JSONObject jsonObject)
    {
        foreach (string key in jsonObject.GetKeys())
        {
            SetValue(key, jsonObject.GetValue(key));
        }
    }

    #endregion

    #region Type Helpers

    public bool IsArray
    {
        get { return _value is List<object>; }
    }

    public bool IsObject
    {
        get { return _value is Dictionary<string, object>; }
    }

    public bool IsNull
    {
        get { return _value == null; }
    }

    public bool IsString
    {
        get { return _value is string; }
    }

    #endregion

    #region Value Getters

    /// <summary>
    /// A missing key, or a wrapper that is not an object, gives a wrapper around null rather than
    /// null itself. Chained getters such as GetInt therefore fall back to their default.
    /// </summary>
    public JSONObject GetValue(string identifier)
    {
        if (IsObject)
        {
            var dict = (Dictionary<string, object>)_value;
            object outVal;
            if (dict.TryGetValue(identifier, out outVal))
            {
                return new JSONObject(outVal);
            }
        }

        return new JSONObject((object)null);
    }

    public bool GetBoolValue(bool defaultValue = false)
    {
        if (_value is bool)
        {
            return (bool)_value;
        }

        return defaultValue;
    }

    public bool GetBool(string identifier, bool defaultValue = false)
    {
        return GetValue(identifier).GetBoolValue(defaultValue);
    }

    /// <summary>
    /// Accepts int, long and uint. In the default unchecked context a long keeps only its low 32
    /// bits, so 4294967297 gives 1, and a uint above int.MaxValue turns negative.
    /// </summary>
    public int GetIntValue(int defaultValue = 0)
    {
        if (_value is int)
        {
            return (int)_value;
        }
        else if (_value is long)
        {
            return (int)(long)_value;
        }
        else if (_value is uint)
        {
            return (int)(uint)_value;
        }

        return defaultValue;
    }

    public int GetInt(string identifier, int defaultValue = 0)
    {
        return GetValue(identifier).GetIntValue(defaultValue);
    }

    /// <summary>
    /// Only an exact long matches; an int or double value returns the default.
    /// </summary>
    public long GetLongValue(long defaultValue = 0)
    {
        if (_value is long)
        {
            return (long)_value;
        }

        return defaultValue;
    }

    public long GetLong(string identifier, long defaultValue = 0)
    {
        return GetValue(identifier).GetLongValue(defaultValue);
    }

    /// <summary>
    /// Converts whole numbers as well as float and double, so a stored long 3 reads as 3f. A double
    /// outside the float range becomes infinity.
    /// </summary>
    public float GetFloatValue(float defaultValue = 0f)
    {
        if (_value is long)
        {
            return (long)_value;
        }
        else if (_value is int)
        {
            return (int)_value;
        }
        else if (_value is float)
        {
            return (float)_value;
        }
        else if (_value is double)
        {
            return (float)(double)_value;
        }

        return defaultValue;
    }

    public float GetFloat(string identifier, float defaultValue = 0f)
    {
        return GetValue(identifier).GetFloatValue(defaultValue);
    }

    /// <summary>
    /// Unlike GetFloatValue this accepts no integer type, so a stored long 3 returns the default,
    /// not 3.0.
    /// </summary>
    public double GetDoubleValue(double defaultValue = 0.0)
    {
        if (_value is double)
        {
            return (double)_value;
        }

        return defaultValue;
    }

    public double GetDouble(string identifier, double defaultValue = 0.0)
    {
        return GetValue(identifier).GetDoubleValue(defaultValue);
    }

    /// <summary>
    /// Returns the default for any non-string, numbers included, so 5 does not become "5".
    /// </summary>
    public string GetStringValue(string defaultString = "")
    {
        string s = _value as string;
        return s == null ? defaultString : s;
    }

    public string GetString(string identifier, string defaultValue = "")
    {
        return GetValue(identifier).GetStringValue(defaultValue);
    }

    /// <summary>
    /// Builds a fresh map of wrappers on every call. A non-object gives an empty map and logs a
    /// warning naming the actual type, or "empty" for null.
    /// </summary>
    public Dictionary<string, JSONObject> GetDictionaryValue()
    {
        Dictionary<string, object> dict = _value as Dictionary<string, object>;
        Dictionary<string, JSONObject> result = new Dictionary<string, JSONObject>();

        if (dict != null)
        {
            foreach (KeyValuePair<string, object> entry in dict)
            {
                result[entry.Key] = new JSONObject(entry.Value);
            }
        }
        else
        {
            UnityEngine.Debug.LogWarning("Trying to parse JSONObject as dictionary, but type is " + (_value != null ? _value.GetType().ToString() : "empty"));
        }

        return result;
    }

    public Dictionary<string, JSONObject> GetDictionary(string identifier)
    {
        return GetValue(identifier).GetDictionaryValue();
    }

    /// <summary>
    /// A non-list gives an empty list without any warning, unlike GetDictionaryValue.
    /// </summary>
    public List<JSONObject> GetListValue()
    {
        List<object> listValue = _value as List<object>;
        List<JSONObject> result = new List<JSONObject>();

        if (listValue != null)
        {
            foreach (object entry in listValue)
            {
                result.Add(new JSONObject(entry));
            }
        }
        else
        {
        }

        return result;
    }

    /// <summary>
    /// Parses each element's text form, so 2L and 2.5 give 2f and 2.5f. float.Parse uses the
    /// current culture, and a non-numeric element throws FormatException.
    /// </summary>
    public List<float> GetListFloat()
    {
        List<object> listValue = _value as List<object>;
        List<float> result = new List<float>();

        if (listValue != null)
        {
            foreach (object entry in listValue)
            {
                result.Add(float.Parse(entry.ToString()));
            }
        }
        else
        {
        }

        return result;
    }

    /// <summary>
    /// Takes the same route through int.Parse, so a fractional element such as 2.5 throws
    /// FormatException rather than being truncated.
    /// </summary>
    public List<int> GetListInt()
    {
        List<object> listValue = _value as List<object>;
        List<int> result = new List<int>();

        if (listValue != null)
        {
            foreach (object entry in listValue)
            {
                result.Add(int.Parse(entry.ToString()));
            }
        }
        else
        {
        }

        return result;
    }

    public List<JSONObject> GetList(string identifier)
    {
        return GetValue(identifier).GetListValue();
    }

    /// <summary>
    /// Returns null, not a wrapper around null, when the key is missing or its value is null.
    /// Otherwise it returns a wrapper that shares the stored value.
    /// </summary>
    public JSONObject GetJsonObject(string identifier)
    {
        if (!HasValue(identifier))
        {
            return null;
        }
        return GetDictionaryValue()[identifier];
    }
    #endregion

    #region Serialization

    /// <summary>
    /// Hands the raw value to MiniJSON. Data set through the typed SetValue overloads has already
    /// been unwrapped to raw values.
    /// </summary>
    public string Serialize()
    {
        return Json.Serialize(_value);
    }

    public override string ToString()
    {
        return Serialize();
    }

    public static string SerializeList(List<JSONObject> jsonList)
    {
        return Json.Serialize(RawList(jsonList));
    }

    /// <summary>
    /// Keeps only string elements, so ["a",1,"b"] yields ["a","b"]. Text that is not a JSON array
    /// logs a warning and returns an empty list.
    /// </summary>
    public static List<string> ParseList(string jsonString)
    {
        var rawList = Json.Deserialize(jsonString) as List<object>;
        if (rawList == null)
        {
            UnityEngine.Debug.LogWarning("Trying to parse json as list but json is " + jsonString);
            return new List<string>();
        }

        var list = new List<string>();
        foreach (object val in rawList)
        {
            string itemStr = val as string;
            if (itemStr != null)
            {
                list.Add(itemStr);
            }
        }

        return list;
    }
    #endregion

    #region Converters

    private static List<object> RawList(List<JSONObject> jsonList)
    {
        var rawList = new List<object>(jsonList.Count);
        foreach (JSONObject jsonVal in jsonList)
        {
            rawList.Add(jsonVal.RawValue);
        }

        return rawList;
    }

    /// <summary>
    /// Boxes each element as is, with no unwrapping; the List&lt;string&gt; constructor uses this
    /// overload.
    /// </summary>
    private static List<object> RawList<T>(List<T> jsonList)
    {
        var rawList = new List<object>(jsonList.Count);
        foreach (T jsonVal in jsonList)
        {
            rawList.Add(jsonVal);
        }

        return rawList;
    }

    /// <summary>
    /// Unwraps each JSONObject value into a new dictionary presized to the source count.
    /// </summary>
    private static Dictionary<string, object> RawDictionary(Dictionary<string, JSONObject> jsonDict)
    {
        var rawDict = new Dictionary<string, object>(jsonDict.Count);
        foreach (KeyValuePair<string, JSONObject> kvp in jsonDict)
        {
            rawDict[kvp.Key] = kvp.Value.RawValue;
        }

        return rawDict;
    }

    #endregion
}
