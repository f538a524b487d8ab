/*
 * Serializable key and value pair with an optional index. The data contract leaves out any null
 * member, and equality compares all three members.
 */
using System.Runtime.Serialization;

namespace Synotec.Common
{

    [DataContract(Name = "KeyValue", Namespace = "")]
    public class KeyValue
    {
        public KeyValue() { }

        public KeyValue(string key, string value)
        {
            Key = key;
            Val = value;
        }

        public KeyValue(string key, string value, int? index)
        {
            Key = key;
            Val = value;
            Index = index;
        }

        [DataMember(EmitDefaultValue = false)] public string Key { get; set; }

        [DataMember(EmitDefaultValue = false)] public string Val { get; set; }

        [DataMember(EmitDefaultValue = false)] public int? Index { get; set; }

        /// <summary>
        /// Requires the exact same run-time type, so a subclass instance never equals a KeyValue
        /// even when its members match.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Check for null values and compare run-time types.
            if (obj == null || !GetType().Equals(obj.GetType()))
                return false;

            var item = (KeyValue)obj;

            return Key == item.Key
                && Val == item.Val
                && Index == item.Index;
        }
    }
}
