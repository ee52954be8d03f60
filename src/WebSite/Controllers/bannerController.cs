/*
 * Returns the wkey's active banners (state 1, position 0 or 1) for the carousel, highest sort
 * first, with only title, images and action; no login is needed.
 */
using Models;
using Wlniao;
using Wlniao.Mvc;
using Wlniao.OpenApi;
using Wlniao.i;
using Microsoft.AspNetCore.Mvc;
using System.Linq;
using System.Net.Http;

namespace WebSite.Controllers
{
    public class bannerController : ApiBaseController
    {
        /// <summary>
        /// 获取轮播图
        /// </summary>
        /// <returns></returns>
        [NoLogin]
        public IActionResult swiper()
        {
            var banner = Db.Banner.Where(a => a.wkey == wkey && a.state == 1 && (a.position == 0 || a.position == 1))
                     .OrderByDescending(a => a.sort).Select(a => new { title = a.title, images = a.images, action = a.action }).ToList();
            // An empty result is reported as success false with message empty rather than as an
            // empty list.
            if(banner.Count > 0)
            {
                return Json(new { success = true, data = banner });
            }
            else
            {
                return Json(new { success = false, message = "empty" });
            }
        }
    }
}
