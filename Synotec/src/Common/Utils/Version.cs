/*
 * Models a three-part version number that can be bumped, printed in several layouts and compared.
 * The Rev methods add to one part and leave the others alone, while the New methods increment one
 * part and reset the lower parts to zero. IsGreaterThan, IsLessThan and IsEqualTo look only at
 * Major and Minor, whereas Equals and GetHashCode also include Build, so 1.2.3 and 1.2.9 are
 * IsEqualTo yet not Equals.
 */
using System;

namespace Synotec.Common.Utils
{
    public class Version
    {
        public Version(int major = 1, int minor = 0, int build = 0)
        {
            Major = major;
            Minor = minor;
            Build = build;
        }

        public int Major { get; set; }

        public int Minor { get; set; }

        public int Build { get; set; }

        public void RevMajor(int by = 1)
        {
            Major += by;
        }

        public void RevMinor(int by = 1)
        {
            Minor += by;
        }

        public void RevBuild(int by = 1)
        {
            Build += by;
        }

        public void NewMajor()
        {
            Major++;
            Minor = 0;
            Build = 0;
        }

        public void NewMinor()
        {
            Minor++;
            Build = 0;
        }

        public void NewBuild()
        {
            Build++;
        }

        public override string ToString()
        {
            return String.Format("{0}.{1}.{2}", Major, Minor, Build);
        }

        public string ToStringBuildConfigFormat()
        {
            return String.Format("{0}.{1}", Major, Minor);
        }

        /// <summary>
        /// Underscores replace the periods, giving 1_2_3 for version 1.2.3.
        /// </summary>
        public string ToSafeString()
        {
            return String.Format("{0}_{1}_{2}", Major, Minor, Build);
        }

        public string ToSafeStringMaMiOnly()
        {
            return String.Format("{0}_{1}", Major, Minor);
        }

        public bool IsGreaterThan(Version version)
        {
            // Major decides first and Minor counts only when the majors match, so 2.0 is greater
            // than 1.9.
            if (Major > version.Major)
                return true;
            else if (Major == version.Major && Minor > version.Minor)
                return true;
            
            return false;
        }

        public bool IsLessThan(Version version)
        {
            if (Major < version.Major)
                return true;
            else if (Major == version.Major && Minor < version.Minor)
                return true;

            return false;
        }

        public bool IsEqualTo(Version version)
        {
            if (Major == version.Major && Minor == version.Minor)
                return true;

            return false;
        }

        protected bool Equals(Version other)
        {
            return Major == other.Major && Minor == other.Minor && Build == other.Build;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact runtime type must match, so an instance of a derived class never equals a
            // plain Version with the same numbers.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((Version) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Example for 1.2.3: 1×397 xor 2 is 399, then 399×397 = 158,403 xor 3 is 158,400;
                // unchecked lets large products wrap instead of throwing.
                var hashCode = Major;
                hashCode = (hashCode*397) ^ Minor;
                hashCode = (hashCode*397) ^ Build;
                return hashCode;
            }
        }
    }
}
