using System;
using System.Collections.Generic;
using System.Reflection;

namespace GaltaVik {
    /// <summary>
    /// EnumHelper offers helper methods to assist developers with enum types.
    /// </summary>
    public class EnumHelper {
        /// <summary>
        /// Returns a string array of the provided Enum type's fields.
        /// </summary>
        /// <param name="type">The type of Enum object to reflect.</param>
        public static string[] GetNames(Type type) {
            // For an enum, the public static fields are exactly its named members, so the instance
            // field that holds the underlying value is left out.
            FieldInfo[] fieldInfo = type.GetFields(BindingFlags.Static | BindingFlags.Public);

            string[] names = new string[fieldInfo.Length];

            for (int i = 0; i < fieldInfo.Length; i++) {
                names[i] = fieldInfo[i].Name;
            }

            return names;
        }

        /// <summary>
        /// Returns the actual values of a provided Enum type's fields.
        /// </summary>
        /// <param name="enumeration">A value of the Enum type to reflect.</param>
        public static IEnumerable<Enum> GetValues(Enum enumeration) {
            List<Enum> enumList = new List<Enum>();

            foreach (FieldInfo fieldInfo in enumeration.GetType().GetFields(BindingFlags.Static | BindingFlags.Public)) {
                // The fields are static, so the instance passed to GetValue does not affect the
                // value read.
                enumList.Add((Enum)fieldInfo.GetValue(enumeration));
            }

            return enumList;
        }

        /// <summary>
        /// Returns a Enum type's name associated by index. The index corresponds to the item
        /// that was added into the Enum.
        /// </summary>
        /// <param name="type">The type of Enum object to reflect.</param>
        /// <param name="index">The index of Enum item to return.</param>
        public static string GetName(Type type, int index) {
            FieldInfo[] fieldInfo = type.GetFields(BindingFlags.Static | BindingFlags.Public);

            // The index is a position in the reflected field array, not the member's numeric
            // value. An index outside that array throws.
            return fieldInfo[index].Name;
        }
    }
}
