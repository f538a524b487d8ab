namespace Synotec.Common.ServiceModel.Mobile
{
    using System;

#pragma warning disable 1591 // Ignore missing ducmentation for now

    /// <summary>
    /// A document sent in UserContentTxResponse.NewDocs and in a task's ReadDoc activity. Its file
    /// is fetched by DocFile download unless DownloadOnDemand.
    /// </summary>
    public class DocDefinitionData
    {
        public Guid Id { get; set; }
        public int ProviderId { get; set; }
        public string Name { get; set; }
        public Guid DocKey { get; set; }
        public string ExternalId { get; set; }
        public string Description { get; set; }
        public DateTime LastUpdated { get; set; }
        public int VersionNo { get; set; }
        public double ReadWithin { get; set; }
        public bool LogUserHasRead { get; set; }
        public string Icon { get; set; }
        public int DisplayOrder { get; set; }
        public bool IsHidden { get; set; }
        public Guid RelatedFormId { get; set; }
        public string FileName { get; set; }
        public string ETag { get; set; }
        public bool DownloadOnDemand { get; set; }
    }

#pragma warning restore 1591 // Ignore missing ducmentation for now
}
