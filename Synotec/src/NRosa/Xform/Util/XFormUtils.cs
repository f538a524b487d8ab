using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using NRosa.Core.Model;
using NRosa.Xform.Parse;
using NRosa.Xpath;
using Synotec.Common;

namespace NRosa.Xform.Util
{
    public static class XFormUtils
    {
        private static readonly Regex ITextRef = new Regex(@"^\s*jr:itext\(\s*['""](.*?)['""]\s*\)\s*$", RegexOptions.Compiled);

        /// <summary>Parses the layout; dataSources are keyed by the instance nodes' slistid.</summary>
        public static FormDef GetFormFromInputStream(Stream layout, Dictionary<string, IDataSource> dataSources)
        {
            return new XFormParser(dataSources).Parse(layout);
        }

        /// <summary>A copy of the layout's instance with each node named by a parameter's Key set to its value ("_title" names the form title and is skipped).</summary>
        public static XElement LoadInstanceWithFieldParams(XElement instanceRoot, List<KeyValue> fieldParams)
        {
            var copy = new XElement(instanceRoot);
            foreach (var param in fieldParams ?? new List<KeyValue>())
            {
                if (string.IsNullOrEmpty(param?.Key) || param.Key == "_title")
                    continue;
                foreach (var node in copy.Descendants().Where(d => d.Name.LocalName == param.Key && !d.HasElements))
                    node.Value = param.Val ?? string.Empty;
            }
            return copy;
        }

        /// <summary>An exception naming the field and the formula that failed.</summary>
        public static Exception GetCleanFormEngineException(XPathReference contextRef, string expression, bool isXPathSyntaxError)
        {
            var field = contextRef?.TreeRef?.GetNameLast() ?? "?";
            var problem = isXPathSyntaxError ? "Invalid formula" : "Formula failed";
            return new XFormParseException(problem + " in field '" + field + "': " + expression);
        }

        /// <summary>The text id of "jr:itext('id')", else null.</summary>
        internal static string ITextId(string value)
        {
            if (value == null)
                return null;
            var m = ITextRef.Match(value);
            return m.Success ? m.Groups[1].Value : null;
        }
    }
}
