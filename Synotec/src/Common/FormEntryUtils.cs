using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Synotec.Common
{
    /// <summary>
    /// Builds the answer tree of an entry from its instance XML and finds answers by data name.
    /// </summary>
    public static class FormEntryUtils
    {
        /// <summary>
        /// One answer per child of the instance root, in document order. Elements with children
        /// become groups (repeat instances when the form says so) holding their children.
        /// </summary>
        public static List<T> ProcessXmlIntoAnswers<T>(List<FormElement> elements, string xml) where T : FormAnswerBase<T>, new()
        {
            var types = new Dictionary<string, FormElementType>();
            foreach (var e in elements ?? new List<FormElement>())
                if (e?.DataName != null)
                    types[e.DataName] = e.ElementType;
            var root = XDocument.Parse(xml).Root;
            return root == null ? new List<T>() : ToAnswers<T>(root, types);
        }

        static List<T> ToAnswers<T>(XElement parent, Dictionary<string, FormElementType> types) where T : FormAnswerBase<T>, new() =>
            parent.Elements().Select(x =>
            {
                var name = x.Name.LocalName;
                var isGroup = x.HasElements;
                var answer = new T
                {
                    Name = name,
                    Type = types.TryGetValue(name, out var type) ? type : (isGroup ? FormElementType.Group : FormElementType.Text),
                };
                if (isGroup)
                    answer.Answers = ToAnswers<T>(x, types);
                else
                    answer.Value = x.Value;
                return answer;
            }).ToList();

        /// <summary>
        /// The group or repeat instance directly holding an answer of that name; null at the top.
        /// </summary>
        public static T FindParentOfDataName<T>(List<T> answers, string dataName) where T : FormAnswerBase<T>
        {
            foreach (var a in answers ?? new List<T>())
            {
                if (a.Answers == null)
                    continue;
                if (a.Answers.Any(c => c.Name == dataName))
                    return a;
                var inner = FindParentOfDataName(a.Answers, dataName);
                if (inner != null)
                    return inner;
            }
            return null;
        }

        /// <summary>
        /// Adds every answer of that name, at any depth, to results.
        /// </summary>
        public static void FindAllAnswersByDataName<T>(List<T> answers, string dataName, List<T> results) where T : FormAnswerBase<T>
        {
            foreach (var a in answers ?? new List<T>())
            {
                if (a.Name == dataName)
                    results.Add(a);
                if (a.Answers != null)
                    FindAllAnswersByDataName(a.Answers, dataName, results);
            }
        }

        /// <summary>
        /// The first answer of that name inside parent, or anywhere when parent is null or lacks it.
        /// </summary>
        public static T FindAnswerWithin<T>(List<T> answers, string dataName, T parent) where T : FormAnswerBase<T>
        {
            var found = new List<T>();
            if (parent?.Answers != null)
                FindAllAnswersByDataName(parent.Answers, dataName, found);
            if (found.Count == 0)
                FindAllAnswersByDataName(answers, dataName, found);
            return found.FirstOrDefault();
        }
    }
}
