namespace Synotec.Common.ServiceModel.Mobile
{
    using System.Collections.Generic;

#pragma warning disable 1591 // Ignore missing ducmentation for now

    /// <summary>
    /// Answer of a hosted connector's GET; LastUpdated is kept as text and sent back as is.
    /// </summary>
    public class HostedConnectorResponse
    {
        public List<HostedConnectorData> DataSources { get; set; }
        public string LastUpdated { get; set; }
    }

    public class HostedConnectorData
    {
        // The list's ExternalId
        public string Id { get; set; }
        public List<List<string>> Rows { get; set; }
        public List<List<string>> NewRows { get; set; }
        public List<List<string>> DeletedRows { get; set; }
    }

#pragma warning restore 1591 // Ignore missing ducmentation for now
}
