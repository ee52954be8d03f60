using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Models;
using Xunit;

namespace Weshop.Tests
{
    /// <summary>
    /// The program as Main starts it: migrations applied, tokens loaded, then its own Startup,
    /// against the MariaDB database of WLN_CONNSTR_MYSQL.
    /// </summary>
    public class Server
    {
        public static readonly string UploadPath = Path.Combine(Path.GetTempPath(), "weshop-tests-upload");
        public readonly HttpClient Client;

        public Server()
        {
            Environment.SetEnvironmentVariable("UploadPath", UploadPath);
            Environment.SetEnvironmentVariable("iApp", "weshop");
            using (var db = new MyContext())
            {
                db.Database.Migrate();
                Token.Init(db);
            }
            Client = new TestServer(new WebHostBuilder().UseStartup<Library.Startup>()).CreateClient();
        }

        /// <summary>A tenant of its own for each test, so tests share no rows.</summary>
        public static string NewWkey()
        {
            return Random.Shared.Next(100000000, 999999999).ToString();
        }

        /// <summary>A form of name, value pairs.</summary>
        public static FormUrlEncodedContent Form(params string[] pairs)
        {
            return new FormUrlEncodedContent(Enumerable.Range(0, pairs.Length / 2).ToDictionary(i => pairs[2 * i], i => pairs[2 * i + 1]));
        }

        public async Task<JsonElement> Json(string address, HttpContent content = null)
        {
            var response = content == null ? await Client.GetAsync(address) : await Client.PostAsync(address, content);
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        }

        public async Task<string> Message(string address, HttpContent content = null)
        {
            return (await Json(address, content)).GetProperty("message").GetString();
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<Server> { }
}
