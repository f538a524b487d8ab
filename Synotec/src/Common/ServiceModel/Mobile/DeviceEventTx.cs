namespace Synotec.Common.ServiceModel.Mobile
{
    using System;
    using System.Collections.Generic;
    using ServiceStack.ServiceInterface.ServiceModel;

#pragma warning disable 1591 // Ignore missing ducmentation for now

    [Route("/mobile/v2/events", "POST")]
    public class DeviceEventTx
    {
        public string AccessKey { get; set; }
        /// <summary>
        /// Events are sent as a batch in one post.
        /// </summary>
        public List<DeviceEventData> Data { get; set; }
    }

    public class DeviceEventData
    {
        public DeviceEventType EventType { get; set; }
        public DateTime EventDate { get; set; }
        public int ProviderId { get; set; }
        public Guid RelatedId { get; set; }
        public string EventData { get; set; }
        public Guid DeviceId { get; set; }
        public string AppVersion { get; set; }
        public string AppCode { get; set; }
        public string UserFirstName { get; set; }
        public string UserLastName { get; set; }
        public string UserEmail { get; set; }
        public DeviceOS OS { get; set; }
        public string OSVersion { get; set; }
        public double Longitude { get; set; }
        /// <summary>
        /// Non-nullable, so an event sent without a position carries 0 for both Longitude and
        /// Latitude.
        /// </summary>
        public double Latitude { get; set; }
    }

    /// <summary>
    /// Carries no fields, so a completed call is the only result.
    /// </summary>
    public class DeviceEventTxResponse
    {
    }

#pragma warning restore 1591 // Ignore missing ducmentation for now
}
