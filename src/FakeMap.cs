/*
 * Stores key-value pairs in two public lists kept in step, so index i of m_keys pairs with index i
 * of m_values, and every lookup is a linear scan using Equals. Put, Remove and Clear each change
 * both lists together to keep that pairing. KeyAt and ValueAt expose the pairing by position for
 * iteration. The XmlIgnore members are computed from the lists, so XmlSerializer writes only the
 * lists themselves.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Since Unity doesn't serialize dictionaries,
/// we created the class FakeMap to replicate
/// dictionary functionality
/// </summary>
public class FakeMap<T1, T2>
{
    public List<T1> m_keys;
    public List<T2> m_values;

    public FakeMap()
    {
        m_keys = new List<T1>();
        m_values = new List<T2>();
    }

    [XmlIgnore]
    public int Count
    {
        get { return m_keys.Count; }
    }

    [XmlIgnore]
    public bool Empty
    {
        get { return (m_keys.Count == 0); }
    }

    public void Clear()
    {
        m_keys.Clear();
        m_values.Clear();
    }

    /// <summary>
    /// Overwrites the value in place when the key is found and otherwise appends to both lists. For
    /// keys [a, b], Put(b, 5) sets m_values[1] and Put(c, 7) adds at index 2.
    /// </summary>
    public void Put(T1 key, T2 value)
    {
        // Check if key already exists.
        int index = 0;
        foreach (T1 storedKey in m_keys)
        {
            if (storedKey.Equals(key))
            {
                m_values[index] = value;
                return;
            }

            index++;
        }

        m_keys.Add(key);
        m_values.Add(value);
    }

    public void Remove(T1 key)
    {
        // Check if key already exists.
        int index = 0;
        int remove_key = -1;
        foreach (T1 storedKey in m_keys)
        {
            if (storedKey.Equals(key))
            {
                remove_key = index;
                break;
            }

            index++;
        }

        // Both lists lose the same index, so later pairs shift down together. A missing key leaves
        // the map unchanged.
        if (remove_key != -1)
        {
            m_keys.RemoveAt(remove_key);
            m_values.RemoveAt(remove_key);
        }        
    }

    public bool ContainsKey(T1 key)
    {
        // Check if key already exists.
        foreach (T1 value in m_keys)
        {
            if (value.Equals(key))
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
            int index = 0;

            foreach (T1 value in m_keys)
            {
                if (value.Equals(key))
                {
                    return m_values[index];
                }

                index++;
            }
            
            // A missing key logs a warning and yields default(T2), so callers cannot tell it apart
            // from a stored default.
            Debug.LogWarning("Out of range in FakeMap, returning default value.");
            return default(T2);
        }
    }

    public T1 KeyAt(int index)
    {
        return m_keys[index];
    }

    public T2 ValueAt(int index)
    {
        return m_values[index];
    }

    #region DEBUG FUNCTIONS
    [XmlIgnore]
    public T1[] DEBUG_KEYS
    {
        get { return m_keys.ToArray(); }
    }

    [XmlIgnore]
    public T2[] DEBUG_VALUES
    {
        get { return m_values.ToArray(); }
    }
    #endregion

}
