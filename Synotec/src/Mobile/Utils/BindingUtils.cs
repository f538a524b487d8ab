/*
 * Splits a binding property name into the element it targets and the kind of binding, using a
 * fixed set of suffixes such as _Text or _Visible.
 */
using System;

namespace Synotec.Mobile.Utils
{
    public static class BindingUtils
    {
        /// <summary>
        /// Suffixes are tested in a fixed order and the first match wins. The element name is the
        /// input with that suffix text removed, so "Title_Text" yields "Title" and BindTarget.Text,
        /// and "Save_Command" yields "Save" and BindTarget.Command. The match is case-sensitive, so
        /// "Title_text" is not recognised.
        /// </summary>
        public static BindTarget ParseTarget(string propertyName, out string requiredElementName)
        {
            if (propertyName.EndsWith("_Text"))
            {
                requiredElementName = propertyName.Replace("_Text", string.Empty);
                return BindTarget.Text;
            }
            if (propertyName.EndsWith("_Date"))
            {
                requiredElementName = propertyName.Replace("_Date", string.Empty);
                return BindTarget.Date;
            }
            if (propertyName.EndsWith("_Time"))
            {
                requiredElementName = propertyName.Replace("_Time", string.Empty);
                return BindTarget.Time;
            }
            if (propertyName.EndsWith("_Caption"))
            {
                requiredElementName = propertyName.Replace("_Caption", string.Empty);
                return BindTarget.Caption;
            }
            if (propertyName.EndsWith("_Hint"))
            {
                requiredElementName = propertyName.Replace("_Hint", string.Empty);
                return BindTarget.Hint;
            }
            if (propertyName.EndsWith("_Enabled"))
            {
                requiredElementName = propertyName.Replace("_Enabled", string.Empty);
                return BindTarget.Enabled;
            }
            if (propertyName.EndsWith("_Command"))
            {
                requiredElementName = propertyName.Replace("_Command", string.Empty);
                return BindTarget.Command;
            }
            if (propertyName.EndsWith("_Visible"))
            {
                requiredElementName = propertyName.Replace("_Visible", string.Empty);
                return BindTarget.Visible;
            }
            if (propertyName.EndsWith("_Valid"))
            {
                requiredElementName = propertyName.Replace("_Valid", string.Empty);
                return BindTarget.Valid;
            }
            if (propertyName.EndsWith("_ImagePath"))
            {
                requiredElementName = propertyName.Replace("_ImagePath", string.Empty);
                return BindTarget.ImagePath;
            }

            // A name with none of the known suffixes leaves the out value null and returns None,
            // so callers must check for None before using the element name.
            requiredElementName = null;
            return BindTarget.None;
        }
    }
}
