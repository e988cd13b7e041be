// Stand-in for GW.Basic, written from this program's callers: the extension methods.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Http;

namespace GW.Basic.Extensions
{
    /// <summary>
    /// What a request's headers say about the caller.
    /// </summary>
    public class HeaderInfo
    {
        /// <summary>
        /// The login token (header "token").
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// The language (header "lang").
        /// </summary>
        public string Lang { get; set; }
    }

    /// <summary>
    /// The device, system and browser that the User-Agent names.
    /// </summary>
    public class UserDeviceInfo
    {
        /// <summary>
        /// Device family.
        /// </summary>
        public string Device { get; set; }

        /// <summary>
        /// Operating system and version.
        /// </summary>
        public string OS { get; set; }

        /// <summary>
        /// Browser and version.
        /// </summary>
        public string Browser { get; set; }
    }

    /// <summary>
    /// Reads the caller's details from an HTTP request.
    /// </summary>
    public static class HttpContextExtensions
    {
        /// <summary>
        /// The token and language headers; both null without a request.
        /// </summary>
        public static HeaderInfo GetHeaderInfo(this HttpContext context)
        {
            var headers = context?.Request?.Headers;
            return new HeaderInfo
            {
                Token = headers != null && headers.TryGetValue("token", out var token) ? token.ToString() : null,
                Lang = headers != null && headers.TryGetValue("lang", out var lang) ? lang.ToString() : null
            };
        }

        /// <summary>
        /// The device, system and browser parsed from the User-Agent header.
        /// </summary>
        public static UserDeviceInfo GetUserDeviceInfo(this HttpContext context)
        {
            var client = UAParser.Parser.GetDefault().Parse(context?.Request?.Headers.UserAgent.ToString() ?? string.Empty);
            return new UserDeviceInfo
            {
                Device = client.Device.Family,
                OS = client.OS.ToString(),
                Browser = client.UA.ToString()
            };
        }

        /// <summary>
        /// The client's address, or null.
        /// </summary>
        public static string GetUserIp(this HttpContext context)
        {
            return context?.Connection?.RemoteIpAddress?.ToString();
        }
    }

    /// <summary>
    /// Conversions of strings.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Lower-case hex SHA-256 of the UTF-8 text.
        /// </summary>
        public static string ToSHA256String(this string text)
        {
            return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>
        /// The first length characters; null stays null.
        /// </summary>
        public static string Left(this string text, int length)
        {
            return text == null || text.Length <= length ? text : text.Substring(0, length);
        }

        /// <summary>
        /// True for null or an empty string.
        /// </summary>
        public static bool IsNullOrEmpty(this string text)
        {
            return string.IsNullOrEmpty(text);
        }

        /// <summary>
        /// Parses a date and time.
        /// </summary>
        public static DateTime ToDateTime(this string text)
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses a decimal; null when the text is no number.
        /// </summary>
        public static decimal? ToNullDecimal(this string text)
        {
            return decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;
        }

        /// <summary>
        /// Splits the text and converts the item at index, without the brackets and blanks
        /// around it; default(T) when it is missing or does not convert.
        /// </summary>
        public static T GetSafeValue<T>(this string text, int index, string separator)
        {
            var items = text?.Split(separator);
            var item = items.GetSafeValue(index)?.Trim(' ', '[', ']');
            try
            {
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(item);
            }
            catch
            {
                return default;
            }
        }
    }

    /// <summary>
    /// Conversions of values and arrays.
    /// </summary>
    public static class ValueExtensions
    {
        /// <summary>
        /// The item at index, or null when the array is null or shorter.
        /// </summary>
        public static decimal? GetSafeValue(this decimal?[] array, int index)
        {
            return array != null && index < array.Length ? array[index] : null;
        }

        /// <summary>
        /// The item at index, or null when the array is null or shorter.
        /// </summary>
        public static string GetSafeValue(this string[] array, int index)
        {
            return array != null && index < array.Length ? array[index] : null;
        }

        /// <summary>
        /// One of two texts, by the value.
        /// </summary>
        public static string ToSelectString(this bool value, string trueText, string falseText)
        {
            return value ? trueText : falseText;
        }

        /// <summary>
        /// As "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        public static string ToDateTimeString(this DateTime time)
        {
            return time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// As "yyyy-MM-dd HH:mm".
        /// </summary>
        public static string ToDateTimeMM(this DateTime time)
        {
            return time.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The value as decimal.
        /// </summary>
        public static decimal ToDecimal(this double value)
        {
            return (decimal)value;
        }

        /// <summary>
        /// The value itself.
        /// </summary>
        public static decimal ToDecimal(this decimal value)
        {
            return value;
        }

        /// <summary>
        /// The value, or 0 for null.
        /// </summary>
        public static decimal ToDecimal(this decimal? value)
        {
            return value ?? 0;
        }
    }
}
