/*
 * Exercises the REST endpoints for groups, categories and file upload through the shared Server's
 * in-memory client. Each test reads responses with Server.Json or Server.Message, which send a GET
 * when no content is given and a POST otherwise, then checks JSON values or the message text of a
 * refusal.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace Weshop.Tests
{
    /// <summary>
    /// Every class in the "server" collection gets one shared Server instance, and xUnit runs the
    /// tests of one collection one at a time, which the process-wide UploadPath change below relies
    /// on.
    /// </summary>
    [Collection("server")]
    public class RestTests
    {
        readonly Server server;
        public RestTests(Server server)
        {
            this.server = server;
        }

        /// <summary>
        /// Wraps the bytes as a single multipart part named "file" with the given file name; the
        /// same bytes are accepted or refused below depending only on the name's extension.
        /// </summary>
        static MultipartFormDataContent File(string name, byte[] bytes)
        {
            var form = new MultipartFormDataContent();
            form.Add(new ByteArrayContent(bytes), "file", name);
            return form;
        }

        [Fact]
        public async Task GroupNamesHighestSortFirst()
        {
            var wkey = Server.NewWkey();
            // A fresh wkey keeps other tenants' groups out, so the listing holds exactly these
            // two, and sort 9 must come before sort 1.
            foreach (var group in new[] { "饮品,1", "水果,9" }.Select(a => a.Split(',')))
            {
                await server.Json("/group?method=set&wkey=" + wkey, Server.Form("name", group[0], "sort", group[1]));
            }
            var names = await server.Json("/rest/group?wkey=" + wkey);
            Assert.Equal(new[] { "水果", "饮品" }, names.EnumerateArray().Select(a => a.GetString()));
        }

        [Fact]
        public async Task CategoryTreeAndList()
        {
            // Reads rows for wkey 1 that this test does not create.
            var list = await server.Json("/rest/category?method=list&id=1&wkey=1");
            Assert.Equal(new[] { "零食", "饮料" }, list.EnumerateArray().Select(a => a.GetProperty("name").GetString()));
            var tree = await server.Json("/rest/category?method=tree&id=1&wkey=1");
            Assert.Equal("坚果", tree[0].GetProperty("children")[0].GetProperty("name").GetString());
            // An unrecognised method yields the literal body {} rather than an error message.
            Assert.Equal("{}", await server.Client.GetStringAsync("/rest/category?method=other&wkey=1"));
        }

        [Fact]
        public async Task UploadStoresAndServesTheFile()
        {
            var bytes = new byte[] { 137, 80, 78, 71, 1, 2, 3 };
            var uploaded = await server.Json("/rest/upload?wkey=1&filter=.jpg,.png", File("a.png", bytes));
            Assert.True(uploaded.GetProperty("success").GetBoolean());
            Assert.Equal(bytes, await server.Client.GetByteArrayAsync(uploaded.GetProperty("url").GetString()));
            // With a filter, the refusal lists the filter's extensions, and a name with no
            // extension at all is refused the same way.
            Assert.Equal("只能上传.png格式的文件", await server.Message("/rest/upload?wkey=1&filter=.png", File("a.txt", bytes)));
            Assert.Equal("只能上传.png格式的文件", await server.Message("/rest/upload?wkey=1&filter=.png", File("readme", bytes)));
            Assert.Equal("只能上传.jpg,.jpeg,.png,.gif,.bmp,.webp格式的文件", await server.Message("/rest/upload?wkey=1", File("a.txt", bytes)));
            Assert.Equal("请先选择要上传的文件", await server.Message("/rest/upload?wkey=1", new MultipartFormDataContent { { new StringContent(".png"), "filter" } }));
            Environment.SetEnvironmentVariable("UploadPath", null);
            try
            {
                Assert.Equal("请先设置参数“UploadPath”", await server.Message("/rest/upload?wkey=1", File("a.png", bytes)));
            }
            finally
            {
                // UploadPath is process-wide, so it is restored in finally for later tests that
                // upload.
                Environment.SetEnvironmentVariable("UploadPath", Server.UploadPath);
            }
        }
    }
}
