/*
 * Exercises the goods, group and banner admin pages through the shared server. Each call picks its
 * operation with ?method= (set, pager, get or del) and its tenant with ?wkey=, then reads back the
 * JSON or just its message text. Goods are sent as a JSON body, while groups and banners are sent
 * as form fields. The tests check the exact validation messages and their order, and that a second
 * wkey can neither read nor change another wkey's goods.
 */
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace Weshop.Tests
{
    [Collection("server")]
    public class AppTests
    {
        readonly Server server;
        public AppTests(Server server)
        {
            this.server = server;
        }

        /// <summary>
        /// The goods set call takes the whole record as a JSON request body, not as form fields.
        /// </summary>
        static StringContent Body(object goods)
        {
            return new StringContent(JsonSerializer.Serialize(goods), Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// Every field goes as a string, price and weight included. The defaults make a record that
        /// passes all checks, and an empty id asks for a new record.
        /// </summary>
        static object Goods(string name, string price = "9.90", string tags = "水果", int weight = 5, string id = "")
        {
            return new { id, name, price, images = "/upload/a.png", content = "<img src=\"/upload/b.png\">", tags, brand = "b", barcode = "1", customno = "c", category = "1", weight = weight.ToString(), state = "1" };
        }

        [Fact]
        public async Task GoodsSetPagerGetDel()
        {
            var wkey = Server.NewWkey();
            Assert.True((await server.Json("/goods?method=set&wkey=" + wkey, Body(Goods("苹果")))).GetProperty("success").GetBoolean());
            var pager = await server.Json("/goods?method=pager&wkey=" + wkey);
            Assert.Equal(1, pager.GetProperty("total").GetInt32());
            var row = pager.GetProperty("rows")[0];
            // Weight and price come back as strings, with price as "9.90" even though the column
            // holds a double.
            Assert.Equal("5", row.GetProperty("weight").GetString());
            Assert.Equal("9.90", row.GetProperty("price").GetString());
            var id = row.GetProperty("id").GetString();
            var goods = await server.Json("/goods?method=get&wkey=" + wkey + "&id=" + id);
            // The comma-separated tags come back as an array, and content keeps its /upload/
            // address.
            Assert.Equal("水果", goods.GetProperty("tags")[0].GetString());
            Assert.Equal("<img src=\"/upload/b.png\">", goods.GetProperty("content").GetString());
            Assert.True((await server.Json("/goods?method=del&wkey=" + wkey + "&id=" + id)).GetProperty("success").GetBoolean());
            // Once deleted, the record reads as a load failure rather than an empty object.
            Assert.Equal("数据加载失败", await server.Message("/goods?method=get&wkey=" + wkey + "&id=" + id));
            // Without a method, the address renders the HTML page, whose text includes its title.
            Assert.Contains("商品管理", await server.Client.GetStringAsync("/goods?wkey=" + wkey));
        }

        [Fact]
        public async Task GoodsMessagesAndTenantIsolation()
        {
            var wkey = Server.NewWkey();
            var set = "/goods?method=set&wkey=" + wkey;
            // The checks run in this order: body present, name, price given, price a number,
            // images, then an id that must exist under this wkey.
            Assert.Equal("未获取到商品信息，请重新提交", await server.Message(set, new StringContent("", Encoding.UTF8, "application/json")));
            Assert.Equal("商品名称不能为空，请填写", await server.Message(set, Body(Goods(""))));
            Assert.Equal("商品价格不能为空，请填写", await server.Message(set, Body(Goods("梨", ""))));
            Assert.Equal("销售价格填写错误，请重新填写", await server.Message(set, Body(Goods("梨", "abc"))));
            // This record leaves out images, so it gets past the name and price checks and stops
            // at the image check.
            Assert.Equal("商品图片暂未上传，请上传", await server.Message(set, Body(new { name = "梨", price = "1" })));
            Assert.Equal("要编辑的记录无效，请重新选择", await server.Message(set, Body(Goods("梨", id: "nope"))));
            await server.Json(set, Body(Goods("梨")));
            var id = (await server.Json("/goods?method=pager&wkey=" + wkey)).GetProperty("rows")[0].GetProperty("id").GetString();
            var other = Server.NewWkey();
            // Another wkey sees the record as absent, alike for get, for del and for an edit by
            // id.
            Assert.Equal("数据加载失败", await server.Message("/goods?method=get&wkey=" + other + "&id=" + id));
            Assert.Equal("您选择的商品记录无效，请重新选择", await server.Message("/goods?method=del&wkey=" + other + "&id=" + id));
            Assert.Equal("要编辑的记录无效，请重新选择", await server.Message("/goods?method=set&wkey=" + other, Body(Goods("梨", id: id))));
            // With no wkey, the request is answered with "login".
            Assert.Equal("login", await server.Message("/goods?method=pager"));
        }

        [Fact]
        public async Task GoodsPagerFiltersPagesAndOrders()
        {
            var wkey = Server.NewWkey();
            var set = "/goods?method=set&wkey=" + wkey;
            // The data traced below: 红苹果 has price 3 and weight 1, 青苹果 has price 1 and weight 3
            // with tags 水果 and 新品, and 牛奶 has price 2 and weight 2.
            await server.Json(set, Body(Goods("红苹果", "3", "水果", 1)));
            await server.Json(set, Body(Goods("青苹果", "1", "水果,新品", 3)));
            await server.Json(set, Body(Goods("牛奶", "2", "饮品", 2)));
            var pager = "/goods?method=pager&wkey=" + wkey;
            string Names(JsonElement p) => string.Join(",", p.GetProperty("rows").EnumerateArray().Select(a => a.GetProperty("name").GetString()));
            // With no orderby, the rows come in weight order, highest first: 3, 2, 1.
            Assert.Equal("青苹果,牛奶,红苹果", Names(await server.Json(pager)));
            Assert.Equal("青苹果,牛奶,红苹果", Names(await server.Json(pager + "&orderby=price&ordersort=asc")));
            // key matches part of the name and keeps the two 苹果 rows. Upper-case DESC still sorts
            // them by price, 3 then 1.
            Assert.Equal("红苹果,青苹果", Names(await server.Json(pager + "&key=" + System.Uri.EscapeDataString("苹果") + "&orderby=price&ordersort=DESC")));
            // tag matches 新品 even though it is the second of 青苹果's tags.
            Assert.Equal("青苹果", Names(await server.Json(pager + "&tag=" + System.Uri.EscapeDataString("新品"))));
            // Page 2 of size 2 skips 2 rows of the default order, leaving only 红苹果, while total
            // still counts all 3.
            var page = await server.Json(pager + "&page=2&size=2");
            Assert.Equal(3, page.GetProperty("total").GetInt32());
            Assert.Equal("红苹果", Names(page));
            // An unknown orderby column gives no rows and a message naming the column.
            var unknown = await server.Json(pager + "&orderby=nope");
            Assert.Contains("nope", unknown.GetProperty("message").GetString());
            Assert.Equal(0, unknown.GetProperty("rows").GetArrayLength());
        }

        [Fact]
        public async Task GroupSetRenameDuplicateAndDel()
        {
            var wkey = Server.NewWkey();
            var group = "/group?wkey=" + wkey + "&method=";
            Assert.Equal("分组名称不能为空，请填写", await server.Message(group + "set", Server.Form("name", "")));
            Assert.True((await server.Json(group + "set", Server.Form("name", "水果", "sort", "2"))).GetProperty("success").GetBoolean());
            await server.Json(group + "set", Server.Form("name", "饮品"));
            // A name already used by one of this wkey's groups is refused on add.
            Assert.Equal("分组“水果”已存在，请勿重复添加", await server.Message(group + "set", Server.Form("name", "水果")));
            var rows = (await server.Json(group + "pager&orderby=name&ordersort=asc")).GetProperty("rows");
            var id = rows.EnumerateArray().Single(a => a.GetProperty("name").GetString() == "水果").GetProperty("id").GetString();
            // Renaming 水果 to 饮品, the name of the other group, is refused too. Renaming it to a new
            // name keeps the same id.
            Assert.Equal("分组“饮品”已存在，请勿重复添加", await server.Message(group + "set", Server.Form("name", "饮品", "id", id)));
            Assert.True((await server.Json(group + "set", Server.Form("name", "鲜果", "id", id, "sort", "4"))).GetProperty("success").GetBoolean());
            var got = await server.Json(group + "get&id=" + id);
            Assert.Equal("鲜果", got.GetProperty("name").GetString());
            // Unlike the goods weight, the group sort comes back as a JSON number.
            Assert.Equal(4, got.GetProperty("sort").GetInt32());
            Assert.Equal("要编辑的分组无效，请重新选择", await server.Message(group + "set", Server.Form("name", "新的", "id", "nope")));
            Assert.True((await server.Json(group + "del&id=" + id)).GetProperty("success").GetBoolean());
            Assert.Equal("您选择的分组无效，请重新选择", await server.Message(group + "del&id=" + id));
            Assert.Contains("分组管理", await server.Client.GetStringAsync("/group?wkey=" + wkey));
        }

        [Fact]
        public async Task BannerSetPagerGetDel()
        {
            var wkey = Server.NewWkey();
            var banner = "/banner?wkey=" + wkey + "&method=";
            // Title is checked before images, so a form with only images fails on the title.
            Assert.Equal("广告标题不能为空，请填写", await server.Message(banner + "set", Server.Form("images", "a.png")));
            Assert.Equal("广告图片暂未上传，请上传", await server.Message(banner + "set", Server.Form("title", "新品")));
            Assert.True((await server.Json(banner + "set", Server.Form("title", "新品", "images", "/upload/a.png", "sort", "3", "state", "1"))).GetProperty("success").GetBoolean());
            var row = (await server.Json(banner + "pager")).GetProperty("rows")[0];
            // An image address sent with the /upload/ prefix comes back unchanged in the pager
            // row.
            Assert.Equal("/upload/a.png", row.GetProperty("images").GetString());
            var id = row.GetProperty("id").GetString();
            Assert.Equal("新品", (await server.Json(banner + "get&id=" + id)).GetProperty("title").GetString());
            Assert.Equal("要编辑的记录无效，请重新选择", await server.Message(banner + "set", Server.Form("title", "新品", "images", "a.png", "id", "nope")));
            Assert.True((await server.Json(banner + "del&id=" + id)).GetProperty("success").GetBoolean());
            Assert.Equal("数据加载失败", await server.Message(banner + "get&id=" + id));
            Assert.Contains("广告投放", await server.Client.GetStringAsync("/banner?wkey=" + wkey));
        }

        [Fact]
        public async Task OrderPageOpens()
        {
            Assert.Contains("订单管理", await server.Client.GetStringAsync("/order?wkey=" + Server.NewWkey()));
        }
    }
}
