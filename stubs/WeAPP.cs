// Stand-in for the WeChat mini program client and the platform's openapi of the Wlniao library.
// WeChat's sign-in can't be had here: any code but an empty one gives an openid derived from it.
// The openapi's wx/avatar answers the address it was given.
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Wlniao.WeAPP
{
    public class Client
    {
        public ApiResult<Response.JsCode2SessionResponse> JsCode2Session(Request.JsCode2SessionRequest request)
        {
            var result = new ApiResult<Response.JsCode2SessionResponse>();
            if (string.IsNullOrEmpty(request.js_code))
            {
                result.message = "js_code不能为空";
                return result;
            }
            result.success = true;
            result.data = new Response.JsCode2SessionResponse { openid = "o" + System.Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(request.js_code))) };
            return result;
        }
    }
}

namespace Wlniao.WeAPP.Request
{
    public class JsCode2SessionRequest
    {
        public string js_code { get; set; }
    }
}

namespace Wlniao.WeAPP.Response
{
    public class JsCode2SessionResponse
    {
        public string openid { get; set; }
    }
}

namespace Wlniao.OpenApi
{
    public static class Common
    {
        public static ApiResult<T> Get<T>(string controller, string action, params KeyValuePair<string, string>[] parameters)
        {
            return new ApiResult<T> { success = true, message = parameters.FirstOrDefault(a => a.Key == "url").Value };
        }
    }
}
