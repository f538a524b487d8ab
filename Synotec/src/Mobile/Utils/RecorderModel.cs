/*
 * Plain data classes for events: presenter waits, presenter method calls, hot data calls, device
 * and location snapshots, state dumps, logins and UI control property states. Values of varying
 * type are wrapped in ObjectInfo together with a Type. RecorderUtils.GetNameWithGenericArguments
 * turns type names into readable strings.
 */
using Synotec.Common;
using Synotec.Common.Utils;
using NRosa.Core.Model.Condition;
using System;
using System.Linq;
using System.Reflection;
using Synotec.Mobile.UI;

namespace Synotec.Mobile.Utils
{
    public class WaitForPREventInfo
    {
        public WaitType Type { get; set; }
        public string PresenterType { get; set; }

        public WaitForPREventInfo(WaitType waitType, Type presenterType)
        {
            Type = waitType;
            // Stores the presenter type as a name string such as "List<Int32>" rather than as the
            // Type itself.
            PresenterType = RecorderUtils.GetNameWithGenericArguments(presenterType);
        }

        public enum WaitType
        {
            Next,
            Ready,
            Busy,
            Background,
            Input,
            Filter
        }
    }

    public class CurrentPresenterMethodCallInfo
    {
        public string MethodName { get; set; }
        public ObjectInfo[] Parameters { get; set; }

        public CurrentPresenterMethodCallInfo(string methodName, params object[] parameters)
        {
            MethodName = methodName;
            // With no arguments, Parameters stays null rather than becoming an empty array.
            if (parameters == null || parameters.Length == 0)
                return;

            // Each argument is wrapped with its runtime type. A null argument has no runtime type,
            // so it is recorded as object with a null value.
            Parameters = parameters.Select(p => p == null ? new ObjectInfo(typeof(object), null) : new ObjectInfo(p.GetType(), p)).ToArray();
        }
    }

    public class HotDataCallInfo
    {
        public HotDataCall Call { get; set; }
        public ObjectInfo HotDataType { get; set; }
        public ObjectInfo ForName { get; set; }
        public ObjectInfo Value { get; set; }

        public static HotDataCallInfo Init(string forName)
        {
            return new HotDataCallInfo(HotDataCall.Init, null, forName);
        }

        public static HotDataCallInfo Set(HotDataType type, object value)
        {
            return new HotDataCallInfo(HotDataCall.Set, type, null, value);
        }

        /// <summary>
        /// Private, so instances come only from Init or Set. Each factory leaves the fields it does
        /// not use as ObjectInfo wrappers holding null, not as null references.
        /// </summary>
        private HotDataCallInfo(HotDataCall call, HotDataType? type = null, string forName = null, object value = null)
        {
            Call = call;
            // Typed as HotDataType even when no type is given, as happens for Init.
            HotDataType = new ObjectInfo(typeof(HotDataType), type);
            ForName = new ObjectInfo(typeof(string), forName);
            // Uses the value's runtime type, falling back to object when the value is null.
            Value = value == null ? new ObjectInfo(typeof(object), null) : new ObjectInfo(value.GetType(), value);
        }

        public enum HotDataCall
        {
            Init,
            Set
        }
    }

    public class DeviceInfo
    {
        public int ScreenWidth { get; set; }
        public int ScreenHeight { get; set; }
        public int VerticalScrollBarWidth { get; set; }
        public int HorizontalScrollBarHeight { get; set; }
        public bool IsTablet { get; set; }
        public bool IsLandscape { get; set; }
        public bool MouseOnly { get; set; }
        public ObjectInfo ScreenInsets { get; set; }

        public DeviceInfo(int width, int height, FlexSpacing insets, bool isTablet, bool isLandscape, bool mouseOnly, int verticalScrollBarWidth, int horizontalScrollBarHeight)
        {
            ScreenWidth = width;
            ScreenHeight = height;
            ScreenInsets = new ObjectInfo(typeof(FlexSpacing), insets);
            IsTablet = isTablet;
            IsLandscape = isLandscape;
            MouseOnly = mouseOnly;
            VerticalScrollBarWidth = verticalScrollBarWidth;
            HorizontalScrollBarHeight = horizontalScrollBarHeight;
        }
    }

    public class GeoCaptureInfo
    {
        public ObjectInfo LastPosition { get; set; }

        public GeoCaptureInfo(GeoPosition lastPosition)
        {
            this.LastPosition = new ObjectInfo(typeof(GeoPosition), lastPosition);
        }
    }

    public class StateDumpEventInfo
    {
        public bool UserOnly { get; set; }
        public string FileName { get; set; }
        public string UserFolderName { get; set; }
    }

    public class UserLoginInfo
    {
        public string ServiceURL { get; set; }
        public int ProviderId { get; set; }
        public string ProviderName { get; set; }
        public int UserId { get; set; }
        public string UserEmail { get; set; }
        public string UserFirstname { get; set; }
        public string UserLastname { get; set; }
        public string DeviceId { get; set; }
    }

    public class UIControlStateEventInfo
    {
        public string ElementPath { get; set; }
        public string ElementPathPropertyTypes { get; set; }
        public string ElementPathInstanceTypes { get; set; }
        public PropertyState[] Properties { get; set; }

        /// <summary>
        /// Reads the property's current value from the element through reflection. It records the
        /// declared property type, not the value's runtime type, unlike the method call arguments
        /// above.
        /// </summary>
        public static PropertyState CreateProperty(VElement element, PropertyInfo prop)
        {
            var propObj = prop.GetValue(element);
            var result = new PropertyState
            {
                Name = prop.Name,
                ObjectInfo = new ObjectInfo(prop.PropertyType, propObj)
            };
            // Only a property named DumpElementTreeTest gets this flag; every other property gets
            // false.
            result.ObjectInfo.IsRecusiveFlex = result.Name == "DumpElementTreeTest";
            return result;
        }
    }

    public class PropertyState
    {
        public string Name { get; set; }
        public ObjectInfo ObjectInfo { get; set; }

        public override string ToString()
        {
            return $"{Name}<{ObjectInfo.Type}>: {ObjectInfo.Value}";
        }
    }

    public static class RecorderUtils
    {
        /// <summary>
        /// Works recursively. Dictionary&lt;string, List&lt;int&gt;&gt; has the Name
        /// "Dictionary`2"; the arity suffix is removed and each argument is rendered the same way,
        /// giving "Dictionary&lt;String,List&lt;Int32&gt;&gt;". Non-generic types and open
        /// definitions such as List&lt;&gt; have no GenericTypeArguments, so they return Name
        /// unchanged, e.g. "List`1".
        /// </summary>
        public static string GetNameWithGenericArguments(this Type indexType)
        {
            if (indexType.GenericTypeArguments.Length == 0)
                return indexType.Name;

            var baseName = indexType.Name.Replace($"`{indexType.GenericTypeArguments.Length}", string.Empty);
            var argumentNames = string.Join(",", indexType.GenericTypeArguments.Select(t => GetNameWithGenericArguments(t)));
            return $"{baseName}<{argumentNames}>";
        }
    }
}
