/*
 * Finds and caches, for each type, the public instance properties that bindings may read or write,
 * and gets or sets them by name through reflection. A property qualifies if it is IsReadOnly,
 * IsVisible or IsValid, or if BindingUtils.ParseTarget maps its name to a target other than None.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Synotec.Mobile.Utils;
using Synotec.Mobile.UI;

namespace Synotec.Mobile.Presenters
{
    public static class PropertyManager
    {
        public const string IS_READONLY = "IsReadOnly";
        public const string IS_VISIBLE = "IsVisible";
        public const string IS_VALID = "IsValid";

        private static Dictionary<Type, Dictionary<string, PropertyInfo>> _typeMap
            = new Dictionary<Type, Dictionary<string, PropertyInfo>>();

        /// <summary>
        /// The map for a type is built on its first request and reused for every later call.
        /// </summary>
        public static Dictionary<string, PropertyInfo> GetBindProperties(Type type)
        {
            if (!_typeMap.ContainsKey(type))
            {
                var rMap = new Dictionary<string, PropertyInfo>();
                var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
                foreach (PropertyInfo pi in properties)
                {
                    if (pi.Name == IS_VISIBLE || pi.Name == IS_VALID || pi.Name == IS_READONLY || BindingUtils.ParseTarget(pi.Name, out _) != BindTarget.None)
                    {
                        rMap.Add(pi.Name, pi);
                    }
                }
                _typeMap.Add(type, rMap);
            }
            return _typeMap[type];
        }

        public static object GetBindPropertyValue(object instance, string propertyName)
        {
            // A name missing from the type's map makes the dictionary indexer throw
            // KeyNotFoundException, so only qualifying properties can be read or set here.
            var property = GetBindProperties(instance.GetType())[propertyName];
            return property.GetValue(instance, null);
        }

        public static void SetBindPropertyValue(object instance, string propertyName, object value)
        {
            var property = GetBindProperties(instance.GetType())[propertyName];

            property.SetValue(instance, value, null);
        }
    }
}
