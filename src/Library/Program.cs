/*
 * Prepares the database and then runs the web host. It applies pending EF Core migrations and
 * loads stored tokens through Token.Init. Then it starts Kestrel with Startup on all network
 * interfaces. Setup failures are printed to the console and do not stop the host from starting.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using System;
using System.IO;
using System.Linq;
using System.Net;
using Wlniao.i;
namespace Library
{
    public class Program
    {
        public static void Main(string[] args)
        {
            try
            {
                using (Models.MyContext db = new Models.MyContext())
                {
                    try
                    {
                        db.Database.Migrate();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Migrate Faild: " + ex.Message);
                    }
                    // Runs even when the migration failed, using whatever schema the database
                    // already has.
                    Models.Token.Init(db);
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine("Init Faild: " + ex.Message);
            }
            var host = new WebHostBuilder()
           .UseContentRoot(Directory.GetCurrentDirectory())
           .UseStartup<Startup>()
           .UseKestrel(o =>
            {
                o.Listen(IPAddress.Any, Wlniao.XCore.ListenPort);
            })
           .Build();

            host.Run();
        }
    }
}
