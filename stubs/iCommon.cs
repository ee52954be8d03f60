// Stand-in for the iCenter platform client of the Wlniao library. iCenter can't be had here: its
// tenants (host, token, wkey) come from icenter.json beside this file, and an enrolment is kept in
// memory for the life of the process.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Wlniao.i
{
    public class iCommon
    {
        record Tenant(string host, string token, string wkey);
        static readonly List<Tenant> tenants = JsonSerializer.Deserialize<List<Tenant>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "icenter.json")));
        static readonly ConcurrentDictionary<string, string> tokens = new ConcurrentDictionary<string, string>();
        static readonly ConcurrentDictionary<string, iCommon> objects = new ConcurrentDictionary<string, iCommon>();
        static readonly ConcurrentDictionary<string, bool> enrolled = new ConcurrentDictionary<string, bool>();

        /// <summary>The app's code, from the iApp setting.</summary>
        public static string iApp
        {
            get { return Config.GetSetting("iApp"); }
        }
        public string Host { get; private set; }
        public bool Https { get; private set; }
        public string wKey { get; private set; }
        public string iToken { get; private set; }
        public string iMessage { get; private set; }
        public DateTime iRegister { get; set; }

        /// <summary>Registers host to token pairs, for Create(host, false).</summary>
        public static void SetToken(params KeyValuePair<string, string>[] pairs)
        {
            foreach (var pair in pairs)
            {
                tokens[HostOf(pair.Key)] = pair.Value;
            }
        }
        /// <summary>Connects with the token registered for the host.</summary>
        public static iCommon Create(string address, bool renew)
        {
            return Create(address, tokens.GetValueOrDefault(HostOf(address), ""));
        }
        /// <summary>Null for an unknown host; else the one object of that host, checked with the token.</summary>
        public static iCommon Create(string address, string token)
        {
            var host = HostOf(address);
            var tenant = tenants.FirstOrDefault(a => a.host == host);
            if (tenant == null)
            {
                return null;
            }
            var icom = objects.GetOrAdd(host, key => new iCommon { Host = key });
            icom.Https = address.StartsWith("https://");
            icom.iToken = token;
            icom.wKey = token == tenant.token ? tenant.wkey : "";
            icom.iMessage = string.IsNullOrEmpty(token) ? "Token参数未配置，请先配置或注册" : token != tenant.token ? "Token参数配置错误，请重新配置或注册" : enrolled.ContainsKey(host) ? "install" : "";
            return icom;
        }
        /// <summary>Only app/enroll is served: it records the enrolment of this host.</summary>
        public ApiResult<T> Post<T>(string controller, string action, string body, params KeyValuePair<string, string>[] parameters)
        {
            var result = new ApiResult<T> { message = "not found" };
            if (controller == "app" && action == "enroll")
            {
                enrolled[Host] = true;
                result.success = true;
                result.message = "success";
            }
            return result;
        }
        static string HostOf(string address)
        {
            var start = address.IndexOf("://");
            return (start < 0 ? address : address.Substring(start + 3)).Trim('/').ToLower();
        }
    }

    public class AppMenu
    {
        public int sort { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public string link { get; set; }
        public string icon { get; set; }
        public string authority { get; set; }
    }

    public class Authority
    {
        public int type { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public string description { get; set; }
    }

    public class Enum { }
}
