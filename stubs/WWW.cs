// Stand-in for the SDTM library's web server: it serves the registered endpoints on 127.0.0.1.
// Sign-in is not rebuilt: every page is served to its loopback caller, whatever its acl.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace SDTM.Servers.HTTP
{
    public abstract class WWWEndpointProvider
    {
        public string[] acl;

        public abstract WWWResponse ProcessRequest(WWWRequest request);
    }

    public class WWWRequest
    {
        public HttpListenerRequest _request;

        /// <summary>
        /// The fields of a form-encoded POST body; empty for a GET.
        /// </summary>
        public Dictionary<string, string> Form = new Dictionary<string, string>();
    }

    public class WWWResponse
    {
        public string Content;
        public int Status;
        public Dictionary<string, string> Headers;

        /// <summary>
        /// The content is HTML; a 302's content is the address it redirects to.
        /// </summary>
        public WWWResponse(string content, int status, Dictionary<string, string> headers)
        {
            Content = content;
            Status = status;
            Headers = headers ?? new Dictionary<string, string>();
        }
    }

    public static class EndPointsList
    {
        internal static Dictionary<string, WWWEndpointProvider> Endpoints = new Dictionary<string, WWWEndpointProvider>();
        internal static List<KeyValuePair<string, string>> SettingsMenus = new List<KeyValuePair<string, string>>();

        public static void RegisterEndpoint(string path, WWWEndpointProvider provider)
        {
            Endpoints[Normalize(path)] = provider;
        }

        public static void RegisterSettingsMenu(string name, string path)
        {
            SettingsMenus.Add(new KeyValuePair<string, string>(name, path));
        }

        internal static string Normalize(string path)
        {
            return path.TrimEnd('/') + "/";
        }
    }

    public static class WWW
    {
        public static Dictionary<string, string> _templates = new Dictionary<string, string>();

        internal static void Start(int port)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    Serve(listener.GetContext());
                }
            }) { IsBackground = true }.Start();
        }

        private static void Serve(HttpListenerContext context)
        {
            WWWResponse response;
            try
            {
                string path = EndPointsList.Normalize(context.Request.Url.AbsolutePath);
                if (path == "/")
                {
                    response = new WWWResponse(string.Concat(EndPointsList.SettingsMenus.Select(m => "<p><a href=\"" + m.Value + "\">" + WebUtility.HtmlEncode(m.Key) + "</a></p>")), 200, null);
                }
                else if (EndPointsList.Endpoints.TryGetValue(path, out WWWEndpointProvider endpoint))
                {
                    WWWRequest request = new WWWRequest { _request = context.Request };
                    if (context.Request.ContentType != null && context.Request.ContentType.StartsWith("application/x-www-form-urlencoded"))
                    {
                        NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
                        foreach (string key in form.AllKeys.Where(k => k != null))
                        {
                            request.Form[key] = form[key];
                        }
                    }
                    lock (DedicatedServer.Sync)
                    {
                        response = endpoint.ProcessRequest(request);
                    }
                }
                else
                {
                    response = new WWWResponse("Not found", 404, null);
                }
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
                response = new WWWResponse("Internal server error", 500, null);
            }

            context.Response.StatusCode = response.Status;
            foreach (KeyValuePair<string, string> header in response.Headers)
            {
                context.Response.Headers[header.Key] = header.Value;
            }
            if (response.Status == 302)
            {
                context.Response.RedirectLocation = response.Content;
            }
            else
            {
                byte[] body = Encoding.UTF8.GetBytes(response.Content);
                context.Response.ContentType = "text/html; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            context.Response.Close();
        }
    }
}
