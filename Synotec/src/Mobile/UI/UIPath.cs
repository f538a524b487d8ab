/*
 * Describes where a VElement sits in the UI tree by linking to its parent element and to the
 * property name, or list index, that holds it. Nothing is cached: each path string is rebuilt on
 * read by walking the parents' UIPaths, giving three parallel forms with property names, declared
 * property types and runtime instance types. Events are ignored for a path when it or any ancestor
 * was created from a property marked IgnoreEvents.
 */
using Synotec.Mobile.Utils;
using System;
using System.Reflection;

namespace Synotec.Mobile.UI
{
    // Capture the full path to the UI element in the native UI structure so that we can
    // always get to a UI elements even if it's not assigned a well know "a.b.c" attribute
    public class UIPath
    {
        int _index = -1; // -1 for not indexed path; >= 0 for indexed path.
        /// <summary>
        /// Declared type of the holding property; _instanceTypeName is the runtime type, and the
        /// two differ when a property is typed as a base class.
        /// </summary>
        string _propertyTypeName = string.Empty;
        string _instanceTypeName = string.Empty;
        VElement _parentElement { get; set; }
        string _parentPropName { get; set; }
        bool _ignoreEvents { get; set; }

        const string ROOT = "Page";
        public const string PATH_DELIM = "/";

        /// <summary>
        /// Private, so paths come only from the three factories.
        /// </summary>
        UIPath() { }

        public static UIPath CreateRoot(VElement rootElement)
        {
            string typeName = RecorderUtils.GetNameWithGenericArguments(rootElement.GetType());
            return new UIPath()
            {
                _parentElement = null,
                _parentPropName = string.Empty,
                _instanceTypeName = typeName,
                _propertyTypeName = typeName,
            };
        }

        /// <summary>
        /// The property name becomes this path's segment; IgnoreEventsAttribute on the property
        /// marks this path and, through IgnoreEvents, every path below it.
        /// </summary>
        public static UIPath Create(VElement element, VElement parent, PropertyInfo parentProperty)
        {
            var path = new UIPath()
            {
                _parentElement = parent,
                _parentPropName = parentProperty.Name,
                _instanceTypeName = RecorderUtils.GetNameWithGenericArguments(element.GetType()),
                _propertyTypeName = RecorderUtils.GetNameWithGenericArguments(parentProperty.PropertyType),
            };

            if (Attribute.IsDefined(parentProperty, typeof(IgnoreEventsAttribute)))
            {
                path._ignoreEvents = true;
            }
            return path;
        }

        /// <summary>
        /// The loop climbs past indexed paths to find a non-indexed ancestor and returns null if
        /// none exists, including when the parent has no UIPath. The new path copies the parent's
        /// own property name and property type name and takes its instance type from indexedType.
        /// </summary>
        public static UIPath CreateIndexed<TParent>(TParent parentElement, int index, Type indexedType) 
            where TParent : VElement
        {
            UIPath path = null;
            UIPath parentUiPath = parentElement.UIPath;
            while (parentUiPath != null)
            {
                if (parentUiPath.IsIndexedPath)
                    parentUiPath = parentUiPath.Parent;
                else
                    break;
            }

            if (parentUiPath == null)
                return null;

            path = new UIPath()
            {
                _parentElement = parentElement,
                _parentPropName = parentElement.UIPath._parentPropName,
                _index = index,
                _instanceTypeName = RecorderUtils.GetNameWithGenericArguments(indexedType),
                _propertyTypeName = parentElement.UIPath._propertyTypeName,
            };

            return path;
        }

        public string PathString
        {
            get
            {
                if (_parentElement?.UIPath == null)
                    return ROOT;

                var parentPath = _parentElement.UIPath.PathString;
                // For a parent at Page/Body, index 2 gives Page/Body/[2] and a property named
                // Title gives Page/Body/Title.
                var thisPathComponent = IsIndexedPath ?
                    $"{PATH_DELIM}[{_index}]"
                    : $"{PATH_DELIM}{_parentPropName}";
                return $"{parentPath}{thisPathComponent}";
            }
        }

        public string PathPropertyTypeString
        {
            get
            {
                // Unlike PathString, which starts with Page, the type strings start with the
                // root's type name.
                if (_parentElement?.UIPath == null)
                    return _propertyTypeName;

                var parentPath = _parentElement.UIPath.PathPropertyTypeString;
                return $"{parentPath}{PATH_DELIM}{_propertyTypeName}";
            }
        }

        public string PathInstanceTypeString
        {
            get
            {
                if (_parentElement?.UIPath == null)
                    return _instanceTypeName;

                var parentPath = _parentElement.UIPath.PathInstanceTypeString;
                return $"{parentPath}{PATH_DELIM}{_instanceTypeName}";
            }
        }

        public bool IgnoreEvents { get { return (_ignoreEvents
                    || Parent?.IgnoreEvents == true); } 
        }

        public override string ToString()
        {
            return PathString;
        }

        bool IsIndexedPath { get { return _index > -1; } }
        UIPath Parent { get { return _parentElement?.UIPath; } }
    }

    public class IgnoreStateAttribute : Attribute { }
    public class IgnoreEventsAttribute : Attribute { }

    public class UIHasMutatedException : Exception { }
    public class NotOnUiThreadException : Exception { public NotOnUiThreadException() : base("This code must be run on the UI thread") { } }
}
