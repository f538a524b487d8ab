/*
 * Describes an outgoing REST call: URL, verb, format, headers and form data as KeyValue lists,
 * body and optional flags. The flags are nullable, so unset stays distinct from false.
 */
using System.Collections.Generic;

namespace Synotec.Common
{
    public class RESTRequest
    {
        public string Url { get; set; }
        public string Verb { get; set; }
        public RESTFormat Format { get; set; }
        public List<KeyValue> Headers { get; set; }
        public List<KeyValue> FormData { get; set; }
        public string Body { get; set; }
        public bool? UseAnswerText { get; set; }
        public bool? DisableDefaultQueryString { get; set; }
        public bool? IsProtectData { get; set; }
    }
}
