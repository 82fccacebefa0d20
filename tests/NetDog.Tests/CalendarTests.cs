/*
 * Runs Calendar end to end against an in-process CampusServer on port 18090, reached through the
 * NETDOG_MYSISE and NETDOG_FETION variables. A wrong MySise password leaves it logged out, the
 * right one fills myClass, and Checktime sends a class as an SMS that is checked in the stub's
 * Sent list.
 */
using System;
using System.IO;
using Campus;
using NetDog_Core;
using Xunit;

namespace NetDog.Tests
{
    // Calendar.Login -> HttpModule -> stubs/Campus (MySise and the Fetion gateway)
    public class CalendarTests
    {
        [Fact]
        public void LoginReadsTimetableAndChecktimeSendsSms()
        {
            CampusServer campus = new CampusServer("http://127.0.0.1:18090/", Path.Combine(AppContext.BaseDirectory, "campus.json"));
            Environment.SetEnvironmentVariable("NETDOG_MYSISE", "http://127.0.0.1:18090/mysise/");
            Environment.SetEnvironmentVariable("NETDOG_FETION", "http://127.0.0.1:18090/fetion/");

            // The stub answers a bad password with 403, so IsLogin stays false and NextClass
            // returns the login error text.
            Calendar.Login("13800138000", "fx123", "0841112101", "wrong");
            Assert.False(Calendar.IsLogin);
            Assert.Equal("Mysise登陆错误!，请检查密码!或查看飞信是否填写完毕", Calendar.NextClass());

            Calendar.Login("13800138000", "fx123", "0841112101", "sise123");
            Assert.True(Calendar.IsLogin);
            Assert.Equal("高等数学 A101", Calendar.myClass[0, 1]);
            Assert.Equal("大学英语 B203", Calendar.myClass[2, 1]);
            Assert.Equal("C#程序设计 机房2", Calendar.myClass[4, 3]);
            Assert.Equal("体育 操场", Calendar.myClass[7, 5]);
            Assert.Null(Calendar.myClass[1, 1]);
            Assert.Null(Calendar.myClass[0, 2]);

            Calendar.DayOfweek = 3;
            Calendar.hasAlert = false;
            // With DayOfweek 3, Checktime(4) sends myClass[4, 3], and the Fetion account texts its
            // own number.
            Calendar.Checktime(4);
            Assert.Contains(campus.Sent, s => s[0] == "13800138000" && s[1] == "13800138000" && s[2] == "C#程序设计 机房2");
            Assert.True(Calendar.hasAlert);

            // the next period's reminder comes while hasAlert still stands, as in adjacent hours (12 and 13)
            Calendar.DayOfweek = 1;
            Calendar.Checktime(0);
            Assert.Contains(campus.Sent, s => s[2] == "高等数学 A101");
            // NextClass skips the empty myClass[1, 1] and gives myClass[2, 1].
            Assert.Equal("大学英语 B203", Calendar.NextClass());
        }
    }
}
