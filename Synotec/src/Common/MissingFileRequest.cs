/*
 * Lists file names missing for one entry, with the request date.
 */
using System;
using System.Collections.Generic;

namespace Synotec.Common
{
    public class MissingFileRequest
    {
        public Guid EntryId { get; set; }
        public DateTime RequestDate { get; set; }
        public List<string> FileNames { get; set; }
    }
}
