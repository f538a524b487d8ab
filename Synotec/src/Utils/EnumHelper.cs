namespace Synotec.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Contains helper methods related to the enum datatype.
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// Gets all values contained within an enum.
        /// </summary>
        /// <typeparam name="T">The enum to read the values for.</typeparam>
        /// <returns>The values contained within the specified enum.</returns>
        /// <exception cref="ArgumentException">Thrown when the supplied type is not an enum.</exception>
        public static T[] GetValues<T>()
        {
            // T is not bound to Enum, so this runtime check is the only guard.
            var enumType = typeof(T);

            // Ensure that we are dealing with an enum only  
            if (enumType.IsEnum == false)
            {
                throw new ArgumentException("Type '" + enumType.Name + "' is not an enum");
            }

            List<T> values = new List<T>();

            // GetFields also returns the enum's hidden instance field value__; IsLiteral keeps
            // only the named constants.
            var fields = from field in enumType.GetFields()
                         where field.IsLiteral
                         select field;

            foreach (var field in fields)
            {
                // The fields are static, so the argument is ignored; any object, or null, would
                // work.
                var value = field.GetValue(enumType);
                // Aliased names give duplicate values, e.g. A = 1 and B = 1 give two entries.
                values.Add((T)value);
            }

            // The order follows reflection's field order, not value order, so sort the result if
            // order matters.
            return values.ToArray();
        }

        /// <summary>
        /// Gets all values contained within an enum.
        /// </summary>
        /// <param name="enumType">The enum to read the values for.</param>
        /// <returns>The values contained within the specified enum.</returns>
        /// <exception cref="ArgumentException">Thrown when the supplied type is not an enum.</exception>
        public static object[] GetValues(Type enumType)
        {
            // Ensure that we are dealing with an enum only  
            if (enumType.IsEnum == false)
            {
                // A null enumType throws NullReferenceException here, not ArgumentException.
                throw new ArgumentException("Type '" + enumType.Name + "' is not an enum");
            }

            List<object> values = new List<object>();

            var fields = from field in enumType.GetFields()
                         where field.IsLiteral
                         select field;

            foreach (var field in fields)
            {
                var value = field.GetValue(enumType);
                // The values are boxed enum values, not their numbers, so cast before comparing to
                // ints.
                values.Add(value);
            }

            return values.ToArray();
        }
    }
}
