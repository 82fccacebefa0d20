/*
 * Wraps HTTP calls to a timetable site and an SMS gateway. Their base URLs come from NETDOG_MYSISE
 * and NETDOG_FETION, with fixed local defaults. Every call goes through Request, which shares one
 * CookieContainer. The session cookie from a successful login is therefore sent with later
 * timetable and logout calls, so ixrivelLogin must come first. Failures are logged and returned as
 * null, and ClassHandle turns the timetable HTML into a grid of strings.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace NetDog_Core
{
    /// <summary>
    /// 访问Mysise(课程表)和飞信网关, 登陆后的会话保存在cookie里
    /// </summary>
    public class HttpModule
    {
        private string mysise = Environment.GetEnvironmentVariable("NETDOG_MYSISE") ?? "http://127.0.0.1:8090/mysise/";
        private string fetion = Environment.GetEnvironmentVariable("NETDOG_FETION") ?? "http://127.0.0.1:8090/fetion/";
        /// <summary>
        /// Shared by every request and holds the login session, so one HttpModule instance is one
        /// session.
        /// </summary>
        private CookieContainer cookies = new CookieContainer();

        public bool ixrivelLogin(string id, string pass)
        {
            // Counts as success whenever the server answers without a WebException, whatever the
            // body says. Values are URL-escaped into a form body, which makes the request a POST.
            return Request(mysise + "login", "id=" + Uri.EscapeDataString(id) + "&pass=" + Uri.EscapeDataString(pass)) != null;
        }

        /// <summary>
        /// 读取课程表页面
        /// </summary>
        public string ixrivelClass()
        {
            return Request(mysise + "timetable", null);
        }

        public void ixrivelLogout()
        {
            Request(mysise + "logout", null);
        }

        /// <summary>
        /// 把课程表页面变成[节次0-7, 星期1-7]的表, null表示没课
        /// </summary>
        public string[,] ClassHandle(string page)
        {
            // Indexed [period, day]. Column 0 is never filled because day starts at 1.
            string[,] table = new string[8, 8];
            int period = 0;
            // A null page yields an all-null table. Singleline lets .*? match across line breaks
            // inside a row.
            foreach (Match row in Regex.Matches(page ?? "", "<tr>(.*?)</tr>", RegexOptions.Singleline))
            {
                MatchCollection cells = Regex.Matches(row.Groups[1].Value, "<td>(.*?)</td>", RegexOptions.Singleline);
                // Rows without <td> cells do not advance period, and rows after the eighth counted
                // row are ignored.
                if (cells.Count == 0 || period > 7)
                    continue;
                // Cell 0 is skipped and cells past index 7 are ignored; a row with 6 cells fills
                // days 1 to 5.
                for (int day = 1; day < cells.Count && day < 8; day++)
                {
                    // Inner tags are stripped, HTML entities decoded and whitespace trimmed before
                    // the empty check.
                    string text = WebUtility.HtmlDecode(Regex.Replace(cells[day].Groups[1].Value, "<[^>]*>", "")).Trim();
                    table[period, day] = text == "" ? null : text;
                }
                period++;
            }
            return table;
        }

        /// <summary>
        /// 登陆飞信后给toPhone发短信
        /// </summary>
        public void fetionSendMsg(string phone, string pass, string toPhone, string text)
        {
            // The message is sent only if the gateway login returned a response; a failed send is
            // only logged.
            if (Request(fetion + "login", "phone=" + Uri.EscapeDataString(phone) + "&pass=" + Uri.EscapeDataString(pass)) != null)
            {
                Request(fetion + "send", "to=" + Uri.EscapeDataString(toPhone) + "&msg=" + Uri.EscapeDataString(text));
            }
        }

        /// <summary>
        /// form为null时GET, 否则POST; 失败返回null
        /// </summary>
        private string Request(string url, string form)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.CookieContainer = cookies;
                if (form != null)
                {
                    byte[] body = Encoding.UTF8.GetBytes(form);
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = body.Length;
                    using (Stream s = request.GetRequestStream())
                        s.Write(body, 0, body.Length);
                }
                // For HttpWebRequest, error status codes throw WebException, so they also produce
                // null. Exceptions of other types propagate to the caller.
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    return reader.ReadToEnd();
            }
            catch (WebException e)
            {
                NetDog_Lib.Logger.ShowError(url + ": " + e.Message);
                return null;
            }
        }
    }
}
