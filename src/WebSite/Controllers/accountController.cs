/*
 * Account endpoints built on ApiBaseController. auth_weapp logs a mini-program user in by
 * exchanging the login code for an openid, creates or updates the Account for that openid and
 * wkey, and returns a fresh sessionkey. session then reports the account that the base class
 * resolved from that sessionkey.
 */
using Models;
using Wlniao;
using Wlniao.Mvc;
using Wlniao.OpenApi;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace WebSite.Controllers
{
    public class accountController : ApiBaseController
    {
        /// <summary>
        /// 用户登录验证
        /// </summary>
        /// <returns></returns>
        public IActionResult session()
        {
            // Both uid and wkey must match, so a session from one wkey is rejected under another.
            var account = Db.Account.Where(a => a.id == uid && a.wkey == wkey).FirstOrDefault();
            if (account == null)
            {
                return Json(new { success = false, message = "login" });
            }
            return Json(new { success = true, message = "success", openid = account.openid, nickname = account.nickname, avatar96 = account.Avatar96 });
        }

        /// <summary>
        /// 基于微信小程序的自动登录
        /// </summary>
        /// <returns></returns>
        [NoLogin]
        public IActionResult auth_weapp()
        {
            var _code = GetRequest("code", "");
            var _avatar = GetRequest("avatar", "");
            var _nickname = GetRequest("nickname", "");
            var _wxapp = new Wlniao.WeAPP.Client();
            var ret = _wxapp.JsCode2Session(new Wlniao.WeAPP.Request.JsCode2SessionRequest { js_code = _code });
            if (ret.success)
            {
                var ctime = DateTools.GetUnix();
                // A separate context is used because the background task below may still save
                // after the controller, and Db with it, is disposed. This context is disposed when
                // that task finishes, or right away when no task is started.
                var db = new MyContext();
                var account = db.Account.Where(a => a.openid == ret.data.openid && a.wkey == wkey).FirstOrDefault();
                if (account == null)
                {
                    account = new Account { wkey = wkey, openid = ret.data.openid, mobile = "", jointime = ctime };
                }
                // Kept before it is overwritten so the profile refresh below can tell when the
                // previous login was.
                var lastlogin = account.loginlast;
                // A new key is issued on every login. The old key no longer matches the Account
                // lookup in ApiBaseController, though its cached entry can still resolve until it
                // expires.
                account.sessionkey = Guid.NewGuid().ToString();
                account.loginlast = ctime;
                if (account.id > 0)
                {
                    db.Update(account);
                }
                else
                {
                    // The avatar URL is stored as sent only for a new account; the nickname is set
                    // only by the refresh below.
                    account.avatar = _avatar;
                    db.Add(account);
                }
                db.SaveChanges();
                // Refreshes nickname and avatar when the last login was more than 86400 seconds
                // ago. For example, lastlogin 1000 and ctime 90000 give 87400 < 90000, so the
                // refresh runs. The response does not wait for it.
                if (lastlogin + 86400 < ctime)
                {
                    Task.Run(() =>
                    {
                        var avatarRet = Wlniao.OpenApi.Common.Get<string>("wx", "avatar", new KeyValuePair<string, string>("openid", account.openid), new KeyValuePair<string, string>("url", _avatar));
                        if (avatarRet.success)
                        {
                            if (account.nickname != _nickname || account.avatar != avatarRet.message)
                            {
                                account.nickname = _nickname;
                                account.avatar = avatarRet.message;
                                db.Update(account);
                                db.SaveChanges();
                            }
                        }
                    }).ContinueWith(a => db.Dispose());
                }
                else
                {
                    db.Dispose();
                }
                return Json(new { success = true, message = "success", sessionkey = account.sessionkey });
            }
            return Json(new { success = ret.success, message = ret.message });
        }
    }
}
