/*
 * Converts and analyses colours given as hex strings, using the nested RGB and HSB structs for the
 * arithmetic. Each analysis method first parses the hex through ToRGB. RGB keeps channels as
 * doubles on the 0–255 scale and prints them back as "#RRGGBB" via RGB.ToString.
 * ComplementaryColor is the one path that goes from RGB to HSB and back. NormaliseColorHex yields
 * lowercase digits without '#', while RGB.ToString yields uppercase digits with it.
 */
using Synotec.Common.Utils;
using System;
using System.IO;
using System.Linq;
using Android.Graphics;

namespace Synotec.Common.Utils
{
    public static class ColorUtils
    {

        /// <summary>
        /// Returns null for empty input or "transparent". Otherwise it drops a leading '#' and
        /// lowercases, so "#ABC" becomes "aabbcc".
        /// </summary>
        public static string NormaliseColorHex(this string hexString)
        {
            if (!SharedUtils.HasValue(hexString) || SharedUtils.FastEqualsIgnoreCase(hexString, "transparent"))
                return null;

            string hexStringStripped = (hexString.StartsWith("#")) ? hexString.Substring(1) : hexString;
            /* Android can't parse the short version :( so need to be normalised by repeating each char twice */
            if (hexStringStripped.Length == 3)
                hexStringStripped = hexStringStripped[0].ToString() + hexStringStripped[0].ToString() + hexStringStripped[1].ToString() + hexStringStripped[1].ToString() + hexStringStripped[2].ToString() + hexStringStripped[2].ToString();

            return hexStringStripped.ToLowerSafe();
        }

        /// <summary>
        /// Images and videos are matched first. Otherwise the extension is taken without its dot,
        /// lowercased, and passed through StripQueryString before the switch; unknown extensions
        /// give defaultColor.
        /// </summary>
        public static string GetColorForFileType(this string filename, string defaultColor)
        {
            if (SharedUtils.IsImageFile(filename))
                return "#ffb300";
            if (SharedUtils.IsVideoFile(filename))
                return "#f76e00";

            var extension = System.IO.Path.GetExtension(filename).Replace(".", string.Empty).ToLowerSafe().StripQueryString();
            switch (extension)
            {
                case "pdf":
                    return "#d9261c";
                case "doc":
                case "docx":
                    return "#2a5596";
                case "xls":
                case "xlsx":
                    return "#1d6e42";
                default:
                    return defaultColor;
            }
        }

        /// <summary>
        /// Perceived brightness weights the squared channels (the weights sum to 1) and takes the
        /// root. White gives 255 and "#808080" gives 128. Only values above 165 count as light.
        /// </summary>
        public static bool IsLightColor(this string rgbHex)
        {
            return ToRGB(rgbHex).PerceivedBrightness() > 165;
        }

        public static string ToGray(this string rgbHex)
        {
            var rgb = ToRGB(rgbHex);
            // Each weighted term is truncated separately, so white sums to 76 + 149 + 29 = 254 and
            // returns "#FEFEFE".
            int gray = (int)(rgb.R * 0.299) + (int)(rgb.G * 0.587) + (int)(rgb.B * 0.114);
            return new RGB(gray, gray, gray).ToString();
        }

        /// <summary>
        /// Removes every '#', then reads the first six hex digits; characters after the sixth are
        /// ignored. A shorter string, such as the three-digit form, throws, so run short forms
        /// through NormaliseColorHex first.
        /// </summary>
        public static RGB ToRGB(this string rgbHex)
        {
            rgbHex = rgbHex.Replace("#", string.Empty);
            return new RGB()
            {
                R = (byte)Convert.ToUInt32(rgbHex.Substring(0, 2), 16),
                G = (byte)Convert.ToUInt32(rgbHex.Substring(2, 2), 16),
                B = (byte)Convert.ToUInt32(rgbHex.Substring(4, 2), 16)
            };
        }

        public static string ComplementaryColor(string rgbHex)
        {
            RGB rgb = ToRGB(rgbHex);
            byte average = (byte)((rgb.R + rgb.G + rgb.B) / 3.0);
            double rdiff = Math.Abs(rgb.R - average);
            double gdiff = Math.Abs(rgb.G - average);
            double bdiff = Math.Abs(rgb.B - average);
            // A near-grey colour, with every channel within 20 of the average, has no usable hue.
            // One of two fixed colours is substituted instead, chosen by whether the average is
            // below 123.
            if (rdiff < 20 && gdiff < 20 && bdiff < 20)
            {
                if (average < 123)
                    rgb = new RGB { R = 220, G = 230, B = 50 };
                else
                    rgb = new RGB { R = 255, G = 255, B = 50 };
            }
            RGB newRGB = new RGB() { R = rgb.R, G = rgb.G, B = rgb.B };
            HSB hsb = newRGB.ConvertToHSB();
            // Rotating the hue by 180 keeps it in [0, 360). For example, "#FF0000" has H 0, which
            // becomes 180 and converts back to "#00FFFF".
            hsb.H = (hsb.H < 180) ? hsb.H + 180 : hsb.H - 180;
            newRGB = hsb.ConvertToRGB();
            return newRGB.ToString();
        }

        public struct RGB
        {
            public double R;
            public double G;
            public double B;

            public RGB(double r, double g, double b)
            {
                this.R = r;
                this.G = g;
                this.B = b;
            }

            public int PerceivedBrightness()
            {
                return (int)(Math.Sqrt(R * R * .299 + G * G * .587 + B * B * .114));
            }

            /// <summary>
            /// Hue follows the hexcone rule for whichever channel is largest, with ties favouring
            /// red, then green, and lands in [0, 360). Brightness stays on the 0–255 scale and
            /// saturation runs 0–1. A grey input gives H and S of 0.
            /// </summary>
            public HSB ConvertToHSB()
            {
                double r = this.R;
                double g = this.G;
                double b = this.B;

                double max = Max3(r, g, b);
                double min = Min3(r, g, b);
                double diff = max - min;
                double unscalediffHue = 0;
                if (diff != 0)
                {
                    if (max == r)
                    {
                        unscalediffHue = (g - b) / diff;
                    }
                    else if (max == g)
                    {
                        unscalediffHue = (b - r) / diff + 2;
                    }
                    else
                    {
                        unscalediffHue = (r - g) / diff + 4;
                    }
                }
                double h = unscalediffHue * 60;
                if (h < 0)
                {
                    h += 360;
                }

                double br = max;
                double s = 0.0;
                if (diff != 0)
                {
                    s = diff / br;
                }

                return new HSB() { H = h, S = s, B = br };
            }

            /// <summary>
            /// Channels are truncated to byte, not rounded, so 127.9 prints as 7F.
            /// </summary>
            public override string ToString()
            {
                return "#" + ((byte)this.R).ToString("X2") + ((byte)this.G).ToString("X2") + ((byte)this.B).ToString("X2");
            }

            internal static double Max3(double d1, double d2, double d3)
            {
                if (d1 > d2) return Math.Max(d1, d3);
                return Math.Max(d2, d3);
            }

            internal static double Min3(double d1, double d2, double d3)
            {
                if (d1 < d2) return Math.Min(d1, d3);
                return Math.Min(d2, d3);
            }
        }

        public struct HSB
        {
            public double H;
            public double S;
            public double B;

            /// <summary>
            /// Expects H in [0, 360], S in [0, 1] and B on the 0–255 scale, as ConvertToHSB
            /// produces. A hue outside that range matches no branch, so all three channels come out
            /// as B - C.
            /// </summary>
            public RGB ConvertToRGB()
            {
                double C = B * S;
                double hdash = H / 60.0;
                double X = C * (1 - Math.Abs((hdash % 2) - 1));
                double r1 = 0;
                double g1 = 0;
                double b1 = 0;
                if (hdash >= 0 && hdash < 1)
                {
                    r1 = C;
                    g1 = X;
                    b1 = 0;
                }
                else if (hdash >= 1 && hdash < 2)
                {
                    r1 = X;
                    g1 = C;
                    b1 = 0;
                }
                else if (hdash >= 2 && hdash < 3)
                {
                    r1 = 0;
                    g1 = C;
                    b1 = X;
                }
                else if (hdash >= 3 && hdash < 4)
                {
                    r1 = 0;
                    g1 = X;
                    b1 = C;
                }
                else if (hdash >= 4 && hdash < 5)
                {
                    r1 = X;
                    g1 = 0;
                    b1 = C;
                }
                else if (hdash >= 5 && hdash <= 6)
                {
                    r1 = C;
                    g1 = 0;
                    b1 = X;
                }

                // m lifts every channel so that the largest one equals B.
                double m = B - C;
                return new RGB() { R = r1 + m, G = g1 + m, B = b1 + m };
            }
        }
    }
}
