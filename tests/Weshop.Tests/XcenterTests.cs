/*
 * Checks the install and enroll flow, the migrated schema, and the Token and Setting models,
 * partly over HTTP through the shared Server and partly by reading MyContext directly. The model
 * tests take a fresh wkey from Server.NewWkey so their rows stay apart in the one shared database.
 */
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Models;
using Xunit;

namespace Weshop.Tests
{
    [Collection("server")]
    public class XcenterTests
    {
        readonly Server server;
        public XcenterTests(Server server)
        {
            this.server = server;
        }

        [Fact]
        public async Task MigratedTablesAndRootRedirect()
        {
            using (var db = new MyContext())
            {
                // Server's constructor ran Migrate, so nothing may be pending.
                Assert.Empty(db.Database.GetPendingMigrations());
                var tables = db.Database.SqlQueryRaw<string>("SELECT table_name AS Value FROM information_schema.tables WHERE table_schema = DATABASE()").ToList();
                // The first argument is the superset: each of the six names must exist among the
                // tables, and extra tables are allowed.
                Assert.Subset(tables.ToHashSet(), new[] { "account", "banner", "goods", "group", "setting", "token" }.ToHashSet());
            }
            var response = await server.Client.GetAsync("/");
            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            Assert.Equal("/install", response.Headers.Location.ToString());
        }

        [Fact]
        public async Task InstallPageAndCheck()
        {
            Assert.Contains("name=\"ihost\"", await server.Client.GetStringAsync("/install"));
            var check = await server.Json("/install?method=check&ihost=http://icenter.localhost/&token=token-first");
            Assert.True(check.GetProperty("success").GetBoolean());
            // The scheme is kept but the trailing slash of the given ihost is dropped.
            Assert.Equal("http://icenter.localhost", check.GetProperty("data").GetString());
            // The token that check registered serves a later check without one.
            Assert.True((await server.Json("/install?method=check&ihost=icenter.localhost")).GetProperty("success").GetBoolean());
        }

        [Fact]
        public async Task CheckRefusesUnknownAddressAndBadTokens()
        {
            // Three refusals: an unrecognised address, a host checked without a token, and the
            // same host with a wrong token.
            Assert.Equal("请输入有效的iCenter服务器地址", await server.Message("/install?method=check&ihost=nowhere.example&token=x"));
            Assert.Equal("Token参数未配置，请配置Token参数", await server.Message("/install?method=check&ihost=third.icenter.localhost"));
            Assert.Equal("Token参数配置错误，请重新配置", await server.Message("/install?method=check&ihost=third.icenter.localhost&token=wrong"));
            // Enroll returns the refusal inside an HTML page, so the text is HTML-decoded before
            // matching.
            Assert.Contains("请输入有效的iCenter服务器地址", WebUtility.HtmlDecode(await server.Client.GetStringAsync("/enroll?ihost=nowhere.example&token=x")));
        }

        [Fact]
        public async Task EnrollStoresTokenAndRefusesASecondInstall()
        {
            const string address = "/enroll?ihost=https://shop.icenter.localhost&token=token-second";
            Assert.Contains("应用部署成功", await server.Client.GetStringAsync(address));
            using (var db = new MyContext())
            {
                // The token row is keyed by the host alone, with the https scheme stripped.
                var token = db.Token.Single(a => a.key == "shop.icenter.localhost");
                Assert.Equal("100000002", token.wkey);
                Assert.Equal("token-second", token.token);
            }
            // Repeating the same enroll is refused once the row exists, and check then reports the
            // host as installed.
            Assert.Contains("此应用已安装", await server.Client.GetStringAsync(address));
            Assert.StartsWith("应用已安装", await server.Message("/install?method=check&ihost=shop.icenter.localhost&token=token-second"));
        }

        [Fact]
        public async Task VerifyAndNotice()
        {
            // The body echoes the part of the path between verify_ and .txt.
            Assert.Equal("abc", await server.Client.GetStringAsync("/verify_abc.txt"));
            // The notice endpoint answers in XML with a FAIL return code for this request.
            Assert.Contains("<return_code><![CDATA[FAIL]]></return_code>", await server.Client.GetStringAsync("/wx_notice/1"));
        }

        [Fact]
        public void TokenSetAndGetHost()
        {
            var wkey = Server.NewWkey();
            Token.Set(wkey + ".first", wkey, "secret", 1, true);
            // This second Set on the same key passes an empty token, and the read below shows the
            // stored secret is kept.
            Token.Set(wkey + ".first", wkey, "", 0, true);
            Token.Set(wkey + ".empty", wkey, "", 0, true);
            using (var db = new MyContext())
            {
                Assert.Equal("secret", db.Token.Single(a => a.key == wkey + ".first").token);
            }
            // The row with a token is preferred over the newer one without.
            Assert.Equal(wkey + ".first", Token.GetHost(wkey));
            // A wkey with no token rows gives an empty host.
            Assert.Equal("", Token.GetHost(Server.NewWkey()));
        }

        [Fact]
        public void SettingSetAndGet()
        {
            var wkey = Server.NewWkey();
            Assert.True(Setting.Set(wkey, "title", "one", "店名").success);
            // An empty description on the update leaves the earlier description in place while the
            // value changes.
            Assert.True(Setting.Set(wkey, "title", "two", "").success);
            Assert.Equal("two", Setting.Get(wkey, "title"));
            using (var db = new MyContext())
            {
                var row = db.Setting.Single(a => a.wkey == wkey && a.key == "title");
                Assert.Equal("店名", row.description);
            }
            // The third argument is returned when no row has the key.
            Assert.Equal("fallback", Setting.Get(wkey, "missing", "fallback"));
        }
    }
}
