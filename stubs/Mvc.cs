// Stand-in for the Wlniao MVC library: controller bases and filter attributes, written from the
// calls that src/ makes. iController's sign-in stands in for iCenter's: the tenant comes from a
// wkey value on the request, kept in a cookie for the page's later calls.
using System;
using System.IO;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Wlniao
{
    public class XCoreController : Controller
    {
        /// <summary>The request's method value: pager, set, get, del, check...</summary>
        protected string method
        {
            get { return GetRequest("method", ""); }
        }
        /// <summary>The error text that the view shows.</summary>
        protected string errorMsg
        {
            get { return ViewData["errorMsg"] as string; }
            set { ViewData["errorMsg"] = value; }
        }
        /// <summary>A query value, else a form value, else the default.</summary>
        protected string GetRequestNoSecurity(string name, string value)
        {
            string got = Request.Query[name];
            if (string.IsNullOrEmpty(got) && Request.HasFormContentType)
            {
                got = Request.Form[name];
            }
            return string.IsNullOrEmpty(got) ? value : got;
        }
        protected string GetRequest(string name, string value)
        {
            return GetRequestNoSecurity(name, value);
        }
        protected int GetRequestInt(string name)
        {
            return Convert.ToInt(GetRequest(name, ""));
        }
        /// <summary>The raw request body.</summary>
        protected string GetPostString()
        {
            return new StreamReader(Request.Body).ReadToEndAsync().Result;
        }
    }
}

namespace Wlniao.Mvc
{
    public class NoLoginAttribute : Attribute, IFilterMetadata { }
    public class LogoutAttribute : Attribute, IFilterMetadata { }
}

namespace Wlniao.i
{
    public class iController : XCoreController
    {
        protected string _wkey = "";
        public override void OnActionExecuting(ActionExecutingContext context)
        {
            _wkey = GetRequest("wkey", Request.Cookies["wkey"]);
            if (string.IsNullOrEmpty(_wkey))
            {
                context.Result = Json(new { success = false, message = "login" });
                return;
            }
            Response.Cookies.Append("wkey", _wkey);
            base.OnActionExecuting(context);
        }
    }
}
