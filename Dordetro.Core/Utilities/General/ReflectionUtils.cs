using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace Dordetro.Core.Utilities.General
{
    public static class ReflectionUtils
    {
        /// <summary>
        /// Deep clone.
        /// </summary>
        /// <returns>The clone.</returns>
        /// <param name="source">Source.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static T Clone<T>(this T source)
        {
            // Round-trips through DataContractSerializer using typeof(T), not the runtime type.
            // Only members that serializer handles are copied.
            var serializer = new DataContractSerializer(typeof(T));
            using (var memoryStream = new MemoryStream())
            {
                serializer.WriteObject(memoryStream, source);
                memoryStream.Seek(0, SeekOrigin.Begin);
                return (T)serializer.ReadObject(memoryStream);
            }
        }

        /// <summary>
        /// True for null and for whitespace-only strings. Any non-string object returns false.
        /// </summary>
        public static bool IsNullOrWhitespace(object obj)
        {
            if (obj == null)
                return true;

            return obj.GetType().Equals(typeof(String)) && String.IsNullOrWhiteSpace((String)obj);
        }

        /// <summary>
        /// Executes the non static method by name.
        /// </summary>
        /// <param name="executable">Executable.</param>
        /// <param name="methodName">Method name.</param>
        /// <param name="parameters">Parameters.</param>
        public static void ExecuteNonStaticMethodByName(object executable, string methodName, params object[] parameters)
        {
            // Every method with that name is invoked, overloads included. If nothing matches,
            // nothing happens. Wrong arguments make Invoke throw.
            foreach (MethodInfo method in executable.GetType().GetRuntimeMethods())
            {
                if (method.Name.Equals(methodName))
                {
                    method.Invoke(executable, parameters);
                }
            }
        }

        /// <summary>
        /// Executes the static method by name.
        /// </summary>
        /// <param name="type">Type.</param>
        /// <param name="methodName">Method name.</param>
        /// <param name="parameters">Parameters.</param>
        public static void ExecuteStaticMethodByName(Type type, string methodName, params object[] parameters)
        {
            // Invoked with a null target, so a matching instance method makes Invoke throw.
            foreach (MethodInfo method in type.GetRuntimeMethods())
            {
                if (method.Name.Equals(methodName))
                {
                    method.Invoke(null, parameters);
                }
            }
        }

        /// <summary>
        /// Gets the field of an object.
        /// </summary>
        /// <returns>The field.</returns>
        /// <param name="executable">Executable.</param>
        /// <param name="fieldName">Field name.</param>
        /// <typeparam name="T">The type parameter.</typeparam>
        public static T GetField<T>(object executable, string fieldName)
        {
            // Returns the first field with that name, or default(T) when none exists. The cast
            // throws if the field's value is not a T.
            foreach (FieldInfo field in executable.GetType().GetRuntimeFields())
            {
                if (field.Name.Equals(fieldName))
                {
                    return (T)field.GetValue(executable);
                }
            }

            return default(T);
        }
    }
}
