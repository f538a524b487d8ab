using System;
using NRosa.Core.Model.Data;

namespace NRosa.Xform.Util
{
    /// <summary>
    /// Writes answers in their XForms text form (ISO dates, space-separated multi-selects).
    /// </summary>
    public class XFormAnswerDataSerializer
    {
        /// <summary>Separator of multiple values.</summary>
        public const char Delimiter = ' ';

        public static string SerializeAnswerData(IAnswerData data)
        {
            return data?.Uncast().Value as string;
        }
    }
}
