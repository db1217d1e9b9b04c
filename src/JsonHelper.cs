using UnityEngine;

/// <summary>
/// Reads a JSON array at the top level, which JsonUtility cannot: the text is wrapped in an object
/// whose one field holds the array.
/// </summary>
public static class JsonHelper
{
    [System.Serializable]
    private class Wrapper<T>
    {
        public T[] Items;
    }

    /// <summary>
    /// Returns null when the text can't be read as an array of T.
    /// </summary>
    public static T[] FromJson<T>(string json)
    {
        try
        {
            Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>("{\"Items\":" + json + "}");
            return wrapper == null ? null : wrapper.Items;
        }
        catch (System.ArgumentException)
        {
            return null;
        }
    }
}
