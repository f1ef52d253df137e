/*
 * Small standalone helpers on arrays, sequences, vectors and game objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Extensions {
    public static T Random<T>(this T[] array) {
        // Range's upper bound is exclusive, so every index can be drawn; an empty array gives
        // index 0 and throws.
        return array[UnityEngine.Random.Range(0, array.Length)];
    }
    /// <summary>
    /// The item with the lowest key; default when empty.
    /// </summary>
    public static T SelectMin<T>(this IEnumerable<T> source, Func<T, float> key) {
        T min = default;
        float minKey = float.PositiveInfinity;
        bool any = false;
        foreach (var item in source) {
            var k = key(item);
            // Testing !any lets the first item win even when its key is infinite or NaN; on equal
            // keys the earlier item stays.
            if (!any || k < minKey) {
                min = item;
                minKey = k;
                any = true;
            }
        }
        return min;
    }
    /// <summary>
    /// The first item of each key, in order.
    /// </summary>
    public static IEnumerable<T> Distinct<T, K>(this IEnumerable<T> source, Func<T, K> key) {
        var seen = new HashSet<K>();
        foreach (var item in source)
            if (seen.Add(key(item)))
                yield return item;
    }
    public static Vector3 Abs(this Vector3 v) {
        return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
    }
    public static T GetOrAddComponent<T>(this GameObject go) where T : Component {
        var c = go.GetComponent<T>();
        // Uses UnityEngine.Object's truth test rather than a plain null check.
        return c ? c : go.AddComponent<T>();
    }
}
