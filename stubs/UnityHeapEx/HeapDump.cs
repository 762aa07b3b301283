// Stand-in for the outside heap-dump tool behind the debug panel's memory buttons, which no
// package serves: it walks the objects reachable from the game types' static fields and writes
// their estimated sizes to a file under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using UnityEngine;

namespace UnityHeapEx
{
    public static class HeapDump
    {
        /// <summary>
        /// One element per type with static fields, one child per field with the bytes first
        /// reached from it (an object reached from two roots counts for the first only).
        /// </summary>
        public static string DumpToXml()
        {
            string path = Path.Combine(Application.persistentDataPath, "heapdump.xml");
            HeapWalker walker = new HeapWalker();
            using (XmlWriter writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true }))
            {
                writer.WriteStartElement("HeapDump");
                foreach (Type type in HeapWalker.RootTypes())
                {
                    writer.WriteStartElement("Type");
                    writer.WriteAttributeString("name", type.GetFormattedName());
                    foreach (FieldInfo field in HeapWalker.StaticFields(type))
                    {
                        writer.WriteStartElement("StaticField");
                        writer.WriteAttributeString("name", field.Name);
                        writer.WriteAttributeString("size", walker.MeasureStatic(field).ToString());
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteElementString("Total", walker.m_total.ToString());
                writer.WriteEndElement();
            }
            return path;
        }
    }

    public static class HeapStats
    {
        /// <summary>
        /// Object count and bytes per type, largest first.
        /// </summary>
        public static string DumpToTxt()
        {
            string path = Path.Combine(Application.persistentDataPath, "heapstats.txt");
            HeapWalker walker = new HeapWalker();
            foreach (Type type in HeapWalker.RootTypes())
            {
                foreach (FieldInfo field in HeapWalker.StaticFields(type))
                {
                    walker.MeasureStatic(field);
                }
            }
            using (StreamWriter writer = new StreamWriter(path))
            {
                writer.WriteLine("Total bytes: " + walker.m_total);
                foreach (var pair in walker.m_perType.OrderByDescending(p => p.Value[1]))
                {
                    writer.WriteLine(pair.Key.GetFormattedName() + "\t" + pair.Value[0] + "\t" + pair.Value[1]);
                }
            }
            return path;
        }
    }

    internal class HeapWalker
    {
        private const int HEADER = 16;
        private const int POINTER = 8;

        private readonly HashSet<object> m_seen = new HashSet<object>(ReferenceEqualityComparer.Instance);
        private readonly Stack<object> m_pending = new Stack<object>();
        public readonly Dictionary<Type, long[]> m_perType = new Dictionary<Type, long[]>();
        public long m_total;

        public static IEnumerable<Type> RootTypes()
        {
            return typeof(HeapWalker).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters && StaticFields(t).Any());
        }

        public static IEnumerable<FieldInfo> StaticFields(Type type)
        {
            return type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => !f.IsLiteral);
        }

        /// <summary>
        /// A type whose static initializer fails counts 0.
        /// </summary>
        public long MeasureStatic(FieldInfo field)
        {
            long before = m_total;
            try
            {
                object value = field.GetValue(null);
                if (value != null && value.GetType().IsValueType) m_total += FieldSize(value.GetType(), value);
                else Push(value);
                while (m_pending.Count > 0)
                {
                    object obj = m_pending.Pop();
                    long size = SizeOf(obj);
                    if (!m_perType.TryGetValue(obj.GetType(), out long[] entry)) m_perType[obj.GetType()] = entry = new long[2];
                    entry[0]++;
                    entry[1] += size;
                    m_total += size;
                }
            }
            catch (Exception)
            {
                m_pending.Clear();
            }
            return m_total - before;
        }

        private void Push(object obj)
        {
            if (obj != null && !obj.GetType().IsValueType && m_seen.Add(obj)) m_pending.Push(obj);
        }

        private long SizeOf(object obj)
        {
            if (obj is string s) return HEADER + 4 + 2 * s.Length;
            if (obj is Array array)
            {
                Type element = array.GetType().GetElementType();
                if (element.IsPrimitive || element.IsEnum || element.IsPointer) return HEADER + 8 + (long)array.Length * PrimitiveSize(element);
                long size = HEADER + 8 + (element.IsValueType ? 0 : (long)array.Length * POINTER);
                foreach (object item in array) size += FieldSize(element, item);
                return size;
            }
            return HEADER + FieldsSize(obj);
        }

        private long FieldsSize(object obj)
        {
            long size = 0;
            foreach (FieldInfo field in obj.GetType().EnumerateAllFields())
            {
                size += (field.FieldType.IsValueType ? 0 : POINTER) + FieldSize(field.FieldType, field.FieldType.IsPointer ? null : field.GetValue(obj));
            }
            return size;
        }

        private long FieldSize(Type type, object value)
        {
            if (type.IsPrimitive || type.IsEnum || type.IsPointer) return PrimitiveSize(type);
            if (!type.IsValueType)
            {
                Push(value);
                return 0;
            }
            return value == null ? 0 : FieldsSize(value);
        }

        private static int PrimitiveSize(Type type)
        {
            if (type.IsEnum) type = Enum.GetUnderlyingType(type);
            if (type == typeof(bool) || type == typeof(byte) || type == typeof(sbyte)) return 1;
            if (type == typeof(char) || type == typeof(short) || type == typeof(ushort)) return 2;
            if (type == typeof(int) || type == typeof(uint) || type == typeof(float)) return 4;
            return 8;
        }
    }
}
