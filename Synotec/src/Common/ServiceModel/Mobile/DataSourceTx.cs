namespace Synotec.Common.ServiceModel.Mobile
{
    using System;
    using System.Collections.Generic;
    using Synotec.Common.ServiceModel.Screens;
    using ServiceStack.ServiceInterface.ServiceModel;

#pragma warning disable 1591 // Ignore missing ducmentation for now

    /// <summary>
    /// Asks for the lists in Ids; a list whose tag ETag is empty or stale comes back in Updateds.
    /// </summary>
    [Route("/mobile/v2/datasources", "POST")]
    public class DataSourceTx
    {
        public string AccessKey { get; set; }
        public List<Guid> Ids { get; set; }
        public DateTime LastUpdated { get; set; }
        public List<EntityTag> DataSourceTags { get; set; }
    }

    public class DataSourceTxResponse
    {
        public DateTime LastUpdated { get; set; }
        public List<Guid> Deleteds { get; set; }
        public List<DataSourceData> Updateds { get; set; }
    }

    /// <summary>
    /// Rows come in one of three shapes, in this order: ShardedJsvColumns (one JSV List of string
    /// per header), ItemsJsv (all rows) or NewItemsJsv plus DeletedItems (row keys).
    /// </summary>
    public class DataSourceData
    {
        public Guid Id { get; set; }
        public int ProviderId { get; set; }
        public string ETag { get; set; }
        public string Name { get; set; }
        public string ExternalId { get; set; }
        public string HeadersJsv { get; set; }
        public string SortOrderJsv { get; set; }
        public InteractionType Interaction { get; set; }
        public string InteractTarget { get; set; }
        public int InteractColumn { get; set; }
        // The name of a DataSourceConnectorType, e.g. "HostedGet"
        public string ConnectorType { get; set; }
        public string ConnectorConfig { get; set; }
        public List<string> ShardedJsvColumns { get; set; }
        public string ItemsJsv { get; set; }
        public string NewItemsJsv { get; set; }
        public List<string> DeletedItems { get; set; }
    }

#pragma warning restore 1591 // Ignore missing ducmentation for now
}
