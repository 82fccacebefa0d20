// Stand-in for the school's MySise timetable site and the Fetion SMS gateway, for running and
// testing NetDog without them. Students and Fetion accounts come from campus.json beside it.
//   /mysise/login (POST id, pass)   /mysise/timetable   /mysise/logout
//   /fetion/login (POST phone, pass)   /fetion/send (POST to, msg)
// The Fetion side prints each text it sends and keeps it in Sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace Campus
{
    public class CampusServer
    {
        public List<string[]> Sent = new List<string[]>();

        private HttpListener listener = new HttpListener();
        private JsonElement data;
        private Dictionary<string, string> sessions = new Dictionary<string, string>();
        private static readonly string[] Days = { "星期一", "星期二", "星期三", "星期四", "星期五", "星期六", "星期日" };

        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8090/";
            new CampusServer(prefix, Path.Combine(AppContext.BaseDirectory, "campus.json"));
            Console.WriteLine("Campus stand-in on " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        public CampusServer(string prefix, string dataFile)
        {
            data = JsonDocument.Parse(File.ReadAllText(dataFile)).RootElement;
            listener.Prefixes.Add(prefix);
            listener.Start();
            Thread t = new Thread(Serve);
            t.IsBackground = true;
            t.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(ctx);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    ctx.Response.StatusCode = 500;
                }
                ctx.Response.Close();
            }
        }

        private void Answer(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            Dictionary<string, string> form = ReadForm(ctx.Request);
            Cookie cookie = ctx.Request.Cookies["session"];
            string user = null;
            if (cookie != null)
                lock (sessions)
                    sessions.TryGetValue(cookie.Value, out user);

            if (path.EndsWith("/mysise/login") || path.EndsWith("/fetion/login"))
            {
                bool mysise = path.EndsWith("/mysise/login");
                string id = mysise ? Get(form, "id") : Get(form, "phone");
                JsonElement account = Find(mysise ? "students" : "fetion", mysise ? "id" : "phone", id);
                if (account.ValueKind == JsonValueKind.Undefined || account.GetProperty("password").GetString() != Get(form, "pass"))
                {
                    ctx.Response.StatusCode = 403;
                    return;
                }
                string token = Guid.NewGuid().ToString("N");
                lock (sessions)
                    sessions[token] = (mysise ? "mysise:" : "fetion:") + id;
                ctx.Response.SetCookie(new Cookie("session", token, "/"));
                Write(ctx, "OK");
            }
            else if (path.EndsWith("/mysise/timetable") && user != null && user.StartsWith("mysise:"))
            {
                Write(ctx, Timetable(Find("students", "id", user.Substring(7))));
            }
            else if (path.EndsWith("/mysise/logout") && cookie != null)
            {
                lock (sessions)
                    sessions.Remove(cookie.Value);
                Write(ctx, "OK");
            }
            else if (path.EndsWith("/fetion/send") && user != null && user.StartsWith("fetion:"))
            {
                string[] sms = { user.Substring(7), Get(form, "to"), Get(form, "msg") };
                lock (Sent)
                    Sent.Add(sms);
                Console.WriteLine("[Fetion] " + sms[0] + " -> " + sms[1] + ": " + sms[2]);
                Write(ctx, "OK");
            }
            else
            {
                ctx.Response.StatusCode = 403;
            }
        }

        private string Timetable(JsonElement student)
        {
            StringBuilder sb = new StringBuilder("<html><body><table>\n<tr><th>节次</th>");
            foreach (string day in Days)
                sb.Append("<th>" + day + "</th>");
            sb.Append("</tr>\n");
            for (int period = 1; period <= 8; period++)
            {
                sb.Append("<tr><td>第" + period + "节</td>");
                for (int weekday = 1; weekday <= 7; weekday++)
                {
                    string name = "&nbsp;";
                    foreach (JsonElement c in student.GetProperty("classes").EnumerateArray())
                        if (c.GetProperty("weekday").GetInt32() == weekday && c.GetProperty("period").GetInt32() == period)
                            name = WebUtility.HtmlEncode(c.GetProperty("name").GetString());
                    sb.Append("<td>" + name + "</td>");
                }
                sb.Append("</tr>\n");
            }
            return sb.Append("</table></body></html>").ToString();
        }

        private JsonElement Find(string list, string key, string value)
        {
            foreach (JsonElement e in data.GetProperty(list).EnumerateArray())
                if (e.GetProperty(key).GetString() == value)
                    return e;
            return default(JsonElement);
        }

        private static Dictionary<string, string> ReadForm(HttpListenerRequest request)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            if (!request.HasEntityBody)
                return form;
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            foreach (string pair in body.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0)
                    form[WebUtility.UrlDecode(pair.Substring(0, eq))] = WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return form;
        }

        private static string Get(Dictionary<string, string> form, string key)
        {
            string value;
            return form.TryGetValue(key, out value) ? value : null;
        }

        private static void Write(HttpListenerContext ctx, string text)
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            ctx.Response.ContentType = "text/html; charset=utf-8";
            ctx.Response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
