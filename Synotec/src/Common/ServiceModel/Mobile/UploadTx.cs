namespace Synotec.Common.ServiceModel.Mobile
{
    using System;
    using ServiceStack.ServiceInterface.ServiceModel;

#pragma warning disable 1591 // Ignore missing ducmentation for now

    /// <summary>
    /// Asks for the part plan of a file to upload; each part then goes to
    /// upload/{UploadName}.part{n}, whose answer is an UploadTxResponse too.
    /// </summary>
    [Route("/mobile/v2/upload", "POST")]
    public class UploadTx
    {
        public string AccessKey { get; set; }
        public Guid Id { get; set; }
        public string Filename { get; set; }
        public TransferType Type { get; set; }
        public int Bytes { get; set; }
    }

    public class UploadTxResponse
    {
        public string UploadName { get; set; }
        public int ChunkSize { get; set; }
        public int Parts { get; set; }
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Answer of a direct file post (files/{TransferType}).
    /// </summary>
    public class FileTxResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
    }

#pragma warning restore 1591 // Ignore missing ducmentation for now
}
