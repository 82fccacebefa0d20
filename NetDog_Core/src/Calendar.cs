/*
 * Logs in to a course site through HttpModule, loads the timetable into a static grid, prints it,
 * then starts a background thread that checks the clock every six seconds and, in a window before
 * each of eight periods, sends that period's course with fetionSendMsg from the stored 飞信 number
 * to itself. All state is static and shared by the login call, the polling thread and NextClass:
 * myClass, DayOfweek, nowClass and hasAlert. Login must succeed before Checktime or NextClass read
 * myClass, because only a successful login fills it.
 */
using System;
using NetDog_Lib;
using System.Threading;

namespace NetDog_Core
{
    public static class Calendar
    {

        /// <summary>
        /// Set only after ixrivelLogin returns true; NextClass returns an error text while it is
        /// false.
        /// </summary>
        public static bool IsLogin = false;

        /// <summary>
        /// Weekday as 1 (Monday) to 7 (Sunday), written by Getdate and used as the column index
        /// into myClass.
        /// </summary>
        public static short DayOfweek;

        /// <summary>
        /// 我的课程表 null表示没课
        /// </summary>
        public static string[,] myClass;

        /// <summary>
        /// 最近提醒的节次, -1表示今天还没有提醒
        /// </summary>
        public static short nowClass = -1;
        /// <summary>
        /// True after an alert is sent; cleared on every poll whose hour has no case below, so
        /// together with nowClass it limits each period to one alert.
        /// </summary>
        public static bool hasAlert;
        /// <summary>
        /// Stored at login; Checktime uses it as both sender and recipient.
        /// </summary>
        public static string 飞信;
        public static string 飞信密码;

        /// <summary>
        /// 客户端登陆
        /// </summary>
        /// <param name="fei">登陆者的飞信号</param>
        /// <param name="feipass">飞信密码</param>
        ///<param name="mysise">Mysise id</param>
        ///<param name="mysisepass"> Mysse Pass</param>
        public static void Login(string fei,string feipass,string mysise,string mysisepass)
        {
            HttpModule hm = new HttpModule();
            if (hm.ixrivelLogin(mysise, mysisepass))
            {
                IsLogin = true;
                飞信 = fei;
                飞信密码 = feipass;
                // Reached only on a successful login, so the reminder thread never starts after a
                // failed one.
                printOut(hm, fei, feipass);
            }
        }
        private static void printOut(HttpModule hm, string fei, string feipass)
        {
            // The grid is indexed [period, weekday]; the loops here and Checktime assume at least
            // 8 rows, and on Sunday Checktime reads column 7.
            myClass = hm.ClassHandle(hm.ixrivelClass());
            // Logs out right after the fetch; later reminders use HttpModule only to send
            // messages.
            hm.ixrivelLogout();

            System.Console.WriteLine("【提示】读取课程表成功！");
            // Prints Monday to Friday only (columns 1 to 5), although Checktime also reads columns
            // 6 and 7.
            for (int i = 1; i < 6; i++)
            {
                System.Console.WriteLine("\n===星期" + i);
                for (int j = 0; j < 8; j++)
                {
                    if (myClass[j, i] != null)
                    {
                        System.Console.WriteLine("======第" + (j + 1) + "节：" + myClass[j, i]);
                    }
                }
            }
            System.Console.WriteLine("【提示】Message Sent！");
            // DayOfweek is set before the thread starts, so the first poll already has a valid
            // column.
            Getdate(System.DateTime.Now);
            Thread t = new Thread(CheckThread);
            t.IsBackground = true;
            t.Start();
            System.Console.WriteLine("【提示】课程提醒线程启动！");
        }
        private static void CheckThread()
        {
            while (true)
            {
                DateTime now = System.DateTime.Now;
                // "60 - Minute < 15" holds for minutes 46 to 59 (8:50 gives 10, so period 0
                // fires), and "30 - Minute < 15" holds for minutes 16 to 59 (10:20 gives 10, 10:40
                // gives -10, both fire period 1).
                switch (now.Hour)
                {
                    case 8:
                        if (60 - now.Minute < 15)
                            Checktime(0);
                        break;
                    case 10:
                        if (30 - now.Minute < 15)
                            Checktime(1);
                        break;
                    case 12:
                        if (30 - now.Minute < 15)
                            Checktime(2);
                        break;
                    case 13:
                        if (60 - now.Minute < 15)
                            Checktime(3);
                        break;
                    case 15:
                        if (30 - now.Minute < 15)
                            Checktime(4);
                        break;
                    case 16:
                        if (60 - now.Minute < 15)
                            Checktime(5);
                        break;
                    case 18:
                        if (60 - now.Minute < 15)
                            Checktime(6);
                        break;
                    case 20:
                        if (30 - now.Minute < 15)
                            Checktime(7);
                        break;
                    // Only hours with no case reset hasAlert; a listed hour outside its minute
                    // window leaves it unchanged.
                    default:
                        hasAlert = false;
                        break;

                }
                Thread.Sleep(6000);
                // Compares the weekday before and after refreshing it; on a change nowClass goes
                // back to -1 so NextClass scans from period 0 again.
                short today = DayOfweek;
                Getdate(System.DateTime.Now);
                if (DayOfweek != today)
                    nowClass = -1;
            }
        }

        /// <summary>
        /// Maps .NET DayOfWeek, where Sunday is 0, onto 1 to 7 with Monday as 1.
        /// </summary>
        private static void Getdate(DateTime dt)
        {
            switch (dt.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    DayOfweek = 1; break;
                case DayOfWeek.Tuesday:
                    DayOfweek = 2; break;
                case DayOfWeek.Wednesday:
                    DayOfweek = 3; break;
                case DayOfWeek.Thursday:
                    DayOfweek = 4; break;
                case DayOfWeek.Friday:
                    DayOfweek = 5; break;
                case DayOfWeek.Saturday:
                    DayOfweek = 6; break;
                case DayOfWeek.Sunday:
                    DayOfweek = 7; break;
            }
        }
        /// <summary>
        /// Sends only if a course exists and either no alert is active or the last alert was for
        /// another period. At 8:46 period 0 is sent and nowClass becomes 0; the poll six seconds
        /// later skips it; at 9:00 the default case clears hasAlert.
        /// </summary>
        public static void Checktime(short ke)
        {
            if (myClass[ke, DayOfweek] != null && (!hasAlert || nowClass != ke))
            {
                System.Console.WriteLine("【提醒】要上课啦！课程信息：" + myClass[ke, DayOfweek]);
                HttpModule hm = new HttpModule();
                hm.fetionSendMsg(飞信, 飞信密码, 飞信, myClass[ke, DayOfweek]);
                nowClass = ke;
                hasAlert = true;
            }
        }

        /// <summary>
        /// Returns the first non-empty slot after nowClass on today's column; with nowClass -1 the
        /// scan starts at period 0, and if nothing later exists it returns the no-more-classes
        /// text.
        /// </summary>
        public static string NextClass()
        {
            if (IsLogin)
            {
                if (nowClass == 7)
                {
                    return "今天没课啦！";
                }
                else
                {
                    for (int i = nowClass + 1; i < 8; i++)
                    {
                        if (myClass[i, DayOfweek] != null)
                        {
                            return myClass[i, DayOfweek];
                        }
                    }
                    return "今天没课啦！";
                }
            }
            else
            {
                return "Mysise登陆错误!，请检查密码!或查看飞信是否填写完毕";
            }
        }


    }
}
