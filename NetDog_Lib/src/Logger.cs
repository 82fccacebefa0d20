/*
 * Writes each message as one console line prefixed by its level, so ShowError("x") prints "[Error]
 * x".
 */
using System;

namespace NetDog_Lib
{
    public static class Logger
    {
        public static void ShowInfo(string text)
        {
            Console.WriteLine("[Info] " + text);
        }

        public static void ShowWarning(string text)
        {
            Console.WriteLine("[Warning] " + text);
        }

        public static void ShowError(string text)
        {
            Console.WriteLine("[Error] " + text);
        }
    }
}
