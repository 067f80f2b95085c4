/*
 * Console host for the Web API controllers. Main either opens the settings window or starts an
 * HttpListener on the given or default prefix. Each accepted request is handed to a thread-pool
 * task that rebuilds it as an HttpRequestMessage. That task sends it through an in-process
 * HttpServer built by CreateServer, then copies the status, content type and body back to the
 * listener's response.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Windows.Forms;

namespace RENVILIN.eProgram.Service.DataController
{
    static class Program
    {
        /// <summary>
        /// 按特性路由承载全部控制器
        /// </summary>
        internal static HttpServer CreateServer()
        {
            var config = new HttpConfiguration();
            config.MapHttpAttributeRoutes();
            // Builds the attribute route table now, before the first request is sent through the
            // server.
            config.EnsureInitialized();
            return new HttpServer(config);
        }

        /// <summary>
        /// DataController.exe [前缀]：在前缀（默认 http://localhost:9000/）上提供数据服务；DataController.exe settings：打开设置窗口
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "settings")
            {
                Application.Run(new wSettings());
                return;
            }
            var listener = new HttpListener();
            listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://localhost:9000/");
            listener.Start();
            var server = new HttpMessageInvoker(CreateServer());
            Console.WriteLine("数据服务已启动: " + string.Join(" ", listener.Prefixes));
            // The accept loop never exits: GetContext blocks until the next request, so requests
            // are served concurrently and the process runs until killed.
            while (true)
            {
                var context = listener.GetContext();
                Task.Run(() => Serve(server, context));
            }
        }

        static async Task Serve(HttpMessageInvoker server, HttpListenerContext context)
        {
            // Only the method, URL and body stream are carried into the Web API request.
            var request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), context.Request.Url)
            {
                Content = new StreamContent(context.Request.InputStream)
            };
            using (var response = await server.SendAsync(request, CancellationToken.None))
            {
                context.Response.StatusCode = (int)response.StatusCode;
                if (response.Content != null)
                {
                    // ContentType becomes null when the response content declares no media type.
                    context.Response.ContentType = response.Content.Headers.ContentType?.ToString();
                    byte[] body = await response.Content.ReadAsByteArrayAsync();
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                // Closing the response sends it to the client, whether or not there was a body.
                context.Response.Close();
            }
        }
    }
}
