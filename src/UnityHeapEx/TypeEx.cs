using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Linq.Expressions;

namespace UnityHeapEx
{
    /// <summary>
    /// Extension methods for System.Type.
    /// </summary>
    public static class TypeEx
    {
        /// <summary>
        /// Enumerates over all the FieldInfos for a class.
        /// </summary>
        /// <param name="type">System.Type object.</param>
        /// <returns>IEnumerable of the FieldInfos for the given System.Type.</returns>
        public static IEnumerable<FieldInfo> EnumerateAllFields(this Type type)
        {
            //explicitly walk up the stack to get inherited fields.
            Type baseType = type.BaseType;
            // Base-class fields are yielded first, so the order runs from the root class down.
            // GetFields on the derived type alone does not return private fields declared in a
            // base class, so the walk up the hierarchy is needed.
            if (baseType != null)
            {
                foreach (var field in baseType.EnumerateAllFields())
                {
                    yield return field;
                }
            }

            foreach (var field in type.GetFields
                (BindingFlags.Instance |
                 BindingFlags.Public |
                 BindingFlags.NonPublic |
                 BindingFlags.DeclaredOnly))
            {
                yield return field;
            }
        }

        /// <summary>
        /// Gets a formatted class name for Unity plugin HeapShot viewer.
        /// </summary>
        /// <param name="type">The type for which we want the formatted name.</param>
        /// <returns>Formatted string.</returns>
        public static string GetFormattedName(this Type type)
        {
            string formattedName = type.Name;

            // Angle brackets in the raw name are turned into parentheses for the viewer.
            formattedName = formattedName.Replace("<", "(").Replace(">", ")");

            // Open generic types get no argument list because their arguments are unbound. For
            // example, a closed List<int> becomes "List`1(Int32)".
            if (type.IsGenericType && !type.ContainsGenericParameters)
            {
                formattedName += "(" +
                    string.Join(", ",
                                type.GetGenericArguments()
                                    .Select(t => t.GetFormattedName()).ToArray()) + ")";
            }

            // Nested types are prefixed recursively with their declaring types, giving names such
            // as "Outer.Inner".
            if (type.IsNested)
            {
                formattedName = type.DeclaringType.GetFormattedName() + "." + formattedName;
            }

            return formattedName;
        }
    }
}
