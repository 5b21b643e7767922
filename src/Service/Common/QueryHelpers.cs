/*
 * Builds a URL query string from an object's non-null public properties by reflection.
 */
using System.Web;

namespace AsteCrawler.Service.Common
{
    public static class QueryHelpers
    {
        public static string ToQueryString(object obj)
        {
            // IEnumerable<string> values repeat the name once per item, and other values use
            // ToString. For example, Name "a b" and Tags ["x","y"] give "Name=a+b&Tags=x&Tags=y".
            // Property names are not encoded.
            var properties = from p in obj.GetType().GetProperties()
                             where p.GetValue(obj, null) != null
                             from value in p.GetValue(obj, null) is IEnumerable<string> list ? list : new[] { p.GetValue(obj, null).ToString() }
                             select p.Name + "=" + HttpUtility.UrlEncode(value);

            return string.Join("&", properties.ToArray());
        }
    }
}
