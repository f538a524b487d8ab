/*
 * A validation message for a named property, set only by its constructors. The two-argument form
 * defaults the level to Error, which ModelBase counts as invalid.
 */
namespace Synotec.Mobile.Models
{
    public class ValidationMessage
    {
        public ValidationMessage(string propertyName, string message)
          : this(propertyName, message, ValidationLevel.Error)
        {
        }

        public ValidationMessage(string propertyName, string message, ValidationLevel level)
        {
            PropertyName = propertyName;
            Message = message;
            Level = level;
        }

        public string PropertyName { get; private set; }
        public string Message { get; private set; }
        public ValidationLevel Level { get; private set; }
    }
}
