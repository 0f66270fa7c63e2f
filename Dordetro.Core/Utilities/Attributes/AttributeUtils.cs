using System;
using Dordetro.Core.Attributes;
using System.Reflection;

namespace Dordetro.Core.Utilities.Attributes
{
    /// <summary>
    /// Helper methods to get attribute values from enums
    /// </summary>
    public static class AttributeUtils
    {
        /// <summary>
        /// The get string value from enum.
        /// </summary>
        /// <param name="t">
        /// The t.
        /// </param>
        /// <typeparam name="T">
        /// an Enum
        /// </typeparam>
        /// <returns>
        /// if Enum implements attribute String Value will return its value;
        /// otherwise it will return null.
        /// </returns>
        public static string GetStringValueFromEnum<T>(T t)
        {
            // Looks up the field named by the enum value's text; a combined flags value or an
            // undefined number has no such field and yields null.
            var field = t.GetType().GetRuntimeField(t.ToString());
            if (field != null)
            {
                var attributes = (StringValue[]) field.GetCustomAttributes(typeof(StringValue), false);

                // Returns the first attached label only, so a second StringValue on the same
                // member is ignored.
                foreach (StringValue val in attributes)
                {
                    if (val != null)
                    {
                        return val.Value;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The get enum value from string.
        /// </summary>
        /// <param name="str">
        /// The str.
        /// </param>
        /// <typeparam name="T">
        /// an Enum
        /// </typeparam>
        /// <returns>
        /// if the string exists as a StringValue Attribute on the enum will return that enum
        /// otherwise it will return default value for the enum which is usually the first enum type
        /// </returns>
        public static T GetEnumValueFromString<T>(string str)
        {
            // For a non-enum T, or when no label matches (including a null str against unlabelled
            // members), the result is default(T).
            if (typeof(T).GetTypeInfo().IsEnum)
            {
                foreach (object val in Enum.GetValues(typeof(T)))
                {
                    // Comparison is exact and case-sensitive; if two members share a label, the
                    // one listed first by Enum.GetValues wins.
                    if (GetStringValueFromEnum((T)val) == str)
                    {
                        return (T)val;
                    }
                }
            }
            return default(T);
        }
    }
}
