/*
 * Runs sign-in, banner-swiper and wkey-rule requests against the test server and checks the JSON
 * answers; in one case the filter is called by hand. Each test draws its own wkey, so the rows it
 * writes stay apart from those of other tests.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Models;
using Xunit;

namespace Weshop.Tests
{
    /// <summary>
    /// Test classes in the "server" collection don't run in parallel, and the constructor receives
    /// the Server they call.
    /// </summary>
    [Collection("server")]
    public class ApiTests
    {
        readonly Server server;
        public ApiTests(Server server)
        {
            this.server = server;
        }

        [Fact]
        public async Task SignInAndSession()
        {
            var wkey = Server.NewWkey();
            var code = Server.NewWkey();
            var first = await server.Json("/" + wkey + "/account/auth_weapp?code=" + code + "&nickname=Tom");
            var sessionkey = first.GetProperty("sessionkey").GetString();
            // Signing in again with the same code must issue a new sessionkey yet reuse the single
            // account row of that wkey.
            var again = await server.Json("/" + wkey + "/account/auth_weapp?code=" + code + "&nickname=Tom");
            Assert.NotEqual(sessionkey, again.GetProperty("sessionkey").GetString());
            using (var db = new MyContext())
            {
                Assert.Single(db.Account.Where(a => a.wkey == wkey));
            }
            var session = await server.Json("/" + wkey + "/account/session?sessionkey=" + again.GetProperty("sessionkey").GetString());
            Assert.StartsWith("o", session.GetProperty("openid").GetString());
            Assert.Equal("http://cdn.example/default/avatar.png", session.GetProperty("avatar96").GetString());
            // A sessionkey is valid only under the wkey it was issued for. A request with no
            // sessionkey at all is also told to log in.
            Assert.Equal("login", await server.Message("/" + Server.NewWkey() + "/account/session?sessionkey=" + sessionkey));
            Assert.Equal("login", await server.Message("/" + wkey + "/account/session"));
            // An empty code fails, since JsCode2Session refuses an empty js_code.
            Assert.False((await server.Json("/" + wkey + "/account/auth_weapp?code=")).GetProperty("success").GetBoolean());
        }

        [Fact]
        public async Task SwiperListsActiveBannersHighestSortFirst()
        {
            var wkey = Server.NewWkey();
            Assert.Equal("empty", await server.Message("/" + wkey + "/banner/swiper"));
            // Each string holds title, position, sort and state. 停用 drops out by state 0 and 其他位置
            // by position 2, which leaves 高 (sort 5) ahead of 低 (sort 1).
            foreach (var banner in new[] { "低,0,1,1", "高,1,5,1", "停用,0,9,0", "其他位置,2,9,1" }.Select(a => a.Split(',')))
            {
                await server.Json("/banner?method=set&wkey=" + wkey, Server.Form("title", banner[0], "images", "a.png", "position", banner[1], "sort", banner[2], "state", banner[3]));
            }
            var swiper = await server.Json("/" + wkey + "/banner/swiper");
            Assert.Equal(new[] { "高", "低" }, swiper.GetProperty("data").EnumerateArray().Select(a => a.GetProperty("title").GetString()));
        }

        [Fact]
        public async Task WkeyRules()
        {
            // A three-character wkey segment is refused as invalid.
            Assert.Equal("wkey invalid", await server.Message("/abc/banner/swiper"));
            // No address of the program is shorter than 9 characters, so the filter is called directly.
            var http = new DefaultHttpContext();
            http.Request.Path = "/a/b";
            var controller = new WebSite.Controllers.bannerController { ControllerContext = new ControllerContext { HttpContext = http } };
            var context = new ActionExecutingContext(new ActionContext(http, new RouteData(), new ActionDescriptor()), new List<IFilterMetadata>(), new Dictionary<string, object>(), controller);
            // With no wkey in the path "/a/b", the filter puts a JSON error into context.Result.
            controller.OnActionExecuting(context);
            Assert.Contains("wkey missing", System.Text.Json.JsonSerializer.Serialize(((JsonResult)context.Result).Value));
        }
    }
}
