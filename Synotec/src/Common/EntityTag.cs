/*
 * Serializable description of a tagged entity: id, name, path, ETag, key id and status, where any
 * member may be absent.
 */
using System;
using System.Runtime.Serialization;

namespace Synotec.Common
{
    [DataContract]
    public class EntityTag
    {
        [DataMember]
        public Guid? Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public string ETag { get; set; }

        [DataMember]
        public Guid? KeyId { get; set; }

        [DataMember]
        public string Status { get; set; }
    }
}
