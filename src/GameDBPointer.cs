using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// A pointer is a serializable reference to
/// class that inherits from the Database Entry
/// class (eg. GameDBMount, GameDBSkill, etc).
/// </summary>
/// <typeparam name="T">Must be a type that inherits from DatabaseEntry.</typeparam>
public struct GameDBPointer<T> : IXmlSerializable where T : DatabaseEntry
{
    /// <summary>
    /// Only m_id goes to XML; the cache fields start unset after reading and are filled on first
    /// Entry access.
    /// </summary>
    public ID m_id;
    /// <summary>
    /// As a struct, each copy keeps its own cache, so a lookup through a copy doesn't fill the
    /// original's cache.
    /// </summary>
    private T m_cachedEntry;
    private bool m_entryHasBeenCached;

    public GameDBPointer(T entry)
    {
        // A null entry gives an ID.NoID pointer already marked cached, so Entry returns null
        // without a database lookup.
        if (entry == null)
        {
            m_cachedEntry = null;
            m_id = ID.NoID;
            m_entryHasBeenCached = true;
        }
        else
        {
            m_cachedEntry = entry;
            m_id = m_cachedEntry.DatabaseID;
            m_entryHasBeenCached = true;
        }
    }

    public bool IsValid
    {
        get { return !ID.IsNullOrNoID(m_id); }
    }

    public T Entry
    {
        get 
        {
            if (!m_entryHasBeenCached)
            {
                CacheEntry();
                m_entryHasBeenCached = true;
            }

            return m_cachedEntry;
        }
    }

    public static implicit operator GameDBPointer<T>(T entry)
    {
        return new GameDBPointer<T>(entry);
    }

    /// <summary>
    /// Any two invalid pointers compare equal, whether their id is null or NoID.
    /// </summary>
    public static bool operator ==(GameDBPointer<T> v1, GameDBPointer<T> v2)
    {
        if (!v1.IsValid && !v2.IsValid)
        {
            return true;
        }
        return v1.m_id == v2.m_id;
    }

    public static bool operator !=(GameDBPointer<T> v1, GameDBPointer<T> v2)
    {
        if (!v1.IsValid && !v2.IsValid)
        {
            return false;
        }
        return v1.m_id != v2.m_id;
    }

    /// <summary>
    /// NOTE: This checks if the ID is valid and has been
    /// deleted. If the ID is not valid, this won't work.
    /// </summary>
    public bool IsDeleted
    {
        get { return Database.Instance.GetEntry<T>(m_id) == null; }
    }

    public void CacheEntry()
    {
        // The flag is set before the lookup, so after the exception below, later Entry reads
        // return the old cached value without retrying.
        m_entryHasBeenCached = true;
        if (ID.IsNullOrNoID(m_id))
        {
            m_cachedEntry = null;
            return;
        }

        m_cachedEntry = Database.Instance.GetEntry<T>(m_id);

        if (m_cachedEntry == null)
        {
            // An id that is set but missing from the database throws rather than caching null.
            throw new Exception("Invalid Database Entry ID: " + m_id);
        }
    }

    public XmlSchema GetSchema()
    {
        return null;
    }

    public void WriteXml(XmlWriter writer)
    {
        writer.WriteStartElement("GameDBPointer");
        // A null id is written as an empty ID attribute.
        writer.WriteAttributeString("ID", m_id == null ? string.Empty : m_id.ToString());
        writer.WriteEndElement();
    }

    public void ReadXml(XmlReader reader)
    {
        // WriteXml nests its own GameDBPointer element, so reading first moves down to it before
        // taking the ID attribute.
        int depth = reader.Depth;
        reader.ReadToDescendant("GameDBPointer");
        m_id = ID.CreateID(reader.GetAttribute("ID"));
        // XmlSerializer reads on after this element, so its end tag is consumed here.
        while (reader.Depth > depth) reader.Read();
        reader.Read();
    }

    public bool Equals(GameDBPointer<T> other)
    {
        return object.Equals(m_id, other.m_id);
    }

    public override bool Equals(object obj)
    {
        if (ReferenceEquals(null, obj))
        {
            return false;
        }
        return obj is GameDBPointer<T> && Equals((GameDBPointer<T>)obj);
    }

    /// <summary>
    /// Hashes only m_id, the same field Equals compares.
    /// </summary>
    public override int GetHashCode()
    {
        int hashCode = m_id != null ? m_id.GetHashCode() : 0;
        return hashCode;
    }

    public override string ToString()
    {
        return "->" + m_id;
    }
}
