/*
 * Base for models that gather validation messages. Only Error-level messages make a model, or one
 * of its properties, invalid; other levels are ignored by these checks.
 */
using LiteDB;
using SQLite;
using System.Collections.Generic;
using System.Linq;

namespace Synotec.Mobile.Models
{
    public abstract class ModelBase
    {
        public ModelBase()
        {
            Messages = new List<ValidationMessage>();
        }

        [Ignore, BsonIgnore]
        public List<ValidationMessage> Messages { get; private set; }

        [Ignore, BsonIgnore]
        public bool IsValid { get { return !Messages.Any(m => m.Level == ValidationLevel.Error); } }

        public string GetAllErrors()
        {
            var sb = string.Empty;
            foreach (var message in Messages.Where(m => m.Level == ValidationLevel.Error))
            {
                sb += message.Message + "\n";
            }
            // Joins error messages with newlines; Trim drops the trailing one, and the result is
            // empty when there are no errors.
            return sb.Trim();
        }

        public bool IsPropertyValid(string propertyName)
        {
            return Messages.Count(m => m.PropertyName == propertyName && m.Level == ValidationLevel.Error) == 0;
        }

    }
}
