/*
 * Request and response contracts for posting a form entry to the mobile v2 API. FormEntryTx pairs
 * an access key with one FormEntryData record. That record holds the entry's ids, position, start
 * and completion times, XML answers, attached file names, email target and step results. The
 * reply, FormEntryTxResponse, carries only a status. Every class here is marked DataContract, so
 * data contract serialization includes only members marked DataMember.
 */
namespace Synotec.Common.ServiceModel.Mobile
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using Synotec.Common.ServiceModel.Screens;
    using Synotec.Common.Utils;
    using ServiceStack.ServiceInterface.ServiceModel;

#pragma warning disable 1591 // Ignore missing ducmentation for now

    // These data classes have the same names as main server ones for obvious reasons.

    [DataContract]
    public class FormEntryData
    {
        [DataMember]
        public Guid Id { get; set; }
        [DataMember]
        public int ProviderId { get; set; }
        [DataMember]
        public Guid FormId { get; set; }
        [DataMember]
        public Guid ScreenKey { get; set; }
        [DataMember]
        public Guid DeviceId { get; set; }
        [DataMember]
        public int UserId { get; set; }
        /// <summary>
        /// Latitude and Longitude are plain doubles, so an entry sent without a position arrives as
        /// 0,0 rather than as a missing value.
        /// </summary>
        [DataMember]
        public double Latitude { get; set; }
        [DataMember]
        public double Longitude { get; set; }
        [DataMember]
        public DateTime StartTime { get; set; }
        [DataMember]
        public DateTime CompleteTime { get; set; }
        [DataMember]
        public string XmlData { get; set; }
        /// <summary>
        /// Only file names travel in this record; no file content is held by this type.
        /// </summary>
        [DataMember]
        public List<string> FileNames { get; set; }
        [DataMember]
        public string EmailTo { get; set; }
        [DataMember]
        public string StepsJsv { get; set; }
        [DataMember]
        public FormStepResult StepResult { get; set; }
        // added v30.08
        [DataMember]
        public Guid? TaskId { get; set; }
    }    
        
    /// <summary>
    /// The Route attribute binds this request type to POST on /mobile/v2/formentry.
    /// </summary>
    [Route("/mobile/v2/formentry", "POST")]
    [DataContract]
    public class FormEntryTx
    {
        [DataMember]
        public string AccessKey { get; set; }
        [DataMember]
        public FormEntryData Data { get; set; }
    }

    [DataContract]
    public class FormEntryTxResponse
    {
        /// <summary>
        /// ResponseStatus is the only member, so a successful reply returns nothing beyond its
        /// status.
        /// </summary>
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }

#pragma warning restore 1591 // Ignore missing ducmentation for now
}
