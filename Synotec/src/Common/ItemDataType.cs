/*
 * Nine data kinds for an item, from String at 0 to URL at 8.
 */
using System;

namespace Synotec.Common
{
    public enum ItemDataType
    {
        String,
        Number,
        DateTime,
        Image,
        Icon,
        LongText,
        GeoCoordinate,
        EmailAddress,
        URL
    };
}
