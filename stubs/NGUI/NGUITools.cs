// Stand-in for NGUI's helpers: NGUITools, NGUIMath, Localization and BetterList<T>.
using System;
using UnityEngine;

public static class NGUITools
{
    public static void SetActive(GameObject go, bool state)
    {
        if (go) go.SetActive(state);
    }

    public static bool GetActive(GameObject go)
    {
        return go && go.activeInHierarchy;
    }

    // Looks on the object itself first, then up its parents.
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (!go) return null;
        for (var t = go.transform; t != null; t = t.parent)
        {
            var comp = t.GetComponent<T>();
            if (comp) return comp;
        }
        return null;
    }

    public static void SetLayer(GameObject go, int layer)
    {
        go.layer = layer;
        var t = go.transform;
        for (int i = 0; i < t.childCount; ++i)
            SetLayer(t.GetChild(i).gameObject, layer);
    }
}

public static class NGUIMath
{
    // Moves from toward to by a share that depends on strength and elapsed time, not on the frame rate.
    public static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime)
    {
        if (deltaTime > 1f) deltaTime = 1f;
        float k = 1f - (float)Math.Exp(-strength * deltaTime);
        return Vector3.Lerp(from, to, k);
    }
}

public static class Localization
{
    public static string language = "Chinese";
}

// NGUI's list with a public buffer and size, read by index.
public class BetterList<T>
{
    public T[] buffer = new T[8];
    public int size;

    public T this[int i]
    {
        get { return buffer[i]; }
        set { buffer[i] = value; }
    }

    public void Add(T item)
    {
        if (size == buffer.Length) Array.Resize(ref buffer, size * 2);
        buffer[size++] = item;
    }
}
