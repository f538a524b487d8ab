namespace Synotec.Common.ServiceModel.Mobile
{
    using System;
    using ServiceStack.ServiceInterface.ServiceModel;

#pragma warning disable 1591 // Ignore missing ducmentation for now

    /// <summary>
    /// Asks for the part plan of a file; the parts are then fetched with
    /// download?Filename={Filename of the response}&amp;Partno={n}.
    /// </summary>
    [Route("/mobile/v2/download", "POST")]
    public class DownloadTx
    {
        public string AccessKey { get; set; }
        public Guid Id { get; set; }
        public string Filename { get; set; }
        public TransferType Type { get; set; }
    }

    public class DownloadTxResponse
    {
        public Guid Id { get; set; }
        public string Filename { get; set; }
        public TransferType Type { get; set; }
        public long Bytes { get; set; }
        public int Parts { get; set; }
        public ResponseStatus ResponseStatus { get; set; }
    }

#pragma warning restore 1591 // Ignore missing ducmentation for now
}
