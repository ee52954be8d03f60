// Stand-in for the Wlniao core library: settings from the environment, results, dates, strings,
// expressions, cache, log and pager, written from the calls that src/ makes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Wlniao
{
    /// <summary>Settings are read from environment variables of the same name.</summary>
    public static class Config
    {
        public static string GetSetting(string key)
        {
            return Environment.GetEnvironmentVariable(key) ?? "";
        }
    }

    public static class XCore
    {
        /// <summary>The port set in WLN_LISTEN_PORT, 5000 when unset.</summary>
        public static int ListenPort
        {
            get
            {
                var port = Convert.ToInt(Config.GetSetting("WLN_LISTEN_PORT"));
                return port > 0 ? port : 5000;
            }
        }
    }

    public static class DbConnectInfo
    {
        public static string WLN_CONNSTR_MYSQL
        {
            get { return Config.GetSetting("WLN_CONNSTR_MYSQL"); }
        }
    }

    public class ApiResult<T>
    {
        public bool success { get; set; }
        public string message { get; set; }
        public T data { get; set; }
    }

    public class MessageResponse<T>
    {
        public MessageResponse(T message)
        {
            this.message = message;
        }
        public bool success { get; set; }
        public T message { get; set; }
    }

    public class StatusResponse<TS, TM>
    {
        public StatusResponse(TS success, TM message)
        {
            this.success = success;
            this.message = message;
        }
        public TS success { get; set; }
        public TM message { get; set; }
    }

    public static class DateTools
    {
        public static DateTime GetNow()
        {
            return DateTime.Now;
        }
        public static long GetUnix()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
        public static string FormatUnix(long unix, string format)
        {
            return DateTimeOffset.FromUnixTimeSeconds(unix).ToLocalTime().ToString(format);
        }
    }

    public static class StringExtend
    {
        public static bool IsNullOrEmpty(string value)
        {
            return string.IsNullOrEmpty(value);
        }
        /// <summary>Splits on the separator and leaves out empty parts.</summary>
        public static string[] SplitBy(this string value, string separator)
        {
            return (value ?? "").Split(separator, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    public static class Convert
    {
        public static int ToInt(string value)
        {
            int.TryParse(value, out int result);
            return result;
        }
    }

    public static class QueryExtend
    {
        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(left.Body, Expression.Invoke(right, left.Parameters)), left.Parameters);
        }
        /// <summary>Orders by the column named in Key, descending when Value is "desc".</summary>
        public static IQueryable<T> GetOrderQuery<T>(this IQueryable<T> query, KeyValuePair<string, string> order)
        {
            var item = Expression.Parameter(typeof(T), "a");
            var column = Expression.Property(item, order.Key);
            var sort = order.Value == "desc" ? "OrderByDescending" : "OrderBy";
            return query.Provider.CreateQuery<T>(Expression.Call(typeof(Queryable), sort, new[] { typeof(T), column.Type }, query.Expression, Expression.Quote(Expression.Lambda(column, item))));
        }
    }
}

namespace Wlniao.Text
{
    public static class StringUtil
    {
        static readonly Random random = new Random();
        public static bool IsNumber(string value)
        {
            return !string.IsNullOrEmpty(value) && value.All(char.IsAsciiDigit);
        }
        public static string Join(string separator, string[] values)
        {
            return string.Join(separator, values);
        }
        /// <summary>A random string of lower-case letters and digits.</summary>
        public static string CreateRndStrE(int length)
        {
            const string chars = "abcdefghijklmnopqrstuvwxyz0123456789";
            return new string(Enumerable.Range(0, length).Select(i => chars[random.Next(chars.Length)]).ToArray());
        }
    }
}

namespace Wlniao.Caching
{
    /// <summary>In-memory cache; an expired or missing key reads as "".</summary>
    public static class Cache
    {
        static readonly ConcurrentDictionary<string, KeyValuePair<string, DateTime>> items = new ConcurrentDictionary<string, KeyValuePair<string, DateTime>>();
        public static string Get(string key)
        {
            return items.TryGetValue(key, out var item) && item.Value > DateTime.Now ? item.Key : "";
        }
        public static void Set(string key, string value, int seconds)
        {
            items[key] = new KeyValuePair<string, DateTime>(value, DateTime.Now.AddSeconds(seconds));
        }
    }
}

namespace Wlniao.Log
{
    public static class Loger
    {
        public static void Error(string message)
        {
            Console.Error.WriteLine(message);
        }
    }
}

namespace Wlniao.Data
{
    public class Pager<T>
    {
        int _page = 1;
        int _size = 10;
        /// <summary>A page below 1 is page 1.</summary>
        public int page { get { return _page; } set { _page = value < 1 ? 1 : value; } }
        /// <summary>A size below 1 takes the default size of 10.</summary>
        public int size { get { return _size; } set { _size = value < 1 ? 10 : value; } }
        public int total { get; set; }
        public int skip { get { return (page - 1) * size; } }
        public List<T> rows { get; set; } = new List<T>();
        public string message { get; set; }
    }
}
