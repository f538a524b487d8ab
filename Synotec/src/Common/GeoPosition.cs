/*
 * Extends a latitude/longitude point with altitude, accuracy, heading and other fix details. It
 * turns the position into either a compact space-separated data string or localised display text.
 * A zero value is treated as not known, and this decides both what is shown and which display
 * template is used.
 */
using Synotec.Common.Utils;
using ServiceStack;
using System;
using System.Web;
using System.Xml.Serialization;

namespace Synotec.Common
{
    public class GeoPosition : GeoPoint
    {
        public double Altitude { get; set; }
        public double Accuracy { get; set; }
        public double Heading { get; set; }
        public double Speed { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public DateTime? Timestamp { get; set; }

        /// <summary>
        /// Writes latitude, longitude, altitude, accuracy and heading, in that order, using
        /// SharedUtils.FormatCulture. Speed, title, subtitle and timestamp are not included.
        /// </summary>
        public string ToDataString()
        {
            return string.Format(SharedUtils.FormatCulture, "{0} {1} {2} {3} {4}", Latitude, Longitude, Altitude, Accuracy, Heading);
        }

        public string GetDisplayText(bool isWide, MeasurementType measurementType, bool latlngOnly = false)
        {
            string retVal = string.Empty;
            // Accuracy of zero or below, and altitude of exactly zero, show as Unknown. Other
            // values are converted to feet for Imperial and suffixed "ft" or "m".
            string strAccuracy = Accuracy <= 0 ? AppStrings.Current.Unknown : GeoUtils.TruncateDouble(measurementType == MeasurementType.Imperial ? SharedUtils.MeterToFoot(Accuracy) : Accuracy, 3, 4) + (measurementType == MeasurementType.Imperial ? "ft" : "m");
            string strAltitude = Altitude == 0 ? AppStrings.Current.Unknown : GeoUtils.TruncateDouble(measurementType == MeasurementType.Imperial ? SharedUtils.MeterToFoot(Altitude) : Altitude, 3, 4) + (measurementType == MeasurementType.Imperial ? "ft" : "m");
            // A position at exactly 0,0 counts as having no fix.
            if (Latitude == 0 && Longitude == 0)
            {
                if (latlngOnly)
                    return string.Empty;
                else
                    return AppStrings.Current.Unknown;
            }
            // Picks the first template whose condition holds. For example, altitude 0, heading 0
            // and accuracy 5 use GPSDisplay with just the accuracy. Any nonzero heading uses
            // GPSDisplay2, showing Unknown for an altitude of 0.
            if (latlngOnly || (Altitude == 0 && Accuracy == 0 && Heading == 0))
                retVal = string.Format("{0} {1}", GeoUtils.FormatGps(Latitude, "lat"), GeoUtils.FormatGps(Longitude, "lon"));
            else if (Altitude == 0 && Heading == 0)
                retVal = string.Format(AppStrings.Current.GPSDisplay, GeoUtils.FormatGps(Latitude, "lat"), GeoUtils.FormatGps(Longitude, "lon"), strAccuracy);
            else if (Heading == 0)
                retVal = string.Format(AppStrings.Current.GPSDisplay1, GeoUtils.FormatGps(Latitude, "lat"), GeoUtils.FormatGps(Longitude, "lon"), strAltitude, strAccuracy);
            else
                retVal = string.Format(AppStrings.Current.GPSDisplay2, GeoUtils.FormatGps(Latitude, "lat"), GeoUtils.FormatGps(Longitude, "lon"), strAltitude, strAccuracy, GeoUtils.FormatGps(Heading, "dir"));

            if (isWide)
            {
                retVal = retVal.Replace("\n", ", ");
            }
            return retVal;
        }
    }
}
