/*
 * Serializable design-wide metadata that holds the list of active language codes.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Synotec.Common.ServiceModel.Screens
{
    [DataContract]
    public class ScreenDesignMeta
    {
        [DataMember(Name = "activeLanguages")]
        public List<string> ActiveLanguages { get; set; }
    }
}
