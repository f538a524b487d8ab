/*
 * Push notification payload whose members carry one-letter ServiceStack aliases. GetKey builds a
 * text key from the related id, title and body.
 */
using ServiceStack.DataAnnotations;
using System;


namespace Synotec.Common
{
    public class PushMessageDto
    {
        [Alias("T")] public string Title { get; set; }

        [Alias("B")] public string Body { get; set; }

        [Alias("Y")] public PushMessageType Type { get; set; }

        [Alias("R")] public Guid? RelatedId { get; set; }

        [Alias("E")]
        public int? ExpirySecs { get; set; }

        [Alias("S")] public bool? Sound { get; set; }

        [Alias("D")] public DateTime? Received { get; set; }

        [Alias("U")] public string Url { get; set; }

        /// <summary>
        /// Joins related id, title and body with colons and puts Guid.Empty or empty text in place
        /// of nulls, so messages with the same three values share a key.
        /// </summary>
        public string GetKey()
        {
            return $"{this.RelatedId ?? Guid.Empty}:{(Title ?? string.Empty)}:{Body ?? string.Empty}";
        }
    }

}
