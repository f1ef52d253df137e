/*
 * Provides two sets: HashSet3 stores each key as its own value so TryGet returns the stored
 * instance equal to a lookup key, and HashSet2 wraps a HashSet that Unity can serialize by copying
 * it to and from a key array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HashSet3<TKey> : Dictionary<TKey,TKey> {
    public bool Add(TKey a) {
        TKey c;
        // A duplicate returns false instead of letting the dictionary's Add throw.
        if (TryGetValue(a, out c))
            return false;
        base.Add(a, a);
        return true;
    }

    public bool TryGet(TKey t, out TKey c) {
        return base.TryGetValue(t, out c);
    }
}


[Serializable]
public class HashSet2<TKey> : ISerializationCallbackReceiver, IEnumerable<TKey>, IEnumerable {
    [SerializeField]
    private TKey[] m_keys;
    HashSet<TKey> hashSet = new HashSet<TKey>();

    public bool Contains(TKey t) {
        return hashSet.Contains(t);
    }

    public void OnAfterDeserialize() {
        if (m_keys != null) {
            // Rebuilds the set from the array, collapsing duplicates, then drops the array until
            // the next serialization.
            hashSet.Clear();
            int num = m_keys.Length;
            for (int i = 0; i < num; i++) {
                hashSet.Add(m_keys[i]);
            }
            m_keys = null;
        }
    }

    public void OnBeforeSerialize() {
        this.m_keys = new TKey[this.hashSet.Count];
        int num = 0;
        foreach (TKey current in hashSet) {
            this.m_keys[num] = current;
            num++;
        }
    }

    public void Clear() {
        this.hashSet.Clear();
    }

    public IEnumerator<TKey> GetEnumerator() {
        return this.hashSet.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() {
        return this.hashSet.GetEnumerator();
    }

    public bool Add(TKey item) {
        return this.hashSet.Add(item);
    }
}
