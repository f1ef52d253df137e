/*
 * Lazily computes a value and reuses it until SetDirty, a subscribed action, or a change of a
 * watched reference object marks it invalid; the implicit conversion reads through GetCached.
 */
using UnityEngine;

using System;

public class Cache<T> {
    public bool inited;
    T cached;
    bool valid;
    Func<T> _get;
    object refObj;
    Func<object> refFunc;

    public static implicit operator T(Cache<T> cache) {
        return cache.GetCached();
    }
    public void Setup(Func<T> Get, Func<object> RefFunc) {
        _get = Get;
        refFunc = RefFunc;
        refObj = RefFunc();
        inited = true;
    }

    /// <summary>
    /// ref lets += store the combined delegate back in the caller's field.
    /// </summary>
    public void Setup(Func<T> Get, ref Action act) {
        _get = Get;
        act += () => valid = false;
        inited = true;
    }

    public void Setup(Func<T> Get ) {
        _get = Get;
        inited = true;
    }

    public T GetCached() {
        if (refFunc != null) {
            // Reference comparison, since both sides are typed object.
            if (refObj != refFunc()) {
                valid = false;
                refObj = refFunc();
            }
        }
        if (!valid)
            cached = _get();
        valid = true;
        return cached;
    }

    public void SetDirty() {
        valid = false;
    }
}
