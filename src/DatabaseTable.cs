using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// Enables treating of a Dictionary as a direct member of another objects
/// (e.g. a Database of objects of the same type).
/// </summary>
internal class DatabaseTable : Dictionary<ID, DatabaseEntry>
{
    /// <summary>
    /// Keys are ID values, so lookups depend on ID's own equality and hashing.
    /// </summary>
    public DatabaseTable() { }
}
