/*
 * Stores named values in five separate dictionaries, one for each supported type: float, int,
 * string, bool and Color. The overload chosen by the compiler picks the dictionary. An int
 * argument lands in the int map and 1f in the float map. Because of this, a TryGetValue must ask
 * for the same type that was set. The same name can exist in several maps at once. ContainsValue
 * and RemoveValue look across all five maps.
 */
using System.Collections.Generic;
using UnityEngine;

public class GAPActorValues
{
    private Dictionary<string, float> _floatVals = new Dictionary<string, float>();
    private Dictionary<string, int> _intVals = new Dictionary<string, int>();
    private Dictionary<string, string> _stringVals = new Dictionary<string, string>();
    private Dictionary<string, bool> _boolVals = new Dictionary<string, bool>();
    private Dictionary<string, Color> _colorVals = new Dictionary<string, Color>();

    /// <summary>
    /// Overwrites any earlier value of the same type under this name; values of other types under
    /// the same name are kept.
    /// </summary>
    public void SetValue(string valueName, float val)
    {
        _floatVals[valueName] = val;
    }

    public void SetValue(string valueName, int val)
    {
        _intVals[valueName] = val;
    }

    public void SetValue(string valueName, string val)
    {
        _stringVals[valueName] = val;
    }

    public void SetValue(string valueName, bool val)
    {
        _boolVals[valueName] = val;
    }

    public void SetValue(string valueName, Color val)
    {
        _colorVals[valueName] = val;
    }

    /// <summary>
    /// Returns false and the type's default when the name was only stored under another type.
    /// </summary>
    public bool TryGetValue(string valueName, out float val)
    {
        return _floatVals.TryGetValue(valueName, out val);
    }

    public bool TryGetValue(string valueName, out int val)
    {
        return _intVals.TryGetValue(valueName, out val);
    }

    public bool TryGetValue(string valueName, out string val)
    {
        return _stringVals.TryGetValue(valueName, out val);
    }

    public bool TryGetValue(string valueName, out bool val)
    {
        return _boolVals.TryGetValue(valueName, out val);
    }

    public bool TryGetValue(string valueName, out Color val)
    {
        return _colorVals.TryGetValue(valueName, out val);
    }

    /// <summary>
    /// True if the name is present in any of the five maps, whatever its type.
    /// </summary>
    public bool ContainsValue(string valueName)
    {
        if (_floatVals.ContainsKey(valueName))
        {
            return true;
        }

        if (_intVals.ContainsKey(valueName))
        {
            return true;
        }

        if (_stringVals.ContainsKey(valueName))
        {
            return true;
        }

        if (_boolVals.ContainsKey(valueName))
        {
            return true;
        }

        if (_colorVals.ContainsKey(valueName))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Removes the name from every map that has it; a name present in none is ignored.
    /// </summary>
    public void RemoveValue(string valueName)
    {
        if (_floatVals.ContainsKey(valueName))
        {
            _floatVals.Remove(valueName);
        }

        if (_intVals.ContainsKey(valueName))
        {
            _intVals.Remove(valueName);
        }

        if (_stringVals.ContainsKey(valueName))
        {
            _stringVals.Remove(valueName);
        }

        if (_boolVals.ContainsKey(valueName))
        {
            _boolVals.Remove(valueName);
        }

        if (_colorVals.ContainsKey(valueName))
        {
            _colorVals.Remove(valueName);
        }
    }

}
