// Stand-in for the Wlniao XServer library: local file storage under the UploadPath setting, the
// conversions between storage paths and the addresses the program serves them at (/upload/...),
// and the platform's category openapi, which can't be had here and answers from category.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Wlniao.XServer
{
    public static class XStorage
    {
        /// <summary>Where the program serves the files under UploadPath.</summary>
        public const string UrlPrefix = "/upload/";

        public static class Local
        {
            public static bool Using
            {
                get { return !string.IsNullOrEmpty(Config.GetSetting("UploadPath")); }
            }
        }
        /// <summary>Saves the stream under UploadPath; false when no UploadPath is set.</summary>
        public static bool Upload(string path, Stream stream)
        {
            if (!Local.Using)
            {
                return false;
            }
            var file = Path.Combine(Config.GetSetting("UploadPath"), path.TrimStart('/'));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var output = File.Create(file))
            {
                stream.CopyTo(output);
            }
            return true;
        }
        /// <summary>Storage paths in a comma-separated list become served addresses.</summary>
        public static string ConvertUrlToFullUrl(string urls)
        {
            return string.Join(",", urls.SplitBy(",").Select(a => a.Contains("//") || a.StartsWith(UrlPrefix) ? a : UrlPrefix + a.TrimStart('/')));
        }
        /// <summary>Served addresses in a comma-separated list become storage paths.</summary>
        public static string ConvertUrlToStorage(string urls)
        {
            return string.Join(",", urls.SplitBy(",").Select(a => a.StartsWith(UrlPrefix) ? a.Substring(UrlPrefix.Length) : a));
        }
        public static string ConvertHtmlToStorage(string html)
        {
            return Regex.Replace(html ?? "", "(src=[\"'])" + UrlPrefix, "$1");
        }
        public static string ConvertHtmlToFullUrl(string html)
        {
            return Regex.Replace(html ?? "", "(src=[\"'])(?![a-z]+:|/)", "$1" + UrlPrefix);
        }
    }

    public static class Common
    {
        record Category(string id, string parent, string name);
        static readonly List<Category> categories = JsonSerializer.Deserialize<List<Category>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "category.json")));

        /// <summary>openapi/category: goods/list answers the children of parent, goods/tree the same with their own children.</summary>
        public static string Get(string server, string controller, string action, params KeyValuePair<string, string>[] parameters)
        {
            var parent = parameters.FirstOrDefault(a => a.Key == "parent").Value;
            return JsonSerializer.Serialize(Children(parent, action == "goods/tree"));
        }
        static List<object> Children(string parent, bool tree)
        {
            return categories.Where(a => a.parent == parent).Select(a => tree ? (object)new { a.id, a.name, children = Children(a.id, true) } : new { a.id, a.name }).ToList();
        }
    }
}
