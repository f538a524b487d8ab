/*
 * Represents an element of the form definition as a tree node (Children, Parent) whose styling and
 * widget flags are read on demand from the raw Attributes dictionary. The typed readers for bool,
 * int, enum and JSON all go through GetAttributeValue. They return false or the caller's default
 * when the attribute is missing or does not parse. The table and gallery flags hold only for
 * GroupDef instances and compare the appearance value case-insensitively.
 */
using System;
using System.Collections.Generic;
using NRosa.Xpath;
using ServiceStack.Text;
using Synotec.Common.ServiceModel.Screens;

namespace NRosa.Core.Model
{
    /// <summary>
    /// An element of the form definition (the form, a group or repeat, a question). Every
    /// attribute of its body control is kept raw in Attributes.
    /// </summary>
    public abstract class FormElementBase
    {
        public List<FormElementBase> Children { get; set; }
        public string TextID { get; set; }
        public XPathReference Bind { get; set; }
        /// <summary>
        /// Starts empty, but the setter can assign null; GetAttributeValue then returns null for
        /// every name instead of throwing.
        /// </summary>
        public Dictionary<string, string> Attributes { get; set; } = new Dictionary<string, string>();
        public string LabelInnerText { get; set; }

        internal FormElementBase Parent { get; set; }
        internal string HintTextID { get; set; }
        internal string HintInnerText { get; set; }

        public ScreenDesignFontStyle LabelStyle => FromJsonAttribute<ScreenDesignFontStyle>("labelStyle");

        public string BgColor => GetAttributeValue("bgColor");

        internal string Appearance => GetAttributeValue("appearance");

        public bool IsTableWidget => this is GroupDef && string.Equals(Appearance, Constants.APPEARANCE_TABLE, StringComparison.OrdinalIgnoreCase);

        public bool IsGalleryWidget => this is GroupDef && string.Equals(Appearance, Constants.APPEARANCE_GALLERY, StringComparison.OrdinalIgnoreCase);

        public string GetAttributeValue(string name) => Attributes != null && name != null && Attributes.TryGetValue(name, out var v) ? v : null;

        /// <summary>
        /// bool.TryParse ignores case, so " True " becomes true, while "yes", "1" or an absent
        /// attribute give false.
        /// </summary>
        public bool GetAttributeValueBool(string name) => bool.TryParse(GetAttributeValue(name)?.Trim(), out var b) && b;

        /// <summary>
        /// " 42 " gives 42; "4.5", an out-of-range number or an absent attribute give defaultValue.
        /// </summary>
        public int GetAttributeValueInt(string name, int defaultValue) => int.TryParse(GetAttributeValue(name)?.Trim(), out var i) ? i : defaultValue;

        public T GetAttributeValueEnum<T>(string name, T defaultValue) where T : struct, Enum
        {
            return Enum.TryParse(GetAttributeValue(name)?.Trim(), true, out T value) ? value : defaultValue;
        }

        /// <summary>A JSON-valued attribute (single quotes allowed) read with the app's serializer.</summary>
        public T FromJsonAttribute<T>(string name, T defaultValue = default)
        {
            var json = GetAttributeValue(name);
            if (string.IsNullOrWhiteSpace(json))
                return defaultValue;
            try
            {
                var value = JsonSerializer.DeserializeFromString<T>(json);
                // A null first result from text containing single quotes triggers a second parse,
                // with every single quote turned into a double quote; apostrophes inside values
                // are swapped as well.
                if (value == null && json.Contains("'"))
                    value = JsonSerializer.DeserializeFromString<T>(json.Replace('\'', '"'));
                return value == null ? defaultValue : value;
            }
            catch (Exception)
            {
                // Any deserialization error degrades to the default instead of propagating.
                return defaultValue;
            }
        }
    }
}
