/*
 * Holds a postal address as seven string parts and converts it to and from one pipe-separated
 * string. ToDataString writes the fields in the same order that FromDataString reads them back.
 * GetDisplayText fills the localised address template from the same fields.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Synotec.Common;
using ServiceStack;
using Newtonsoft.Json;

namespace Synotec.Common
{
    public class GeoAddress
    {
        public string SubThoroughFare { get; set; }
        public string ThoroughFare { get; set; }
        public string Locality { get; set; }
        public string SubAdminArea { get; set; }
        public string AdminArea { get; set; }
        public string PostalCode { get; set; }
        public string CountryISO { get; set; }

        /// <summary>
        /// Null, or a string with no '|', gives null. Because at least one pipe is present, the
        /// split always yields two or more items. Missing trailing parts stay null, so "a|b" sets
        /// only the first two fields.
        /// </summary>
        public static GeoAddress FromDataString(string geoString)
        {
            if (string.IsNullOrEmpty(geoString) || !geoString.Contains("|"))
                return null;

            var items = geoString.Split('|');
            return new GeoAddress()
            {
                SubThoroughFare = items.Length > 0 ? items[0] : null,
                ThoroughFare = items.Length > 1 ? items[1] : null,
                Locality = items.Length > 2 ? items[2] : null,
                SubAdminArea = items.Length > 3 ? items[3] : null,
                AdminArea = items.Length > 4 ? items[4] : null,
                PostalCode = items.Length > 5 ? items[5] : null,
                CountryISO = items.Length > 6 ? items[6] : null
            };
        }

        /// <summary>
        /// A null field is written as an empty string, so after a round trip through FromDataString
        /// that field holds "" rather than null.
        /// </summary>
        public string ToDataString()
        {
            return string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}", SubThoroughFare, ThoroughFare, Locality, SubAdminArea, AdminArea, PostalCode, CountryISO);
        }

        /// <summary>
        /// SubAdminArea is not passed, so template placeholders 0 to 5 map to SubThoroughFare,
        /// ThoroughFare, Locality, AdminArea, PostalCode and CountryISO. The wide form puts the
        /// template on one line by replacing each newline with ", ".
        /// </summary>
        public string GetDisplayText(bool isWide)
        {
            string format = AppStrings.Current.AddressDisplay;
            if (isWide)
            {
                format = format.Replace("\n", ", ");
            }

            return string.Format(format, SubThoroughFare, ThoroughFare, Locality, AdminArea, PostalCode, CountryISO);
        }
    }
}
