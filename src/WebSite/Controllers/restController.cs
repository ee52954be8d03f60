/*
 * group lists the wkey's group names. category passes tree or list requests through to the openapi
 * category service and returns its text unchanged. upload stores an image file through XStorage
 * under a random name in folders built from the current time.
 */
using Models;
using Newtonsoft.Json;
using System;
using Wlniao;
using Wlniao.Caching;
using Wlniao.i;
using Wlniao.XServer;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Linq;

namespace WebSite.Controllers
{
    public class restController : iController
    {
        /// <summary>
        /// The file types that upload stores; a request's filter can narrow them, not widen them.
        /// </summary>
        static readonly string[] types = new string[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" };
        public IActionResult group()
        {
            using var db = new MyContext();
            // Returns only the names, highest sort first, as a plain JSON array of strings.
            var list = db.Group.Where(a => a.wkey == _wkey).OrderByDescending(a => a.sort).Select(a => a.name).ToArray();
            return Json(list);
        }
        public IActionResult category()
        {
            if (method == "tree")
            {
                // The id parameter is sent on as parent; any other method value gets an empty
                // object.
                var list = Wlniao.XServer.Common.Get("openapi", "category", "goods/tree", new KeyValuePair<string, string>("parent", GetRequest("id", "")));
                return Content(list);
            }
            else if (method == "list")
            {
                var list = Wlniao.XServer.Common.Get("openapi", "category", "goods/list", new KeyValuePair<string, string>("parent", GetRequest("id", "")));
                return Content(list);
            }
            return Content("{}");
        }
        public IActionResult upload()
        {
            var ret = new ApiResult<string>();
            if (Request.Form.Files != null && Request.Form.Files.Count > 0)
            {
                // Without a filter parameter every type is allowed. A supplied filter is
                // comma-separated text checked with a substring test, so .png passes a filter of
                // .jpg,.png.
                string filter = GetRequestNoSecurity("filter", string.Join(",", types));
                // Only the first file of the form is stored.
                IFormFile file = Request.Form.Files[0];
                string ext = System.IO.Path.GetExtension(file.FileName).ToLower();
                if (types.Contains(ext) && filter.Contains(ext))
                {
                    // The path is a year-month folder, a month-day folder, then 8 random
                    // characters and the lower-cased extension.
                    var savepath = DateTools.GetNow().ToString("yyyyMM") + "/" + DateTools.GetNow().ToString("MMdd") + "/" + Wlniao.Text.StringUtil.CreateRndStrE(8) + ext;
                    if (XStorage.Upload(savepath, file.OpenReadStream()))
                    {
                        // path always starts with /, while url is built by
                        // XStorage.ConvertUrlToFullUrl.
                        return Json(new
                        {
                            result = "SUCCESS",
                            success = true,
                            url = XStorage.ConvertUrlToFullUrl(savepath),
                            path = savepath[0] == '/' ? savepath : "/" + savepath,
                            name = file.FileName,
                            size = file.Length.ToString(),
                            type = ext
                        });
                    }
                    else if (!XStorage.Local.Using)
                    {
                        // This message is set only when local storage is not in use; a failed
                        // upload with local storage returns ret without a message.
                        ret.message = "请先设置参数“UploadPath”";
                    }
                }
                else
                {
                    // The message lists the filter exactly as the request sent it.
                    ret.message = "只能上传" + filter + "格式的文件";
                }
            }
            else
            {
                // Reached when the form carries no file at all.
                ret.message = "请先选择要上传的文件";

            }
            return Json(ret);
        }
    }
}
