/*
 * Request and response types for GET /mobile/v2/notifications; the request carries the access key,
 * user id and a LastChecked time, and the response returns push messages plus its own LastChecked.
 */
namespace Synotec.Common.ServiceModel.Mobile.v2
{
    using System;
    using System.Collections.Generic;
    using ServiceStack.ServiceInterface.ServiceModel;

    [Route("/mobile/v2/notifications", "GET")]
    public class NotificationTx
    {
        public string AccessKey { get; set; }
        public Int32 UserId { get; set; }
        public DateTime LastChecked { get; set; }
    }

    public class NotificationTxResponse
    {
        public List<PushMessageDto> Notifications { get; set; }
        public DateTime LastChecked { get; set; }
    }
}
