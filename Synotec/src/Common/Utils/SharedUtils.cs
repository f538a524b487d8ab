using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using ServiceStack.Text;

namespace Synotec.Common.Utils
{
    /// <summary>
    /// Shared helpers; most are extension methods and are also called statically.
    /// </summary>
    public static class SharedUtils
    {
        const string MEDIA_DATE_FORMAT = "yyMMddHHmmssffffff";

        static readonly Regex UnicodeSequenceRegex = new Regex(@"\\u([0-9a-fA-F]{4})", RegexOptions.Compiled);
        static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled);
        static readonly Regex UrlRegex = new Regex(@"(https?|ftp)://[^\s""'<>|]+", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        static readonly Regex MentionsRegex = new Regex(@"\b(Synotec|NRosa|JavaRosa)(\.[\w.]+)?[:.]?\s*", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        static readonly Regex IndexRegex = new Regex(@"\[([a-zA-Z_0-9 ]+)\]", RegexOptions.Compiled);

        /// <summary>
        /// Numbers in data strings are written and read culture-invariant.
        /// </summary>
        public static CultureInfo FormatCulture => CultureInfo.InvariantCulture;

        /// <summary>
        /// File extension (lower case, no dot) to MIME type.
        /// </summary>
        public static Dictionary<string, string> MimeTypes { get; } = new Dictionary<string, string>
        {
            { "jpg", "image/jpeg" }, { "jpeg", "image/jpeg" }, { "png", "image/png" }, { "gif", "image/gif" },
            { "bmp", "image/bmp" }, { "webp", "image/webp" }, { "svg", "image/svg+xml" }, { "tif", "image/tiff" }, { "tiff", "image/tiff" },
            { "mp4", "video/mp4" }, { "3gp", "video/3gpp" }, { "mov", "video/quicktime" }, { "avi", "video/x-msvideo" }, { "webm", "video/webm" },
            { "mp3", "audio/mpeg" }, { "m4a", "audio/mp4" }, { "aac", "audio/aac" }, { "wav", "audio/wav" }, { "ogg", "audio/ogg" }, { "amr", "audio/amr" },
            { "pdf", "application/pdf" }, { "txt", "text/plain" }, { "csv", "text/csv" }, { "htm", "text/html" }, { "html", "text/html" },
            { "xml", "text/xml" }, { "json", "application/json" }, { "zip", "application/zip" }, { "rtf", "application/rtf" },
            { "doc", "application/msword" }, { "docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
            { "xls", "application/vnd.ms-excel" }, { "xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { "ppt", "application/vnd.ms-powerpoint" }, { "pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" },
        };

        static readonly string[] ImageExtensions = { "jpg", "jpeg", "png", "gif", "bmp", "webp", "svg", "tif", "tiff" };
        static readonly string[] VideoExtensions = { "mp4", "3gp", "mov", "avi", "webm", "mkv", "m4v" };

        public static bool HasValue(this string s) => !string.IsNullOrEmpty(s);

        public static bool HasValue(this Guid g) => g != Guid.Empty;

        public static bool HasValues<T>(this IEnumerable<T> items) => items != null && items.Any();

        public static bool IsTrue(this bool? value) => value == true;

        public static bool In<T>(this T value, params T[] values) => values != null && values.Contains(value);

        public static bool InIgnoreCase(this string value, params string[] values) => values != null && values.Any(v => v.FastEqualsIgnoreCase(value));

        /// <summary>
        /// Ordinal comparison, ignoring case unless caseSensitive; two nulls are equal.
        /// </summary>
        public static bool FastEqualsIgnoreCase(this string a, string b, bool caseSensitive = false) =>
            string.Equals(a, b, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);

        public static bool ContainsIgnoreCase(this string s, string part) => s != null && part != null && s.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;

        public static int LengthSafe(this string s) => s?.Length ?? 0;

        /// <summary>
        /// Substring clamped to the string; null for null.
        /// </summary>
        public static string SubstringSafe(this string s, int start, int? length = null)
        {
            if (s == null)
                return null;
            start = Math.Max(0, Math.Min(start, s.Length));
            var len = Math.Max(0, Math.Min(length ?? s.Length - start, s.Length - start));
            return s.Substring(start, len);
        }

        /// <summary>
        /// The index just past the first occurrence of value, or -1.
        /// </summary>
        public static int IndexAfter(string s, string value)
        {
            if (s == null || value == null)
                return -1;
            var i = s.IndexOf(value, StringComparison.OrdinalIgnoreCase);
            return i < 0 ? -1 : i + value.Length;
        }

        public static string TrimWithEllipse(string s, int maxChars) => s != null && s.Length > maxChars ? s.Substring(0, Math.Max(0, maxChars - 1)) + "…" : s;

        /// <summary>
        /// Turns the escaped "\n" of cell texts into line breaks.
        /// </summary>
        public static string ConvertNewLines(this string s) => s?.Replace("\\r\\n", "\n").Replace("\\n", "\n");

        public static string StripQueryString(this string s)
        {
            var i = s?.IndexOf('?') ?? -1;
            return i < 0 ? s : s.Substring(0, i);
        }

        /// <summary>
        /// Removes the product and engine names (and the type names they prefix) from a message
        /// shown to users.
        /// </summary>
        public static string StripSynotecMentions(this string msg) => msg == null ? null : MentionsRegex.Replace(msg, string.Empty).Trim();

        public static string EscapeJson(this string s)
        {
            if (s == null)
                return null;
            var sb = new StringBuilder(s.Length);
            foreach (var c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ')
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else
                            sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Turns "\uXXXX" sequences into their characters.
        /// </summary>
        public static string DecodeUnicodeSequences(string s) =>
            s == null ? null : UnicodeSequenceRegex.Replace(s, m => ((char)int.Parse(m.Groups[1].Value, NumberStyles.HexNumber)).ToString());

        public static string DecodeUrlString(this string s) => s == null ? null : WebUtility.UrlDecode(s);

        /// <summary>
        /// The digits of a phone number (with a leading "+" kept); "0" when there are none.
        /// </summary>
        public static string ExtractPhone(this string s)
        {
            if (!s.HasValue())
                return "0";
            var digits = new string(s.Where(char.IsDigit).ToArray());
            if (digits.Length == 0)
                return "0";
            return (s.TrimStart().StartsWith("+") ? "+" : string.Empty) + digits;
        }

        public static string ToValidFileName(this string s)
        {
            if (s == null)
                return null;
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { ':', '*', '?', '"', '<', '>', '|', '/', '\\' }).ToArray();
            return new string(s.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// string.Format with each argument URL-encoded, for building query strings.
        /// </summary>
        public static string FormatSafe(string format, params object[] args) =>
            string.Format(format, args.Select(a => (object)WebUtility.UrlEncode(Convert.ToString(a, CultureInfo.InvariantCulture))).ToArray());

        /// <summary>
        /// The column of a "[n]" or "[name]" placeholder index: a number is the column itself, a
        /// name is looked up in the headers; -1 when neither.
        /// </summary>
        public static int ParseIndex(string placeholder, List<HeaderConfig> headers = null)
        {
            if (!placeholder.HasValue())
                return -1;
            var m = IndexRegex.Match(placeholder);
            var key = (m.Success ? m.Groups[1].Value : placeholder).Trim();
            if (int.TryParse(key, NumberStyles.Integer, CultureInfo.InvariantCulture, out var index))
                return index;
            return headers?.FindIndex(h => h.Name.FastEqualsIgnoreCase(key)) ?? -1;
        }

        /// <summary>
        /// The data name of a "{{name}}" placeholder; with stripIndex the trailing "[...]" column
        /// index is dropped.
        /// </summary>
        public static string ExtractDataName(string placeholder, bool stripIndex)
        {
            var name = FormulaUtils.ExtractDataName(placeholder);
            if (stripIndex && name != null)
            {
                var i = name.IndexOf('[');
                if (i >= 0)
                    name = name.Substring(0, i);
            }
            return name;
        }

        public static double ParseDoubleSafe(this string s) => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;

        public static int ParseIntSafe(this string s, int defaultValue = 0) => int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : defaultValue;

        public static bool? ToBoolOrNull(this string s) => bool.TryParse(s?.Trim(), out var b) ? b : null;

        public static double? ToDoubleOrNull(this string s) => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;

        public static int? ToIntOrNull(this string s) => int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : null;

        public static Guid? ToGuidOrNull(this string s) => Guid.TryParse(s, out var g) ? g : null;

        public static bool IsValidUrl(this string s) => s.HasValue() && Uri.TryCreate(s.Trim(), UriKind.Absolute, out var uri) && uri.Host.HasValue();

        public static bool IsHttpUrl(this string s) => s.IsValidUrl() && (s.Trim().StartsWith("http://", StringComparison.OrdinalIgnoreCase) || s.Trim().StartsWith("https://", StringComparison.OrdinalIgnoreCase));

        public static bool IsValidEmail(this string s) => s.HasValue() && EmailRegex.IsMatch(s.Trim());

        static string Extension(string fileName) => Path.GetExtension(fileName.StripQueryString() ?? string.Empty).TrimStart('.').ToLowerInvariant();

        public static bool IsImageFile(string fileName) => ImageExtensions.Contains(Extension(fileName));

        public static bool IsVideoFile(string fileName) => VideoExtensions.Contains(Extension(fileName));

        public static string GetFileMimeType(this string fileName) => MimeTypes.TryGetValue(Extension(fileName), out var mime) ? mime : "application/octet-stream";

        /// <summary>
        /// Media answers are "fileName|geo"; this is the file name.
        /// </summary>
        public static string GetMediaFileName(this string value)
        {
            var i = value?.IndexOf('|') ?? -1;
            return i < 0 ? value : value.Substring(0, i);
        }

        /// <summary>
        /// The geo data string of a media answer ("fileName|geo"); null when it has none.
        /// </summary>
        public static string GetMediaGeo(string value)
        {
            var i = value?.IndexOf('|') ?? -1;
            return i < 0 ? null : value.Substring(i + 1);
        }

        /// <summary>
        /// Captured media are named by their creation time (yyMMddHHmmssffffff); null for other names.
        /// </summary>
        public static DateTime? GetMediaCreateDate(this string value)
        {
            var name = Path.GetFileNameWithoutExtension(value.GetMediaFileName() ?? string.Empty);
            return DateTime.TryParseExact(name, MEDIA_DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
        }

        /// <summary>
        /// {site}/media/{providerId}/{entryId}/{fileName}; without an entry id only the provider's
        /// prefix, which FormEntry looks for in media URLs.
        /// </summary>
        public static string GetEntryMediaUrl(string siteRoot, int providerId, Guid? entryId, string fileName)
        {
            var prefix = $"{siteRoot}/media/{providerId}/";
            return entryId.HasValue ? $"{prefix}{entryId.Value:D}/{fileName}" : prefix;
        }

        /// <summary>
        /// The first web address in the text, or the text itself when it holds none.
        /// </summary>
        public static string GetHyperlink(this string s)
        {
            if (!s.HasValue())
                return s;
            var m = UrlRegex.Match(s);
            return m.Success ? m.Value : s;
        }

        /// <summary>
        /// The web address in the text when it points at an image; null otherwise.
        /// </summary>
        public static string GetImageHyperlink(string s)
        {
            var m = s.HasValue() ? UrlRegex.Match(s) : Match.Empty;
            return m.Success && IsImageFile(m.Value) ? m.Value : null;
        }

        /// <summary>
        /// Splits "scheme://user:password@host/..." into the credentials and the url without them.
        /// </summary>
        public static UrlInfo GetUrlAndCredentials(this string url)
        {
            var info = new UrlInfo { RawUrl = url, CleanUrl = url };
            if (!url.HasValue())
                return info;
            info.IsFtp = url.TrimStart().StartsWith("ftp", StringComparison.OrdinalIgnoreCase);
            var schemeEnd = url.IndexOf("://", StringComparison.Ordinal);
            var hostStart = schemeEnd < 0 ? 0 : schemeEnd + 3;
            var slash = url.IndexOf('/', hostStart);
            var at = url.LastIndexOf('@', slash < 0 ? url.Length - 1 : slash);
            if (at >= hostStart)
            {
                var credentials = url.Substring(hostStart, at - hostStart).Split(new[] { ':' }, 2);
                info.Username = WebUtility.UrlDecode(credentials[0]);
                info.Password = credentials.Length > 1 ? WebUtility.UrlDecode(credentials[1]) : null;
                info.CleanUrl = url.Substring(0, hostStart) + url.Substring(at + 1);
            }
            return info;
        }

        /// <summary>
        /// The name=value pairs after "?", URL-decoded.
        /// </summary>
        public static List<KeyValue> GetUrlQueryParams(this string url)
        {
            var i = url?.IndexOf('?') ?? -1;
            return i < 0 ? new List<KeyValue>() : ParseKeyValues(url.Substring(i + 1));
        }

        /// <summary>
        /// Field values a screen interaction passes to a form: "name=value" pairs joined by "&amp;".
        /// </summary>
        public static List<KeyValue> ParseKeyValuesForScreenParams(string keyValues) => ParseKeyValues(keyValues);

        static List<KeyValue> ParseKeyValues(string text) =>
            (text ?? string.Empty).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2))
                .Select(p => new KeyValue(WebUtility.UrlDecode(p[0]).Trim(), p.Length > 1 ? WebUtility.UrlDecode(p[1]) : string.Empty))
                .ToList();

        public static string NormaliseColorHex(string hex) => hex.NormaliseColorHex();

        public static double MeterToFoot(double meters) => meters * 3.28084;

        public static double MeterToFoot(this int meters) => meters * 3.28084;

        public static string ToFileSizeText(this long bytes)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double size = bytes;
            var unit = 0;
            while (size >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return unit == 0 ? $"{bytes} B" : size.ToString("0.#", CultureInfo.InvariantCulture) + " " + units[unit];
        }

        public static bool IsJson(this RESTFormat format) => format == RESTFormat.Json || format == RESTFormat.RawJson;

        /// <summary>
        /// Full is the highest user type, Edge the lowest.
        /// </summary>
        public static bool IsSameOrHigher(this UserType userType, UserType required) => (int)userType <= (int)required;

        /// <summary>
        /// A copy made through a JSV round trip.
        /// </summary>
        public static T DeepClone<T>(this T obj) => obj == null ? obj : TypeSerializer.DeserializeFromString<T>(TypeSerializer.SerializeToString(obj));

        public static string ToLogString(this Exception ex) => ex?.ToString();

        /// <summary>
        /// True when the server could not be reached at all (no connection, name or connect
        /// failure, time-out), looking through inner exceptions.
        /// </summary>
        public static bool IsConnectionFailure(this Exception ex)
        {
            for (var e = ex; e != null; e = e.InnerException)
            {
                if (e is SocketException || e is HttpRequestException || e is TimeoutException)
                    return true;
                if (e is WebException we && we.Status.In(WebExceptionStatus.ConnectFailure, WebExceptionStatus.NameResolutionFailure,
                    WebExceptionStatus.Timeout, WebExceptionStatus.ProxyNameResolutionFailure, WebExceptionStatus.ConnectionClosed, WebExceptionStatus.SendFailure))
                    return true;
                var flag = e.GetType().GetProperty("IsConnectionFailure");
                if (flag?.PropertyType == typeof(bool) && (bool)flag.GetValue(e))
                    return true;
            }
            return false;
        }

        public static string AttributeValueOrEmpty(this XElement element, string name) => element?.Attribute(name)?.Value ?? string.Empty;

        public static void SetRequestHeaders(this HttpWebRequest request, List<KeyValue> headers)
        {
            if (headers == null)
                return;
            foreach (var h in headers.Where(h => h.Key.HasValue()))
            {
                if (h.Key.FastEqualsIgnoreCase("Content-Type"))
                    request.ContentType = h.Val;
                else if (h.Key.FastEqualsIgnoreCase("Accept"))
                    request.Accept = h.Val;
                else if (h.Key.FastEqualsIgnoreCase("User-Agent"))
                    request.UserAgent = h.Val;
                else
                    request.Headers[h.Key] = h.Val;
            }
        }

        public static void AddRangeIfNotExists<T>(this List<T> list, IEnumerable<T> items)
        {
            if (items == null)
                return;
            foreach (var item in items)
                if (!list.Contains(item))
                    list.Add(item);
        }

        public static bool ContainsAll<T>(this List<T> list, IEnumerable<T> items) => items == null || items.All(list.Contains);

        /// <summary>
        /// Pushes only non-null items.
        /// </summary>
        public static void PushSafe<T>(this Stack<T> stack, T item)
        {
            if (item != null)
                stack.Push(item);
        }

        public static bool PopSafe<T>(this Stack<T> stack, out T item)
        {
            if (stack != null && stack.Count > 0)
            {
                item = stack.Pop();
                return true;
            }
            item = default;
            return false;
        }

        /// <summary>
        /// Sorts in place, stable, by each sort order in turn; cells compare by their header's
        /// type: numbers and dates (dateFormat first) by value, others as text ignoring case.
        /// </summary>
        public static void FastSort<T>(this List<T> rows, List<HeaderConfig> headers, List<RowSortOrder> sortOrder, string dateFormat = null) where T : RowData
        {
            var orders = sortOrder?.Where(o => o != null && o.Type != RowSortType.None && o.Header >= 0).ToList();
            if (rows == null || !orders.HasValues())
                return;
            IOrderedEnumerable<T> sorted = null;
            foreach (var order in orders)
            {
                var type = headers != null && order.Header < headers.Count ? headers[order.Header].DataType : ItemDataType.String;
                Func<T, SortKey> key = r => new SortKey(r.CellString(order.Header), type, dateFormat);
                if (sorted == null)
                    sorted = order.Type == RowSortType.Desc ? rows.OrderByDescending(key) : rows.OrderBy(key);
                else
                    sorted = order.Type == RowSortType.Desc ? sorted.ThenByDescending(key) : sorted.ThenBy(key);
            }
            var result = sorted.ToList();
            rows.Clear();
            rows.AddRange(result);
        }

        struct SortKey : IComparable<SortKey>
        {
            readonly string _text;
            readonly double? _number;

            public SortKey(string text, ItemDataType type, string dateFormat)
            {
                _text = text ?? string.Empty;
                _number = null;
                if (type == ItemDataType.Number)
                    _number = text.ToDoubleOrNull();
                else if (type == ItemDataType.DateTime)
                {
                    if (dateFormat.HasValue() && DateTime.TryParseExact(text, dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
                        _number = d.Ticks;
                    else
                    {
                        var ticks = RowData.ValueAsNum(text, type, double.NaN);
                        _number = double.IsNaN(ticks) ? null : ticks;
                    }
                }
            }

            public int CompareTo(SortKey other)
            {
                if (_number.HasValue && other._number.HasValue)
                    return _number.Value.CompareTo(other._number.Value);
                if (_number.HasValue != other._number.HasValue)
                    return _number.HasValue ? 1 : -1;
                return string.Compare(_text, other._text, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// The rows that pass every filter, each value (of valueColumn) once. Values in
        /// alwaysShowValues are kept whatever the filters say; values in previousAnswersToFilter
        /// are left out. convertStringCols is accepted for formula sources, whose values are
        /// compared as text like all others.
        /// </summary>
        public static List<T> FilterAndDistinct<T>(this List<T> rows, List<RowFormula> filters, List<HeaderConfig> headers, List<string> alwaysShowValues = null,
            int valueColumn = 0, HashSet<string> previousAnswersToFilter = null, string dateFormat = null, bool convertStringCols = false) where T : RowData
        {
            if (rows == null)
                return null;
            var seen = new HashSet<string>();
            var result = new List<T>();
            foreach (var row in rows)
            {
                var value = row.CellString(valueColumn) ?? string.Empty;
                if (previousAnswersToFilter != null && previousAnswersToFilter.Contains(value))
                    continue;
                if (!(alwaysShowValues?.Contains(value) == true) && filters != null && !filters.All(f => f.IsTrue(row, headers, dateFormat)))
                    continue;
                if (seen.Add(value))
                    result.Add(row);
            }
            return result;
        }
    }
}
