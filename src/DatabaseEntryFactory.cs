using UnityEngine;
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Reflection;

// This version of the factory overlays a map that associates the string names
// from the serialization of the subtypes of DatabaseEntry to the dynamically
// generated deserialization code for that particular subtype.
// Think of it like manually creating the equivalent "vtable" that a C++ compiler
// will create for virtual base classes (e.g. DatabaseEntry).

public class DatabaseEntryFactory
{
    public DatabaseEntryFactory() { }

    /// <summary>
    /// Only the executing assembly is scanned. DatabaseEntry subtypes defined elsewhere are not
    /// registered.
    /// </summary>
    public static Dictionary<string, DatabaseEntryFactoryDelegate> CreateTypeMap()
    {
        Dictionary<string, DatabaseEntryFactoryDelegate> map = new Dictionary<string, DatabaseEntryFactoryDelegate> ();

        Type baseType = typeof(DatabaseEntry);
        Assembly assembly = Assembly.GetExecutingAssembly ();
        foreach (Type type in assembly.GetTypes())
        {
            // Only work with sub-classes that aren't abstract.
            if (type.IsClass && !type.IsAbstract && type.IsSubclassOf(baseType))
            {
                // Get a printable representation of the type to use as the map's key.
                // we need to use a separate temp type variable to ensure that the
                // lambdas have unique instances.
                Type tempType = type;
                // The key is Type.ToString(), the namespace-qualified name. Create must receive
                // exactly that string.
                map.Add(type.ToString(), new DatabaseEntryFactoryDelegate((XmlReader reader) => {
                    XmlSerializer s2 = new XmlSerializer(tempType);
                    DatabaseEntry e2 = (DatabaseEntry)s2.Deserialize(reader);
                    return e2;
                }));
            }
        }

        return map;
    }

    // Database entry types are id'ed by their string name.
    // This dictionary associates a string name to a function that will create an instance of that type.
    private static Dictionary<string, DatabaseEntryFactoryDelegate> typeMap = CreateTypeMap();

    // We need a factory method so we can generate the right sub-type of DatabaseEntry when parsing.
    public static DatabaseEntry Create(string entryTypeName, XmlReader reader)
    {
        // A null name returns null silently. Only an unknown non-null name logs an error.
        if (entryTypeName == null)
        {
            return null;
        }

        DatabaseEntryFactoryDelegate creator;
        if (typeMap.TryGetValue(entryTypeName, out creator))
        {
            // The object has been fully parsed and we're at the closing tag, so turn control back to the parser.
            return creator(reader);
        }
        else
        {
            UnityEngine.Debug.LogError("Unknown Database Entry type: " + entryTypeName);
            return null;
        }
    }
}
