using System;
using System.Collections.Generic;
using System.Globalization;
using NRosa.Core.Model.Instance;
using Synotec.Common;

namespace NRosa.Core.Model.Condition
{
    /// <summary>
    /// Context of an XPath evaluation: the context node, $variables, built-in values (COUNTER,
    /// PARAM1, orgname...), the app's global values, and the process-wide "hot data" of the
    /// field being captured. A child context shares its parent's built-in and global values.
    /// </summary>
    public class EvaluationContext
    {
        private static readonly Dictionary<HotDataType, object> _hotData = new Dictionary<HotDataType, object>();
        private static readonly object _hotLock = new object();

        private Dictionary<string, object> _variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly GlobalValueHolder _globals;

        private class GlobalValueHolder
        {
            public Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        public EvaluationContext() : this(null) { }

        public EvaluationContext(TreeReference contextRef)
        {
            ContextRef = contextRef;
            BuiltInValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            _globals = new GlobalValueHolder();
        }

        public EvaluationContext(EvaluationContext parent, TreeReference contextRef)
        {
            ContextRef = contextRef;
            BuiltInValues = parent.BuiltInValues;
            _globals = parent._globals;
            _variables = new Dictionary<string, object>(parent._variables, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Absolute reference of the context node (null for stand-alone formulas).</summary>
        public TreeReference ContextRef { get; }

        /// <summary>Values readable as $NAME or NAME(); keys are case-insensitive.</summary>
        public Dictionary<string, string> BuiltInValues { get; }

        public void SetVariable(string name, object value)
        {
            _variables[name] = value;
        }

        /// <summary>Binds a row cell as a typed value: Number as double, DateTime parsed with dateFormat (null: default formats).</summary>
        public void SetVariableTyped(string name, string value, ItemDataType type, string dateFormat)
        {
            object typed = value;
            if (type == ItemDataType.Number && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
                typed = d;
            else if (type == ItemDataType.DateTime)
            {
                if (dateFormat != null && DateTime.TryParseExact(value, dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out DateTime dt))
                    typed = dt;
                else if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out dt))
                    typed = dt;
            }
            _variables[name] = typed;
        }

        /// <summary>Replaces all variables; null clears them.</summary>
        public void SetVariables(Dictionary<string, object> variables)
        {
            _variables = variables == null
                ? new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                : new Dictionary<string, object>(variables, StringComparer.OrdinalIgnoreCase);
        }

        internal bool TryGetVariable(string name, out object value) => _variables.TryGetValue(name, out value);

        internal bool TryGetBuiltIn(string name, out string value) => BuiltInValues.TryGetValue(name, out value);

        internal bool TryGetGlobalValue(string name, out string value) => _globals.Values.TryGetValue(name, out value);

        /// <summary>Reloads the app's global values (written by fields with a globalbind attribute).</summary>
        public void RefreshGlobalValues()
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var source = Synotec.Mobile.AppConfig.GlobalValues;
            if (source != null)
                foreach (var kv in source)
                    values[kv.Key] = kv.Value;
            _globals.Values = values;
        }

        #region hot data

        /// <summary>Name of the field whose hot data is set.</summary>
        internal static string HotDataName { get; private set; }

        /// <summary>Starts a hot-data record for the field being captured.</summary>
        public static void InitHotData(string dataName)
        {
            lock (_hotLock)
            {
                HotDataName = dataName;
                _hotData.Remove(HotDataType.ImgDate);
                _hotData.Remove(HotDataType.GeoPosition);
            }
        }

        public static void SetHotData(HotDataType type, object value)
        {
            lock (_hotLock)
                _hotData[type] = value;
        }

        public static object GetHotData(HotDataType type)
        {
            lock (_hotLock)
                return _hotData.TryGetValue(type, out object value) ? value : null;
        }

        public static bool HasHotData(HotDataType type)
        {
            lock (_hotLock)
                return _hotData.ContainsKey(type) && _hotData[type] != null;
        }

        public static void ClearHotData()
        {
            lock (_hotLock)
            {
                _hotData.Clear();
                HotDataName = null;
            }
        }

        #endregion
    }
}
