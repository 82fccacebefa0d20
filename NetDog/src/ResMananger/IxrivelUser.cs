/*
 * Serializable record of string fields, each starting as an empty string rather than null.
 */
using System;

namespace NetDog.ResMananger
{
    [Serializable()]
    public class IxrivelUser
    {
        public string xuehao = "";
        public string MysisePass = "";
        public string Phone = "";
        public string Feion = "";
        public string BBS = "";
        public string BBSPass = "";
    }
}
