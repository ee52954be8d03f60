/*
 * Runs this app's setup against an iCenter server. With method check, install normalizes the
 * server address the user typed, opens an iCommon connection to it with or without a token, stores
 * the connection details through Token.Set, and answers in JSON whether the app can be installed.
 * enroll then sends the app's menus and permissions to that server through icom.Post. It renders
 * the install view with either a success or an error message. verify echoes a code cut from the
 * request path, and wx_notice answers with a fixed XML reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Wlniao;
using Wlniao.i;
using Wlniao.Text;
using Newtonsoft.Json;
using Models;

namespace App.Controllers
{
    public class xcenterController : XCoreController
    {
        [Wlniao.Mvc.Logout]
        public IActionResult verify(string filename)
        {
            // The code is the path text after "verify_" with ".txt" removed. For example, a path
            // /verify_abc123.txt gives IndexOf 1 and a start of 8, which yields abc123.txt and
            // then abc123.
            var reqpath = Request.Path.Value;
            var verify = reqpath.Substring(reqpath.IndexOf("verify_") + 7).Replace(".txt", "");
            return Content(verify);
        }

        [Route("")]
        public IActionResult index()
        {
            return Redirect("/install");
        }
        [Route("install")]
        public IActionResult install()
        {
            // Only a request whose method is check probes the server; any other request gets the
            // install page.
            if (method == "check")
            {
                var ihost = GetRequestNoSecurity("ihost", "");
                var token = GetRequestNoSecurity("token", "");
                var ishost = ihost.IndexOf('?') > 0 ? ihost.Substring(0, ihost.IndexOf('?')) : ihost;
                var hosts = ishost.Split(new string[] { "://", "/" }, StringSplitOptions.RemoveEmptyEntries);
                ihost = ihost.IndexOf("://") > 0 ? hosts[0] + "://" + StringUtil.Join("/", hosts.Skip(1).ToArray()) : StringUtil.Join("/", hosts);
                Wlniao.i.iCommon icom = string.IsNullOrEmpty(token) ? iCommon.Create(ihost, false) : iCommon.Create(ihost, token);
                if (icom == null)
                {
                    return Json(new { message = "请输入有效的iCenter服务器地址" });
                }
                // A numeric wKey with no registration time recorded (iRegister still
                // DateTime.MinValue) counts as ready to install: the connection is stored with the
                // last flag false, and the normalized address goes back as data.
                if (!string.IsNullOrEmpty(icom.wKey) && StringUtil.IsNumber(icom.wKey) && icom.iRegister == DateTime.MinValue)
                {
                    Token.Set(icom.Host, icom.wKey, icom.iToken, icom.Https ? 1 : 0, false);
                    return Json(new { success = true, data = ihost });
                }
                if (icom.iMessage == "install")
                {
                    Token.Set(icom.Host, icom.wKey, icom.iToken, icom.Https ? 1 : 0, false);
                    return Json(new { message = "应用已安装，请先前往 " + (icom.Host.IndexOf("://") > 0 ? icom.Host : "http://" + icom.Host) + " 移除" + Wlniao.i.iCommon.iApp + "模块" });
                }
                // These two server messages are replaced by shorter wording; any other message is
                // passed through unchanged.
                if (icom.iMessage == "Token参数未配置，请先配置或注册")
                {
                    return Json(new { message = "Token参数未配置，请配置Token参数" });
                }
                if (icom.iMessage == "Token参数配置错误，请重新配置或注册")
                {
                    return Json(new { message = "Token参数配置错误，请重新配置" });
                }
                return Json(new { message = icom.iMessage });
            }
            return View();
        }
        [Route("enroll")]
        public IActionResult enroll()
        {
            var ihost = GetRequestNoSecurity("ihost", "");
            var token = GetRequestNoSecurity("token", "");
            // Unlike install, the address is used exactly as received, without normalization.
            Wlniao.i.iCommon icom = string.IsNullOrEmpty(token) ? iCommon.Create(ihost, false) : iCommon.Create(ihost, token);
            if (icom == null)
            {
                errorMsg = "请输入有效的iCenter服务器地址";
            }
            else if (icom.iRegister > DateTime.Now && !string.IsNullOrEmpty(icom.wKey) && StringUtil.IsNumber(icom.wKey))
            {
                Token.Set(icom.Host, icom.wKey, icom.iToken, icom.Https ? 1 : 0, false);
                ViewBag.SuccessMessage = "此应用已安装，如需重新安装，请前往 <a href=\"" + (icom.Host.IndexOf("://") > 0 ? icom.Host : "http://" + icom.Host) + "\">" + icom.Host + "</a> 移除" + Wlniao.i.iCommon.iApp + "模块";
            }
            else if (!string.IsNullOrEmpty(icom.wKey) && StringUtil.IsNumber(icom.wKey))
            {
                // Stores the connection with the last flag true before enrolling.
                Token.Set(icom.Host, icom.wKey, icom.iToken, icom.Https ? 1 : 0, true);
                ApiResult<string> ret = new ApiResult<string>();
                List<AppMenu> inMenu = new List<AppMenu>();
                List<Wlniao.i.Enum> inEnum = new List<Wlniao.i.Enum>();
                List<Authority> inAuth = new List<Authority>();
                // Only the chart menu is tied to a permission, and its code Weshop_Chart matches
                // one of the authorities below; the other menus have an empty authority.
                inMenu.Add(new AppMenu { sort = 1, code = "order", name = "订单管理", link = "/order", icon = "/icons/order.svg", authority = "" });
                inMenu.Add(new AppMenu { sort = 2, code = "goods", name = "商品管理", link = "/goods", icon = "/icons/goods.svg", authority = "" });
                inMenu.Add(new AppMenu { sort = 3, code = "banner", name = "广告投放", link = "/banner", icon = "/icons/banner.svg", authority = "" });
                inMenu.Add(new AppMenu { sort = 7, code = "group", name = "分组管理", link = "/group", icon = "/icons/group.svg", authority = "" });
                inMenu.Add(new AppMenu { sort = 8, code = "chart", name = "统计报表", link = "/chart", icon = "/icons/chart.svg", authority = "Weshop_Chart" });
                inAuth.Add(new Authority { type = 1, code = "Weshop_Goods_Editor", name = "商品管理", description = "允许用户添加或编辑商品数据" });
                inAuth.Add(new Authority { type = 1, code = "Weshop_Goods_Delete", name = "删除商品", description = "允许用户删除商品数据" });
                inAuth.Add(new Authority { type = 1, code = "Weshop_Group", name = "分组管理", description = "商品分组管理" });
                inAuth.Add(new Authority { type = 1, code = "Weshop_Banner", name = "广告投放", description = "Banner广告投放管理" });
                inAuth.Add(new Authority { type = 1, code = "Weshop_Chart", name = "查看统计报表", description = "允许用户查看或下载统计报表" });
                // Sends the menus, the empty enum list and the authorities as one JSON body. The
                // app identity, this request's host and https 1 go along as key-value parameters.
                ret = icom.Post<string>("app", "enroll", JsonConvert.SerializeObject(new
                {
                    menus = inMenu,
                    enums = inEnum,
                    auths = inAuth
                }), new KeyValuePair<string, string>("app", Wlniao.i.iCommon.iApp), new KeyValuePair<string, string>("name", "小程序商城"), new KeyValuePair<string, string>("host", Request.Host.Value), new KeyValuePair<string, string>("https", "1"), new KeyValuePair<string, string>("author", "Example Studio"), new KeyValuePair<string, string>("website", "https://www.vendor.example"));

                if (ret.success)
                {
                    Token.Set(icom.Host, icom.wKey, icom.iToken, icom.Https ? 1 : 0, true);
                    icom.iRegister = DateTime.Now.AddMinutes(30);
                    ViewBag.SuccessMessage = "应用部署成功，请返回 <a href=\"" + (icom.Https ? "https://" : "http://") + icom.Host + "\">" + icom.Host + "</a> 使用";
                    // With wln=true the caller gets the plain text success instead of the install
                    // page. Every other outcome renders the install view with
                    // ViewBag.SuccessMessage or errorMsg set.
                    if (GetRequest("wln", "") == "true")
                    {
                        return Content("success");
                    }
                }
                else
                {
                    errorMsg = ret.message;
                }
            }
            else
            {
                errorMsg = icom.iMessage;
            }
            return View("install");
        }
        [Route("wx_notice/{id}")]
        public IActionResult wx_notice(string id)
        {
            // Answers every call, whatever the id, with the same XML, whose return_code is FAIL
            // and whose return_msg says the notice could not be processed.
            return Content(string.Format(@"<xml>
                <return_code><![CDATA[{0}]]></return_code>
                <return_msg><![CDATA[{1}]]></return_msg>
                </xml>", "FAIL", "通知处理失败"));
        }
    }
}
