// Stands in for the app code that the linked data-transfer files touch but that needs the rest of the
// app (SharedUtils, AppStrings, GeoUtils, NRosa): only the wire shape and the members those files call.
using System.Runtime.Serialization;

namespace Synotec.Common.Attributes { }
namespace Synotec.Common.ServiceModel.Server { }
namespace NRosa.Core.Model { }

namespace Synotec.Common.Utils
{
    internal static class SharedUtils
    {
        public static bool HasValue(this string s) => !string.IsNullOrEmpty(s);
    }
}

namespace Synotec.Common
{
    public class GeoPoint
    {
        public double Latitude { get; set; } = double.NaN;
        public double Longitude { get; set; } = double.NaN;
    }

    public class GeoPosition : GeoPoint
    {
        public double Altitude { get; set; }
        public double Accuracy { get; set; }
        public double Heading { get; set; }
        public double Speed { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public System.DateTime? Timestamp { get; set; }
    }
}

namespace Synotec.Common.ServiceModel.Screens
{
    [DataContract]
    public class ScreenDesignFontStyle
    {
        [DataMember(Name = "color")] public string Color { get; set; }
        [DataMember(Name = "decor")] public ScreenDesignFontDecor Decor { get; set; }
        [DataMember(Name = "size")] public ScreenDesignFontSize Size { get; set; }
    }
}
