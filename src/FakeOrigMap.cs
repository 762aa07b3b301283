/*
 * Keeps each key and its value together in one FakeMapPair object inside a single list, with
 * lookups done as a linear scan by Equals. Put, Remove, ContainsKey and the read-only indexer all
 * scan m_data in order and act on the first pair whose key matches.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Built to replicate Dictionary, because Unity can't serialize Dictionaries.
/// </summary>
public class FakeOrigMap<T1, T2>
{
    public List<FakeMapPair> m_data;

    public FakeOrigMap()
    {
        m_data = new List<FakeMapPair>();
    }

    [XmlIgnore]
    public int Count
    {
        get { return m_data.Count; }
    }

    [XmlIgnore]
    public bool Empty
    {
        get { return (m_data.Count == 0); }
    }

    public void Put(T1 key, T2 value)
    {
        // Check if key already exists.
        foreach (FakeMapPair data in m_data)
        {
            if (data.m_key.Equals(key))
            {
                // Assigning through the loop variable works because FakeMapPair is a class, so
                // this changes the stored pair rather than a copy.
                data.m_value = value;
                return;
            }
        }

        m_data.Add(new FakeMapPair() { m_key = key, m_value = value });
    }

    public void Remove(T1 key)
    {
        // Check if key already exists.
        FakeMapPair removeData = null;
        foreach (FakeMapPair data in m_data)
        {
            if (data.m_key.Equals(key))
            {
                removeData = data;
                break;
            }
        }

        if (removeData != null)
        {
            // Removal happens after the loop, because changing m_data while foreach enumerates it
            // would throw.
            m_data.Remove(removeData);
        }
    }

    public bool ContainsKey(T1 key)
    {
        // Check if key already exists.
        foreach (FakeMapPair data in m_data)
        {
            if (data.m_key.Equals(key))
            {
                return true;
            }
        }

        return false;
    }

    public T2 this[T1 key]
    {
        get
        {
            foreach (FakeMapPair data in m_data)
            {
                if (data.m_key.Equals(key))
                {
                    return data.m_value;
                }
            }

            // Unlike FakeMap, a missing key returns default(T2) without logging.
            return default(T2);
        }
    }

    public class FakeMapPair
    {
        public T1 m_key;
        public T2 m_value;
    }
}
