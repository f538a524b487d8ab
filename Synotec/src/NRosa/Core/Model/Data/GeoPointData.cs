/*
 * Stores a location answer as "lat lon [alt acc heading]" text, with an optional address after a
 * bar. Uncast builds that text and Cast parses it, and Clone goes through both of them.
 */
using System;
using Synotec.Common;

namespace NRosa.Core.Model.Data
{
    /// <summary>
    /// A location answer. Value is a GeoPosition; the text form is the position's data string,
    /// followed by "|" and the address's data string when there is an address.
    /// </summary>
    public class GeoPointData : IAnswerData
    {
        public GeoPointData() { }

        public GeoPointData(GeoPosition position, GeoAddress address)
        {
            Value = position;
            Address = address;
        }

        public object Value { get; set; }

        public GeoAddress Address { get; set; }

        public string GetDisplayText() => (Uncast().Value as string);

        public object UnPack() => Value;

        /// <summary>
        /// Cloning goes through the text form, so the copy is a separate object built from the same
        /// data.
        /// </summary>
        public IAnswerData Clone() => Cast(Uncast());

        public UncastData Uncast()
        {
            // If there is no position, the text is null and the address is dropped as well.
            var text = (Value as GeoPosition)?.ToDataString();
            if (text != null && Address != null)
                text += "|" + Address.ToDataString();
            return new UncastData(text);
        }

        public IAnswerData Cast(UncastData data)
        {
            var text = data.Value as string ?? string.Empty;
            var bar = text.IndexOf('|');
            // Only the part before the first bar is read as numbers separated by spaces.
            var parts = (bar < 0 ? text : text.Substring(0, bar)).Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Without both a latitude and a longitude, no answer is returned.
            if (parts.Length < 2)
                return null;
            // Missing trailing parts become 0, so "12.5 -3.25 100" gives altitude 100 and an
            // accuracy and heading of 0.
            double Part(int i) => i < parts.Length ? double.Parse(parts[i], System.Globalization.CultureInfo.InvariantCulture) : 0;
            var position = new GeoPosition { Latitude = Part(0), Longitude = Part(1), Altitude = Part(2), Accuracy = Part(3), Heading = Part(4) };
            return new GeoPointData(position, bar < 0 ? null : GeoAddress.FromDataString(text.Substring(bar + 1)));
        }
    }
}
