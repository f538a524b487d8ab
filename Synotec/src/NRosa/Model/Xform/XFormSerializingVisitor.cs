/*
 * Turns a TreeElement subtree into an XElement tree by recursion. A leaf's value is written
 * through XFormAnswerDataSerializer, and only attributes whose value is a string are copied. Every
 * child goes back through SerializeNode, so an override can change or drop any node by returning
 * null, and a null result is simply left out.
 */
using System.Xml.Linq;
using NRosa.Core.Model.Instance;
using NRosa.Xform.Util;

namespace NRosa.Model.Xform
{
    /// <summary>
    /// Writes the instance as XML. Every node (root included) goes through the virtual
    /// SerializeNode in document order, so a subclass sees each one; repeat templates are not written.
    /// </summary>
    public class XFormSerializingVisitor
    {
        public XFormSerializingVisitor() { }

        public virtual XElement SerializeNode(TreeElement instanceNode)
        {
            // A template node yields null, so a repeat's template never appears in the output.
            if (instanceNode == null || instanceNode.IsTemplate)
                return null;
            var element = new XElement(XName.Get(instanceNode.Name, instanceNode.Namespace ?? string.Empty));
            foreach (var attribute in instanceNode.GetAttributes())
            {
                // Attributes with a null or non-string value are omitted.
                var value = attribute.GetValue()?.Value as string;
                if (value != null)
                    element.SetAttributeValue(XName.Get(attribute.Name, attribute.Namespace ?? string.Empty), value);
            }
            if (instanceNode.GetNumChildren() == 0)
            {
                var text = XFormAnswerDataSerializer.SerializeAnswerData(instanceNode.GetValue());
                // A leaf with empty text is still written, as an empty element.
                if (!string.IsNullOrEmpty(text))
                    element.Value = text;
                return element;
            }
            for (int i = 0; i < instanceNode.GetNumChildren(); i++)
            {
                var child = instanceNode.GetChildAt(i);
                if (child.IsTemplate)
                    continue;
                // Recurses through the virtual method, so an override also sees every descendant.
                var childElement = SerializeNode(child);
                if (childElement != null)
                    element.Add(childElement);
            }
            return element;
        }
    }
}
