/*
 * Maps six MySQL tables to EF Core entity classes and a shared context, and adds static helpers to
 * two of them. Setting holds key/value pairs grouped by wkey. Set writes a row and a cache entry
 * under wkey + "_setting_" + key, and Get reads that cache entry first, then falls back to the
 * database and adds a row holding the default when none exists. Token rows supply key/token pairs
 * to iCommon.SetToken, all at once through Init or one at a time through Set, and GetHost picks a
 * key for a wkey. A helper that is given no context creates its own MyContext.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Wlniao;
using Wlniao.i;
using Wlniao.Log;
using Wlniao.Caching;
using Library;

namespace Models
{
    /// <summary>
    /// 账户信息
    /// </summary>
    [Table("account")]
    public class Account
    {
        /// <summary>
        /// The database assigns this identity value on insert.
        /// </summary>
        [Key, Required, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public Int32 id { get; set; }
        [Required, StringLength(50)]
        public string wkey { get; set; }
        [StringLength(100)]
        public string openid { get; set; }
        [StringLength(50)]
        public string mobile { get; set; }
        [StringLength(512)]
        public string avatar { get; set; }
        [StringLength(50)]
        public string nickname { get; set; }
        [StringLength(128)]
        public string sessionkey { get; set; }
        public long loginlast { get; set; }
        public long jointime { get; set; }
        /// <summary>
        /// Resolves the stored avatar to a full address. An empty value gives
        /// SourceConfig.DefaultAvatar, a value without "//" is treated as a CDN path, and anything
        /// else is returned unchanged.
        /// </summary>
        [NotMapped]
        public string Avatar
        {
            get
            {
                if (string.IsNullOrEmpty(avatar))
                {
                    return SourceConfig.DefaultAvatar;
                }
                else if (avatar.IndexOf("//") < 0)
                {
                    // No separator is added, so a stored path should begin with "/": "/a/1.png"
                    // becomes CdnPath + "/a/1.png".
                    return SourceConfig.CdnPath + avatar;
                }
                return avatar;
            }
        }
        /// <summary>
        /// Follows the same rules as Avatar, but appends "!96" only in the CDN case; the default
        /// and full addresses get no suffix, so "/a/1.png" becomes CdnPath + "/a/1.png!96".
        /// </summary>
        [NotMapped]
        public string Avatar96
        {
            get
            {
                if (string.IsNullOrEmpty(avatar))
                {
                    return SourceConfig.DefaultAvatar;
                }
                else if (avatar.IndexOf("//") < 0)
                {
                    return SourceConfig.CdnPath + avatar + "!96";
                }
                return avatar;
            }
        }
    }

    /// <summary>
    /// 轮播图
    /// </summary>
    [Table("banner")]
    public class Banner
    {
        /// <summary>
        /// This string key is not generated by the database and must be set before insert;
        /// MyContext.NewId gives a 36-character GUID, which fits the 50-character limit.
        /// </summary>
        [Key, Required, StringLength(50)]
        public string id { get; set; }

        [Required, StringLength(50)]
        public string wkey { get; set; }
        [Required, StringLength(150)]
        public string title { get; set; }
        [Required, StringLength(1000)]
        public string images { get; set; }
        [Required, StringLength(150)]
        public string action { get; set; }
        public int position { get; set; }
        public int sort { get; set; }
        public int state { get; set; }
        public long create { get; set; }
    }

    /// <summary>
    /// 商品
    /// </summary>
    [Table("goods")]
    public class Goods
    {
        /// <summary>
        /// Like Banner.id, this key must be filled in by the code before the row is added.
        /// </summary>
        [Key, Required, StringLength(50)]
        public string id { get; set; }

        [Required, StringLength(50)]
        public string wkey { get; set; }

        [Required, StringLength(150)]
        public string name { get; set; }

        [Required, StringLength(50)]
        public string brand { get; set; }

        public double price { get; set; }

        [Required, StringLength(1000)]
        public string images { get; set; }

        [Required, StringLength(50)]
        public string barcode { get; set; }

        [Required, StringLength(150)]
        public string category { get; set; }

        [Required, StringLength(100)]
        public string tags { get; set; }

        [Required, StringLength(50)]
        public string customno { get; set; }

        [Required]
        public string content { get; set; }
        public int weight { get; set; }
        [Required, StringLength(50)]
        public string owner { get; set; }
        public int state { get; set; }
        public long update { get; set; }
    }

    /// <summary>
    /// 产品标签
    /// </summary>
    [Table("group")]
    public class Group
    {
        /// <summary>
        /// Like Banner.id, this key must be filled in by the code before the row is added.
        /// </summary>
        [Key, Required, StringLength(50)]
        public string id { get; set; }

        [Required, StringLength(50)]
        public string wkey { get; set; }

        [StringLength(100)]
        public string name { get; set; }

        [StringLength(100)]
        public string gid { get; set; }

        public int sort { get; set; }
    }

    /// <summary>
    /// 平台配置
    /// </summary>
    [Table("setting")]
    public class Setting
    {
        /// <summary>
        /// Set and Get order rows by this identity and treat the one with the highest id as the
        /// current row for a wkey/key pair.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public Int32 id { get; set; }
        [Required, StringLength(50)]
        public string wkey { get; set; }
        [StringLength(100)]
        public string key { get; set; }
        [StringLength(512)]
        public string value { get; set; }
        [StringLength(500)]
        public string description { get; set; }
        /// <summary>
        /// Inserts or updates the current row for the pair, then writes the value to the cache, and
        /// returns the row id in data.
        /// </summary>
        public static Wlniao.ApiResult<Int32> Set(string wkey, string key, string value, string description, MyContext db = null)
        {
            var result = new Wlniao.ApiResult<Int32>();
            try
            {
                // Records whether this method created the context and is therefore responsible for
                // saving and disposing it.
                bool save = false;
                if (db == null)
                {
                    save = true;
                    db = new MyContext();
                }
                // Disposes only a context created here; a context passed in by the caller is left
                // open.
                using var owned = save ? db : null;
                // Several rows may share the same pair; only the last one by id is read or changed.
                var item = db.Setting.Where(a => a.wkey == wkey && a.key == key).OrderBy(a => a.id).LastOrDefault();
                if (item == null)
                {
                    item = new Setting
                    {
                        wkey = wkey
                    };
                    item.key = key;
                    item.value = value;
                    item.description = description;
                    db.Add(item);
                }
                else
                {
                    item.value = value;
                    // An empty description keeps the stored one, while the value is always
                    // overwritten.
                    if (!string.IsNullOrEmpty(description))
                    {
                        item.description = description;
                    }
                    db.Update(item);
                }
                // With a caller's context nothing is saved here, so the caller must call
                // SaveChanges itself. Success is reported and the cache is written before that
                // commit. Zero affected rows counts as a failure.
                if (save == false || db.SaveChanges() > 0)
                {
                    // Uses the same key that Get reads, so the next Get returns this value without
                    // a database query.
                    Cache.Set(wkey + "_setting_" + key, value, 86400);
                    result.success = true;
                    result.message = "操作成功";
                    result.data = item.id;
                }
                else
                {
                    result.message = "操作失败";
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and its message is returned in the result instead of
                // being thrown.
                Loger.Error(ex.Message);
                result.message = ex.Message;
            }
            return result;
        }
        /// <summary>
        /// Checks the cache first, and on a miss reads the database with an empty default.
        /// </summary>
        public static string Get(string wkey, string key, MyContext db = null)
        {
            var value = Cache.Get(wkey + "_setting_" + key);
            // An empty cached value is treated like a miss, so settings whose value is empty are
            // read from the database on every call.
            if (string.IsNullOrEmpty(value))
            {
                value = Get(wkey, key, "", db);
            }
            return value;
        }
        /// <summary>
        /// Returns the stored value of the current row, or the given default when there is no
        /// usable row. Nothing is written to the cache.
        /// </summary>
        public static string Get(string wkey, string key, string value, MyContext db = null)
        {
            // When wkey or key is empty, the database is skipped and only the default is
            // considered.
            if (!string.IsNullOrEmpty(wkey) && !string.IsNullOrEmpty(key))
            {
                if (db == null)
                {
                    db = new MyContext();
                }
                var item = db.Setting.Where(a => a.wkey == wkey && a.key == key).OrderBy(a => a.id).LastOrDefault();
                // If the row exists but its value is empty, the default is returned and the row is
                // left unchanged.
                if (item != null && !string.IsNullOrEmpty(item.value))
                {
                    value = item.value;
                }
                else if (item == null)
                {
                    // The missing row is added through a separate context, with the default as its
                    // value. SaveChangesAsync is not awaited, so the method returns before the
                    // insert completes.
                    var save = new MyContext();
                    item = new Setting
                    {
                        wkey = wkey
                    };
                    item.key = key;
                    item.value = value;
                    item.description = "";
                    save.Add(item);
                    save.SaveChangesAsync();
                }
            }
            // A default that is null or empty comes back as "".
            if (!StringExtend.IsNullOrEmpty(value))
            {
                return value;
            }
            return "";
        }
    }

    /// <summary>
    /// TOKEN
    /// </summary>
    [Table("token")]
    public class Token
    {
        /// <summary>
        /// The caller supplies this key; GetHost returns it for a wkey.
        /// </summary>
        [Key, Required, StringLength(50)]
        public string key { get; set; }
        [StringLength(50)]
        public string wkey { get; set; }
        [StringLength(1000)]
        public string token { get; set; }

        /// <summary>
        /// Set overwrites this on an existing row only when the new value is greater than zero, so
        /// passing 0 keeps the stored value.
        /// </summary>
        public int https { get; set; }
        public long update { get; set; }

        /// <summary>
        /// Reads every row that has a non-empty token and passes all their key/token pairs to
        /// iCommon.SetToken in a single call.
        /// </summary>
        public static void Init(MyContext db = null)
        {
            if (db == null)
            {
                db = new Models.MyContext();
            }
            var tokens = new List<KeyValuePair<string, string>>();
            foreach (var item in db.Token.Where(a => !string.IsNullOrEmpty(a.token)).ToList())
            {
                tokens.Add(new KeyValuePair<string, string>(item.key, item.token));
            }
            iCommon.SetToken(tokens.ToArray());
        }
        /// <summary>
        /// Does nothing for an empty key. Without save, it passes the pair straight to
        /// iCommon.SetToken and leaves the database untouched.
        /// </summary>
        public static void Set(string key, string wkey, string token, int https, bool save = false)
        {
            if (!string.IsNullOrEmpty(key))
            {
                if (save)
                {
                    using var db = new Models.MyContext();
                    Token item = db.Token.Where(a => a.key == key).FirstOrDefault();
                    // A new row is inserted even when token is empty.
                    if (item == null)
                    {
                        item = new Token
                        {
                            key = key,
                            wkey = wkey,
                            token = token,
                            https = https,
                            update = DateTools.GetUnix()
                        };
                        db.Add(item);
                    }
                    else if (!string.IsNullOrEmpty(token))
                    {
                        // Example: an existing row with the same token and wkey is not updated.
                        // SaveChanges then returns 0, and nothing is passed on.
                        if (item.token != token || item.wkey != wkey)
                        {
                            if (https > 0)
                            {
                                item.https = https;
                            }
                            item.wkey = wkey;
                            item.token = token;
                            item.update = DateTools.GetUnix();
                            db.Update(item);
                        }
                    }
                    // Passes the pair on only when exactly one row was written, and it uses the
                    // values now held on the entity.
                    if (db.SaveChanges() == 1)
                    {
                        iCommon.SetToken(new KeyValuePair<string, string>(item.key, item.token));
                    }
                }
                else
                {
                    iCommon.SetToken(new KeyValuePair<string, string>(key, token));
                }
            }
        }
        /// <summary>
        /// Returns the key of the most recently updated token row for the wkey, or "" when there is
        /// none or wkey is empty.
        /// </summary>
        public static string GetHost(string wkey, Models.MyContext db = null)
        {
            if (!string.IsNullOrEmpty(wkey))
            {
                if (db == null)
                {
                    db = new Models.MyContext();
                }
                var last = db.Token.Where(a => a.wkey == wkey && !string.IsNullOrEmpty(a.token)).OrderByDescending(a => a.update).FirstOrDefault();
                // If no row has a token, it falls back to the newest row for the wkey even though
                // its token is empty.
                if (last == null)
                {
                    last = db.Token.Where(a => a.wkey == wkey).OrderByDescending(a => a.update).FirstOrDefault();
                }
                if (last != null)
                {
                    return last.key;
                }
            }
            return "";
        }
    }

    /// <summary>
    /// EF Core context for the MySQL database; a new instance is created for each unit of work.
    /// </summary>
    public class MyContext : DbContext
    {
        /// <summary>
        /// Static, so the first OnConfiguring call sets it for every later context in the process.
        /// </summary>
        protected static string connstr = null;
        /// <summary>
        /// Detected once from the server, so each new context does not open a connection for it.
        /// </summary>
        protected static ServerVersion version = null;
        /// <summary>
        /// On the first call, reads the connection string and detects the server version; later
        /// contexts reuse both without contacting the server.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            if (connstr == null)
            {
                connstr = DbConnectInfo.WLN_CONNSTR_MYSQL;
            }
            if (version == null)
            {
                version = ServerVersion.AutoDetect(connstr);
            }
            optionsBuilder.UseMySql(connstr, version);
        }
        /// <summary>
        /// Returns a new GUID in its 36-character hyphenated form, which is short enough for the
        /// 50-character string keys.
        /// </summary>
        public static string NewId()
        {
            return Guid.NewGuid().ToString();
        }
        public Microsoft.EntityFrameworkCore.DbSet<Token> Token { get; set; }
        public Microsoft.EntityFrameworkCore.DbSet<Goods> Goods { get; set; }
        public Microsoft.EntityFrameworkCore.DbSet<Banner> Banner { get; set; }
        public Microsoft.EntityFrameworkCore.DbSet<Account> Account { get; set; }
        public Microsoft.EntityFrameworkCore.DbSet<Group> Group { get; set; }
        public Microsoft.EntityFrameworkCore.DbSet<Setting> Setting { get; set; }
    }
}
