/*
 * Registers MVC with this assembly's controllers and builds the request pipeline: static files,
 * then uploaded files when local storage is on, then four conventional routes.
 */
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;

namespace Library
{
    public class Startup
    {
        public void ConfigureServices(IServiceCollection services)
        {
            // AddApplicationPart lets the controllers and views in Startup's assembly be found
            // even when another assembly starts the host.
            services.AddControllersWithViews().AddApplicationPart(typeof(Startup).Assembly);
        }

        public void Configure(IApplicationBuilder app)
        {
            app.UseStaticFiles();
            // Files stored by XStorage under UploadPath are served at its UrlPrefix.
            if (Wlniao.XServer.XStorage.Local.Using)
            {
                // PhysicalFileProvider needs an absolute root, so the folder is created if it is
                // missing and its full path is taken.
                var upload = Directory.CreateDirectory(Wlniao.Config.GetSetting("UploadPath")).FullName;
                app.UseStaticFiles(new StaticFileOptions { RequestPath = Wlniao.XServer.XStorage.UrlPrefix.TrimEnd('/'), FileProvider = new PhysicalFileProvider(upload) });
            }
            app.UseRouting();
            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllerRoute("verify", "verify_{filename}.txt", new { controller = "xcenter", action = "verify" });
                // For example, /abc/banner/swiper gives wkey "abc", controller banner and action
                // swiper.
                endpoints.MapControllerRoute("api", "{wkey}/{controller}/{action}");
                endpoints.MapControllerRoute("rest", "{controller}/{action}");
                endpoints.MapControllerRoute("app", "{action}", new { controller = "app" });
            });
        }
    }
}
