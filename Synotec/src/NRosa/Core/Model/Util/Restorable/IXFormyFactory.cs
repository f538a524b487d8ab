/*
 * Factory linking form data and text: references from strings, instance serialization and restore,
 * answer parsing and serializing, and reference-to-XPath conversion.
 */
using NRosa.Core.Services.Transport.Payload;
using NRosa.Xpath;
using System;
using NRosa.Core.Model.Instance;
using NRosa.Core.Model.Data;
using NRosa.Core.Model.Util;

namespace NRosa.Core.Model.Util.Restorable
{
    public interface IXFormyFactory
    {
        TreeReference Ref(String refStr);
        IDataPayload SerializeInstance(FormInstance dm);
        FormInstance ParseRestore(Byte[] data, Type restorableType);
        /// <summary>
        /// dataType is a raw Int32 code, not an enum.
        /// </summary>
        IAnswerData ParseData(String textVal, Int32 dataType, TreeReference refvar, FormDef f);
        String SerializeData(IAnswerData data);
        XPathConditional RefToPathExpr(TreeReference refvar);
    }
}
