// Stand-in for the ERP's own API assembly cdn_api.dll, which can't be had here. It holds only the
// members APIHelper calls. The ERP's login window and forms are not rebuilt: what the operator
// would pick there comes from environment variables (XL_DATABASE, XL_OPERATOR, XL_SQL_SERVER,
// XL_PICKED_GIDNUMER).
using System;
using System.Threading;

namespace cdn_api
{
    public class XLLoginInfo_20210
    {
        public int Wersja;
        public string ProgramID;
        public string Baza;
        public string OpeIdent;
    }

    public class XLPolaczenieInfo_20210
    {
        public int Wersja;
        public string Serwer;
        public string Baza;
    }

    public class XLGIDGrupaInfo_20210
    {
        public int Wersja;
        public int GIDTyp;
        public int GIDNumer;
        public int GIDGrpNumer;
    }

    public static class cdn_api
    {
        private const int ApiVersion = 20210;
        private static int lastSessionID;

        /// <summary>
        /// -1 for another API version, -3 without a program name, else 0 and a new session id.
        /// </summary>
        public static int XLLogin(XLLoginInfo_20210 loginInfo, ref int sessionID)
        {
            if (loginInfo.Wersja != ApiVersion)
                return -1;
            if (string.IsNullOrEmpty(loginInfo.ProgramID))
                return -3;

            loginInfo.Baza = Setting("XL_DATABASE", "XL");
            loginInfo.OpeIdent = Setting("XL_OPERATOR", "ADMIN");
            sessionID = Interlocked.Increment(ref lastSessionID);
            return 0;
        }

        public static int XLPolaczenie(XLPolaczenieInfo_20210 connectionInfo)
        {
            connectionInfo.Serwer = Setting("XL_SQL_SERVER", "127.0.0.1");
            connectionInfo.Baza = Setting("XL_DATABASE", "XL");
            return 0;
        }

        public static int XLLogout(int sessionID)
        {
            return 0;
        }

        /// <summary>
        /// Shows no window and answers 0. The list form (GIDNumer -1) hands back the record picked
        /// in XL_PICKED_GIDNUMER, when that is set.
        /// </summary>
        public static int XLUruchomFormatkeWgGID(XLGIDGrupaInfo_20210 gidInfo)
        {
            int picked;
            if (gidInfo.GIDNumer == -1 && int.TryParse(Environment.GetEnvironmentVariable("XL_PICKED_GIDNUMER"), out picked))
                gidInfo.GIDNumer = picked;
            return 0;
        }

        private static string Setting(string name, string defaultValue)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }
}
