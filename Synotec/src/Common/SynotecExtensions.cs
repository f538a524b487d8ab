using System.Collections.Generic;

namespace Synotec
{
    /// <summary>
    /// Extensions whose names ServiceStack also has; in the root namespace they are found first
    /// from all Synotec code, so calls are not ambiguous.
    /// </summary>
    public static class SynotecExtensions
    {
        public static string ToLowerSafe(this string s) => s?.ToLowerInvariant();

        public static string ToUpperSafe(this string s) => s?.ToUpperInvariant();

        public static string ToUpperSafe(this char c) => char.ToUpperInvariant(c).ToString();

        public static void AddIfNotExists<T>(this List<T> list, T item)
        {
            if (!list.Contains(item))
                list.Add(item);
        }

        public static bool IsNullOrEmpty(this string s) => string.IsNullOrEmpty(s);

        public static bool IsNullOrEmpty<T>(this ICollection<T> items) => items == null || items.Count == 0;
    }
}
