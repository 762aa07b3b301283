using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using GLib;

/// <summary>
/// Base for any data object that takes part in post-load reference caching.
/// </summary>
public abstract class DatabaseItem
{
    protected DatabaseItem() { }

    /// <summary>
    /// Gets called after the Database has been fully loaded.
    /// Searches through the loaded entries for uncached DatabaseEntryRefs and caches them.
    /// Recursively calls all the loaded entries' DatabaseItems OnPostLoad() method to cache their DatabaseEntryRef members and get themselves ready to use.
    /// </summary>
    protected virtual void OnPostLoad()
    {
        // Search the properies of this DatabaseEntry for 
        // DatabaseEntryRefs or DatabaseEntries, and make sure they are valid.
        System.Reflection.PropertyInfo[] properties = this.GetType().GetProperties();
        // Only public properties are walked; fields are never inspected.
        foreach (System.Reflection.PropertyInfo propertyInfo in properties)
        {
            System.Type pt = propertyInfo.PropertyType;
            // Direct references are cached eagerly so that bad IDs are logged at load time rather
            // than on first access.
            if (pt.IsGenericType && (pt.GetGenericTypeDefinition() == typeof(DatabaseEntryRef<>)))
            {
                object val = propertyInfo.GetValue(this, null);
                if (val != null)
                {
                    System.Reflection.MethodInfo method = pt.GetMethod("CacheEntry");
                    method.Invoke(val, null);
                }
            }
            else if (pt.IsArray)
            {
                // A null array fails the "as" cast and is skipped. Exceptions here are not caught,
                // unlike the List branch.
                object val = propertyInfo.GetValue(this, null);
                System.Collections.IEnumerable enumerable = val as System.Collections.IEnumerable;
                if (enumerable != null)
                {
                    foreach (object entry in enumerable)
                    {
                        if (entry.GetType().IsSubclassOf(typeof(DatabaseItem)))
                        {
                            ((DatabaseItem)entry).OnPostLoad();
                        }
                        else if (entry.GetType().IsGenericType && (entry.GetType().GetGenericTypeDefinition() == typeof(DatabaseEntryRef<>)))
                        {
                            System.Reflection.MethodInfo method = entry.GetType().GetMethod("CacheEntry");
                            method.Invoke(entry, null);
                        }
                    }
                }
            }
            else if (pt.IsGenericType && (pt.GetGenericTypeDefinition() == typeof(List<>)))
            {
                // An exception is logged as a warning and ends processing of this list only. The
                // remaining properties are still visited.
                try
                {
                    object val = propertyInfo.GetValue(this, null);
                    if (val != null)
                    {
                        System.Collections.IEnumerable list = (System.Collections.IEnumerable)val;
                        foreach (object entry in list)
                        {
                            Type entryType = entry.GetType();
                            if (entryType.IsSubclassOf(typeof(DatabaseItem)))
                            {
                                ((DatabaseItem)entry).OnPostLoad();
                            }
                            else if (entryType.IsGenericType && (entryType.GetGenericTypeDefinition() == typeof(DatabaseEntryRef<>)))
                            {
                                System.Reflection.MethodInfo method = entryType.GetMethod("CacheEntry");
                                method.Invoke(entry, null);
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    Debug.LogWarning("Database validation exception: " + e.Message);
                }
            }
            else if (pt.IsSubclassOf(typeof(DatabaseItem)))
            {
                // Nested items are processed recursively, reaching references held deeper in the
                // data.
                object val = propertyInfo.GetValue(this, null);
                if (val != null)
                {
                    ((DatabaseItem)val).OnPostLoad();
                }
            }

        }
    }

    /// <summary>
    /// Override DatabaseItems that have translated data should override to update the data from the LocalizationDatabase.
    /// </summary>
    public virtual void UpdateLocalizedData() { }
}

/// <summary>
/// Top-level database record with an ID. PostLoad must be called before the Database property is
/// set.
/// </summary>
public abstract class DatabaseEntry : DatabaseItem
{
    protected DatabaseEntry() { }

    /// <summary>
    /// The IDData class holds the data for the IDPrimaryKeyAttribute.
    /// </summary>
    [XmlIgnore]
    public ID DatabaseID { get; set; }

    /// <summary>
    /// After the Database that contains this Entry is fully loaded, the OnPostLoad() method is called, and the Database member is set.
    /// </summary>
    [XmlIgnore]
    public Database Database { get; private set; }

    /// <summary>
    /// XmlHelper class has special handling for an attribute name that ends with an underscore.  The serializer will
    /// strip all text up to the first underscore, and thus allowing us to create dummy attribute name to which we can map
    /// our getter/setter functions.  This allows us to work around the fact that the XmlSerializer doesn't allow us to 
    /// deserialize an unknown attribute name.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    [XmlAttribute("ID")]
    public string _DatabaseIDSurrogate
    {
        // Null or NoID is written as NoID's text, so the attribute always has a value.
        get { return ID.IsNullOrNoID(DatabaseID) ? ID.NoID.ToString() : DatabaseID.ToString(); }
        set { DatabaseID = ID.CreateID(value); }
    }

    /// <summary>
    /// Called after the Database that contains this Entry is fully loaded.  At this point the Databse member has
    /// been set and the entry can be used as needed (although it can always be safely used at run-time).
    /// </summary>
    /// <param name="db">Database.</param>
    public void PostLoad(Database db)
    {
        // Database is set before OnPostLoad so that overrides can already use it.
        this.Database = db;
        OnPostLoad();
    }
}

/// <summary>
/// Provides a lightweight wrapper around references to DatabaseEntries so that they can be used as properties
/// and also serialized into xml using a simple identifier (e.g. ID).
/// </summary>
/// <typeparam name="T">Type of the entry.</typeparam>
public class DatabaseEntryRef<T> where T : DatabaseEntry
{
    private ID m_id;
    private T m_cachedEntry;
    private bool m_entryHasBeenCached = false;

    /// <summary>
    /// Leaves m_id null, so the shared Empty instance is invalid and its Entry is null.
    /// </summary>
    private DatabaseEntryRef() {}

    public DatabaseEntryRef(T value)
    {
        // value must not be null, because its DatabaseID is read immediately.
        m_id = value.DatabaseID;
        m_cachedEntry = value;
        m_entryHasBeenCached = true;
    }
    
    /// <summary>
    /// Gets the empty reference.
    /// </summary>
    /// <value>The empty reference.</value>
    public static DatabaseEntryRef<T> Empty { get { return sm_empty; } }
    
    /// <summary>
    /// Gets a value indicating whether this instance is valid.
    /// A DatabaseEntryRef is considered valid if its ID reference is valid.
    /// </summary>
    /// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
    public bool IsValid { get { return !ID.IsNullOrNoID(m_id); } }
    
    /// <summary>
    /// Returns the actual DatabaseEntry that this Reference references.
    /// This is the major point of this class: implicit type conversion between the DatabaseEntry this Reference is for, and the underlying m_id.
    /// </summary>
    /// <value>The entry.</value>
    public T Entry
    {
        get
        {
            // The lookup runs at most once. A failed lookup caches null and is not retried.
            if (!m_entryHasBeenCached)
            {
                CacheEntry();
                m_entryHasBeenCached = true;
            }

            return m_cachedEntry;
        }
    }
    
    /// <summary>
    /// Gets the m_id value as a string.
    /// </summary>
    /// <value>The string ID.</value>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    [XmlText]
    public string XmlID
    {
        get { return ID.IsNullOrNoID(m_id) ? ID.NoID.ToString() : m_id.ToString(); }
        // Setting the ID does not clear the cache flag, so an entry cached earlier stays in place.
        set { m_id = ID.CreateID(value); }
    }

    /// <summary>
    /// Caches the entry (which avoids future hash table lookups).
    /// </summary>
    public void CacheEntry()
    {
        // The flag is set first, so a failed lookup is not repeated on every Entry access.
        m_entryHasBeenCached = true;
        if (ID.IsNullOrNoID(m_id))
        {
            m_cachedEntry = null;
            return;
        }

        // Resolves through the global Database.Instance, not through any entry's Database
        // property.
        m_cachedEntry = Database.Instance.GetEntry<T>(m_id);
        if (m_cachedEntry == null)
        {
            UnityEngine.Debug.LogError ("Invalid Database Entry ID: " + m_id);
        }
    }
    
    /// <summary>
    /// Easy method for converting back to an ID.
    /// </summary>
    /// <returns>The to ID.</returns>
    /// <param name="entryRef">Entry reference.</param>
    public static implicit operator ID(DatabaseEntryRef<T> entryRef)
    {
        // A null reference throws NullReferenceException here, as does the conversion to T.
        return entryRef.m_id;
    }

    /// <summary>
    /// This turns the DatabaseEntryRef into an actual object of type T, saving you from having to call Entry on it.
    /// </summary>
    /// <param name="entryRef">Entry reference.</param>
    public static implicit operator T(DatabaseEntryRef<T> entryRef)
    {
        return entryRef.Entry;
    }

    /// <summary>
    /// Debugging method to print out this reference.
    /// </summary>
    /// <returns>a string which represents the object.</returns>
    public override string ToString()
    {
        return "DatabaseEntryRef --> " + m_id;
    }

    /// <summary>
    /// A single instance per T, returned to every caller of Empty.
    /// </summary>
    private static readonly DatabaseEntryRef<T> sm_empty = new DatabaseEntryRef<T> ();
}

/// <summary>
/// All database entries, per type in load order and keyed by ID. Add-ons are read on top of the base data.
/// </summary>
public class Database
{
    public enum CharacterTypeEnum : uint
    {
        Patient = (uint)Solrelix.LopitalTypes.CharacterPatient
    }

    private static readonly Database sm_instance = new Database();
    private readonly Dictionary<Type, DatabaseTable> m_tables = new Dictionary<Type, DatabaseTable>();

    public static Database Instance { get { return sm_instance; } }

    public bool Loaded { get; private set; }

    /// <summary>
    /// Reads every XML file of the folder; each child of a file's root element is one entry named after its class.
    /// Nothing is stored unless all files read, so a broken add-on leaves the data as it was. An add-on's entry
    /// replaces the one with its ID; in the base data an ID may appear only once.
    /// </summary>
    public void ReadFiles(string folder, bool isAddon)
    {
        List<DatabaseEntry> entries = new List<DatabaseEntry>();
        string[] files = Directory.GetFiles(folder, "*.xml");
        Array.Sort(files, StringComparer.Ordinal);
        foreach (string file in files)
        {
            try
            {
                using (XmlReader reader = XmlReader.Create(file))
                {
                    reader.MoveToContent();
                    if (reader.IsEmptyElement)
                    {
                        continue;
                    }
                    reader.Read();
                    while (reader.MoveToContent() == XmlNodeType.Element)
                    {
                        string typeName = reader.LocalName;
                        DatabaseEntry entry = DatabaseEntryFactory.Create(typeName, reader);
                        if (entry == null)
                        {
                            throw new Exception("Unknown Database Entry type: " + typeName);
                        }
                        entries.Add(entry);
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(file + ": " + e.Message + (e.InnerException != null ? " " + e.InnerException.Message : ""), e);
            }
        }

        // The title screen reads the base data again on each visit: it replaces what was loaded.
        if (!isAddon)
        {
            m_tables.Clear();
        }
        foreach (DatabaseEntry entry in entries)
        {
            DatabaseTable table;
            if (!m_tables.TryGetValue(entry.GetType(), out table))
            {
                table = new DatabaseTable();
                m_tables.Add(entry.GetType(), table);
            }
            ID id = entry.DatabaseID ?? ID.NoID;
            if (isAddon)
            {
                table[id] = entry;
            }
            else
            {
                table.Add(id, entry);
            }
        }

        foreach (DatabaseTable table in m_tables.Values)
        {
            foreach (DatabaseEntry entry in table.Values)
            {
                entry.PostLoad(this);
            }
        }
        Loaded = true;
    }

    public T GetEntry<T>(string id) where T : DatabaseEntry
    {
        return GetEntry<T>(ID.CreateID(id));
    }

    public T GetEntry<T>(ID id) where T : DatabaseEntry
    {
        DatabaseTable table;
        DatabaseEntry entry;
        if (id != null && m_tables.TryGetValue(typeof(T), out table) && table.TryGetValue(id, out entry))
        {
            return (T)entry;
        }
        return null;
    }

    /// <summary>
    /// In load order: an entry replaced by an add-on keeps its place.
    /// </summary>
    public T[] GetEntries<T>() where T : DatabaseEntry
    {
        DatabaseTable table;
        return m_tables.TryGetValue(typeof(T), out table) ? table.Values.Cast<T>().ToArray() : new T[0];
    }

    public void UpdateLocalizedData()
    {
        foreach (DatabaseTable table in m_tables.Values)
        {
            foreach (DatabaseEntry entry in table.Values)
            {
                entry.UpdateLocalizedData();
            }
        }
    }
}
