/*
 * Result of an operation as a message plus a failure flag, with a generic form that also carries a
 * value.
 */
using System.Runtime.Serialization;

namespace Synotec.Common
{
    [DataContract]
    public class MethodResult
    {
        public MethodResult()
        {
        }

        public MethodResult(string message)
        {
            this.Message = message;
        }

        public MethodResult(string message, bool failed)
        {
            this.Message = message;
            this.Failed = failed;
        }


        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public bool Failed { get; set; }

        /// <summary>
        /// Derived from Failed and left out of serialization, so a default-constructed result has
        /// Failed false and counts as success.
        /// </summary>
        [IgnoreDataMember]
        public bool Success { get { return !this.Failed; } }
    }




    [DataContract]
    public class MethodResult<T>
    : MethodResult
    {
        public MethodResult(T result, string message, bool failed)
            : base(message, failed)
        {
            this.Result = result;
        }


        [DataMember]
        public T Result { get; set; }
    }
}
