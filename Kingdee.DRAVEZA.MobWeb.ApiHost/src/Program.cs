/*
 * Runs an HttpListener loop that reads each request body as UTF-8 text, passes the URL path and
 * body to Dispatch, and writes back the JSON and status code it returns. Dispatch looks for a
 * controller class by name in the assembly and namespace of AcctInfoController. The class must
 * derive from BaseController and have a public parameterless instance method that returns
 * ResponseJSon. Dispatch then fills ProductID, AuJSon and BizJSon from the body and calls
 * InitiaConfig before that method. Requests are served one at a time on the main thread.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using Kingdee.DRAVEZA.AccMobWeb.AcctInfoAPI;
using Kingdee.DRAVEZA.MobWeb.APIBaseLibrary;
using Kingdee.DRAVEZA.MobWeb.Entity.JsonObject;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Kingdee.DRAVEZA.MobWeb.ApiHost
{
    /// <summary>
    /// Web API 宿主：serves POST /{Controller}/{Method} with HttpListener.
    /// </summary>
    public class Program
    {
        static void Main(string[] args)
        {
            // The prefix comes from the first argument, or else from the Prefix app setting, or
            // else the local port-8080 default.
            string prefix = args.Length > 0 ? args[0] : (ConfigurationManager.AppSettings["Prefix"] ?? "http://127.0.0.1:8080/");
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Listening on " + prefix);
            while (true)
            {
                // GetContext blocks until a request arrives, so the next request waits until this
                // one is closed.
                HttpListenerContext context = listener.GetContext();
                try
                {
                    string body;
                    using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                    int statusCode;
                    string json = Dispatch(context.Request.Url.AbsolutePath, body, out statusCode);
                    byte[] bytes = Encoding.UTF8.GetBytes(json);
                    context.Response.StatusCode = statusCode;
                    context.Response.ContentType = "application/json; charset=utf-8";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                catch (Exception ex)
                {
                    // Bad JSON from JObject.Parse, or an exception thrown by the controller method
                    // (which arrives wrapped by Invoke), ends here with status 400 and no body.
                    Console.WriteLine(ex);
                    context.Response.StatusCode = 400;
                }
                // Close sits outside the try, so the response is ended after success and after
                // failure alike.
                context.Response.Close();
            }
        }

        /// <summary>
        /// Finds {Controller}Controller and its method, sets the request on it and calls it.
        /// </summary>
        /// <param name="path">/{Controller}/{Method}</param>
        /// <param name="body">请求 JSON：ProductID、AuJSon、BizJSon</param>
        /// <param name="statusCode">HTTP 状态码</param>
        /// <returns>返回的 JSON 文本</returns>
        public static string Dispatch(string path, string body, out int statusCode)
        {
            // A path of "/AcctInfo/GetList/" trims to two parts and can match, while "/a/b/c"
            // gives three parts and falls through to 404.
            string[] parts = path.Trim('/').Split('/');
            // The lookup ignores case and returns null instead of throwing, so "/acctinfo/..."
            // still finds AcctInfoController and an unknown name leads to 404.
            Type controllerType = parts.Length == 2 ? typeof(AcctInfoController).Assembly.GetType(typeof(AcctInfoController).Namespace + "." + parts[0] + "Controller", false, true) : null;
            MethodInfo method = controllerType == null || !typeof(BaseController).IsAssignableFrom(controllerType) ? null
                : controllerType.GetMethod(parts[1], BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase, null, Type.EmptyTypes, null);
            // An unknown controller, an unknown method, or a method with another return type all
            // give 404 with an empty body, before the body is parsed.
            if (method == null || method.ReturnType != typeof(ResponseJSon))
            {
                statusCode = 404;
                return "";
            }
            JObject request = JObject.Parse(body);
            BaseController controller = (BaseController)Activator.CreateInstance(controllerType);
            controller.ProductID = (string)request["ProductID"];
            // A key missing from the body leaves the property null, and the controller must handle
            // that.
            controller.AuJSon = request["AuJSon"] == null ? null : request["AuJSon"].ToObject<AuJSon>();
            controller.BizJSon = request["BizJSon"] == null ? null : request["BizJSon"].ToObject<BizJSon>();
            statusCode = 200;
            // If InitiaConfig returns false, the method is not called. The reply is still HTTP
            // 200, with Result "201" in the JSON.
            ResponseJSon response = controller.InitiaConfig(WebAPICommon.SYS_PATH)
                ? (ResponseJSon)method.Invoke(controller, null)
                : new ResponseJSon() { Result = "201", ErrMsg = "初始化配置失败！" };
            return JsonConvert.SerializeObject(response);
        }
    }
}
