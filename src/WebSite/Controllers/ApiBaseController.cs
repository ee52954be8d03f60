/*
 * Base class for the site's API controllers. Before each action it reads a nine-digit wkey from
 * the first path segment and resolves the caller's account id from a sessionkey, checking the
 * cache before the Account table. Requests without a valid wkey get an error. Requests without a
 * resolved account get login, unless the action carries NoLogin or Logout.
 */
using Models;
using System.Linq;
using Wlniao;
using Wlniao.Mvc;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Wlniao.Text;

namespace WebSite.Controllers
{
    public class ApiBaseController : XCoreController
    {
        /// <summary>
        /// These names are compared with Filter.ToString() of each of the action's filters to
        /// decide whether the action may run without an account.
        /// </summary>
        static readonly string[] filters = new string[] { "Wlniao.Mvc.NoLoginAttribute", "Wlniao.Mvc.LogoutAttribute" };

        protected string wkey = "";
        protected int uid;
        protected MyContext Db = new MyContext();

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            var reqpath = Request.Path;
            // Paths shorter than 9 characters leave wkey empty and end with wkey missing.
            if (reqpath.Value.Length >= 9)
            {
                wkey = Request.Path.Value.SplitBy("/")[0];
            }
            if (string.IsNullOrEmpty(wkey))
            {
                filterContext.Result = new JsonResult(new { success = false, message = "wkey missing" });
                return;
            }
            else if (wkey.Length != 9 || !StringUtil.IsNumber(wkey))
            {
                filterContext.Result = new JsonResult(new { success = false, message = "wkey invalid" });
                return;
            }
            else
            {
                var _sessionkey = GetRequest("sessionkey", "");
                var cacheuid = string.IsNullOrEmpty(_sessionkey) ? null : Wlniao.Caching.Cache.Get("session-" + _sessionkey);
                // Only a cache miss reaches the database. A found id is cached under session-<key>
                // with a lifetime argument of 900, while an unknown key is not cached and is
                // looked up again on every request.
                if (!string.IsNullOrEmpty(_sessionkey) && string.IsNullOrEmpty(cacheuid))
                {
                    uid = Db.Account.Where(a => a.sessionkey == _sessionkey).Select(a => a.id).FirstOrDefault();
                    if (uid > 0)
                    {
                        Wlniao.Caching.Cache.Set("session-" + _sessionkey, uid.ToString(), 900);
                    }

                }
                else
                {
                    // This branch is also reached without a sessionkey, in which case cacheuid is
                    // null.
                    uid = Convert.ToInt(cacheuid);
                }
            }
            if (uid == 0)
            {
                if (filterContext.ActionDescriptor.FilterDescriptors.Select(a => a.Filter.ToString()).Where(a => filters.Contains(a)).Count() == 0)
                {
                    filterContext.Result = new JsonResult(new { success = false, message = "login" });
                    return;
                }
            }
            base.OnActionExecuting(filterContext);
        }
        protected override void Dispose(bool disposing)
        {
            Db.Dispose();
            base.Dispose(disposing);
        }
    }
}
