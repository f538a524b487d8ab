/*
 * Reflects over a type once and keeps a name-to-PropertyInfo map for it in a static cache; every
 * query, from the delegate filters to GetValue and SetValue, goes through GetAllProperties, so all
 * of them see the same property set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Synotec.Mobile.UI
{
    internal static class VPropertyManager
    {
        public static Dictionary<string, PropertyInfo> GetAllProperties(Type type)
        {
            if (!_typeMap.ContainsKey(type))
            {
                var dict = new Dictionary<string, PropertyInfo>();
                // Only public instance properties without index parameters and with a public
                // setter are kept, since GetSetMethod() without arguments ignores non-public
                // setters.
                var props = type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                    .Where(p => !p.GetIndexParameters().Any() && p.GetSetMethod() != null);

                foreach ( var prop in props )
                {
                    dict.Add(prop.Name, prop);
                }

                _typeMap.Add(type, dict);
            }

            return _typeMap[type];
        }
        
        /// <summary>
        /// Keeps properties whose declared type is ofType or derives from or implements it.
        /// </summary>
        public static IEnumerable<PropertyInfo> GetPropertiesOfType(object instance, Type ofType)
        {
            return GetAllProperties(instance.GetType())
                .Where(p => p.Value.PropertyType != null
                        && ofType.IsAssignableFrom(p.Value.PropertyType)).Select(p => p.Value);
        }

        public static IEnumerable<PropertyInfo> GetNonDelegateProperties(this object instance)
        {
            Type delegateType = typeof(MulticastDelegate);
            return GetAllProperties(instance.GetType())
                .Where(p => p.Value.PropertyType != null
                        && !delegateType.IsAssignableFrom(p.Value.PropertyType)).Select(p => p.Value);
        }

        public static IEnumerable<PropertyInfo> GetDelegateProperties(object instance)
        {
            Type delegateType = typeof(MulticastDelegate);
            return GetAllProperties(instance.GetType())
                .Where(p => p.Value.PropertyType != null
                        && delegateType.IsAssignableFrom(p.Value.PropertyType)).Select(p => p.Value);
        }

        /// <summary>
        /// Matches by name suffix and current value, so it calls each delegate property's getter on
        /// the instance.
        /// </summary>
        public static IEnumerable<PropertyInfo> GetPopulatedFnProperties(this object instance)
        {
            return GetDelegateProperties(instance)
                .Where(p => p.Name.EndsWith("Fn") && p.GetValue(instance) != null);
        }

        public static IEnumerable<string> GetAllPropertyNames(object instance)
        {
            return GetAllProperties(instance.GetType()).Keys;
        }

        /// <summary>
        /// An unknown name, or one left out by GetAllProperties such as a get-only property, throws
        /// KeyNotFoundException; SetValue behaves the same.
        /// </summary>
        public static object GetValue(object instance, string propertyName)
        {
            var typeMap = GetAllProperties(instance.GetType());
            return typeMap[propertyName].GetValue(instance, null);
        }

        public static void SetValue(object instance, string propertyName, object value)
        {
            var typeMap = GetAllProperties(instance.GetType());
            typeMap[propertyName].SetValue(instance, value, null);
        }

        /// <summary>
        /// Keyed by runtime type, so each subclass gets its own entry; entries are never removed.
        /// </summary>
        static Dictionary<Type, Dictionary<string, PropertyInfo>> _typeMap
            = new Dictionary<Type, Dictionary<string, PropertyInfo>>();
    }
}
