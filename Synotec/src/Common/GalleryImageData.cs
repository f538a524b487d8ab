/*
 * Image metadata whose date defaults to CoreTime.Now at construction.
 */
using System;

namespace Synotec.Common
{
    public class GalleryImageData
    {
        public string GeoData { get; set; }
        public DateTime ImageDate { get; set; } = CoreTime.Now;
    }
}
