/*
 * Keeps a single process-wide XL API session in static state and exposes display values read from
 * it. LogIn fills LoginInfo and calls XLLogin. On success it stores the session ID, sets IsLogged
 * and fetches connection details into ConnectionInfo; LogOut ends that session. The display
 * properties fall back to a placeholder text while their source object is null. GetOperator and
 * ShowXLWindow read LoginInfo.Wersja directly, so they need LogIn to have run first.
 */
using cdn_api;
using NLog;
using IxleRel.DB;
using System;
using System.Runtime.CompilerServices;
using XLApi = cdn_api.cdn_api;

namespace IxleRel.Controllers
{
    public class APIHelper
    {
        /// <summary>
        /// Replaced on every login attempt, including failed ones, so after a failed attempt it is
        /// no longer null.
        /// </summary>
        private static XLLoginInfo_20210 LoginInfo;

        /// <summary>
        /// Assigned only after a successful XLLogin, then filled by the XLPolaczenie call.
        /// </summary>
        public static XLPolaczenieInfo_20210 ConnectionInfo;

        public static int SessionID { get; set; }
        public static bool IsLogged { get; set; }

        public static string XLDbName
        {
            get
            {
                if (LoginInfo != null)
                {
                    return LoginInfo.Baza;
                }
                return "<nie połączono>";
            }
        }

        public static string XLUserName
        {
            get
            {
                if (LoginInfo != null)
                {
                    return LoginInfo.OpeIdent;
                }
                return "<nie połączono>";
            }
        }

        public static string SQLDatabaseServer
        {
            get
            {
                if (ConnectionInfo != null)
                {
                    return ConnectionInfo.Serwer;
                }
                return "<nie połączono>";
            }
        }

        public static string SQLDatabaseName
        {
            get
            {
                if (ConnectionInfo != null)
                {
                    return ConnectionInfo.Baza;
                }
                return "<nie połączono>";
            }
        }

        // Funkcja do logowania do bazy
        public static bool LogIn(out string errorMessage)
        {
            errorMessage = string.Empty;
            // When a session already exists, the method returns true at once with an empty
            // errorMessage and makes no new login.
            bool result = IsLogged;
            int retValue = -1;
            if (!IsLogged)
            {
                LoginInfo = new XLLoginInfo_20210();
                LoginInfo.ProgramID = "Valdavan Excel2SQL";
                LoginInfo.Wersja = 20210;

                int sessionId = -1;

                retValue = XLApi.XLLogin(LoginInfo, ref sessionId);
                // Success needs both a zero return code and a positive session ID.
                if (retValue == 0 && sessionId > 0)
                {
                    IsLogged = true;
                    SessionID = sessionId;
                    result = true;

                    ConnectionInfo = new XLPolaczenieInfo_20210
                    {
                        Wersja = LoginInfo.Wersja
                    };

                    XLApi.XLPolaczenie(ConnectionInfo);
                }
                else
                {
                    // Example: a return of -5 gets its text from XLLoginResultInfo. A return of 0
                    // with sessionId 0 gets the session message. A return of 0 with sessionId
                    // still -1 returns false with an empty errorMessage.
                    if (retValue != 0)
                    {
                        errorMessage = XLLoginResultInfo(retValue);
                    }
                    else if (sessionId == 0)
                    {
                        errorMessage = "Niepowodzenie tworzenia sesji. Proszę wyciąć poprzednią sesję.";
                    }
                    IsLogged = false;
                }
            }

            return result;
        }

        public static void LogOut()
        {
            if (IsLogged)
            {
                // SessionID keeps its old value after logout, and LoginInfo and ConnectionInfo are
                // not cleared.
                XLApi.XLLogout(SessionID);
                IsLogged = false;
            }
        }

        public static int? GetOperator()
        {
            // Builds the request with -1 as GIDNumer. A positive result can only be a number left
            // in the structure after the API call.
            XLGIDGrupaInfo_20210 gidInfo = new XLGIDGrupaInfo_20210();
            gidInfo.Wersja = LoginInfo.Wersja;

            gidInfo.GIDTyp = 128;
            gidInfo.GIDNumer = -1;
            gidInfo.GIDGrpNumer = 0;

            // A nonzero code, or a GIDNumer that is still not positive, gives null.
            int ret = XLApi.XLUruchomFormatkeWgGID(gidInfo);
            if (ret != 0)
            {
                return null;
            }
            else if (gidInfo.GIDNumer > 0)
            {
                return gidInfo.GIDNumer;
            }
            return null;
        }

        /// <summary>
        /// Works like GetOperator but with a caller-chosen type and number. A nonzero API code is
        /// also logged, and with a positive gidNumber a successful call returns a positive value.
        /// </summary>
        public static int? ShowXLWindow(int gidType, int gidNumber)
        {
            XLGIDGrupaInfo_20210 gidInfo = new XLGIDGrupaInfo_20210();
            gidInfo.Wersja = LoginInfo.Wersja;

            gidInfo.GIDTyp = gidType;
            gidInfo.GIDNumer = gidNumber;
            gidInfo.GIDGrpNumer = 0;

            int ret = XLApi.XLUruchomFormatkeWgGID(gidInfo);
            if (ret != 0)
            {
                // Passes the method name explicitly and no exception, so the log line carries the
                // code text and empty message parts.
                LogError(null, "ShowXLWindow",
                    string.Format("Uruchom XLUruchomFormatkeWgGID, błąd API = {0}", ret));
                return null;
            }
            else if (gidInfo.GIDNumer > 0)
            {
                return gidInfo.GIDNumer;
            }
            return null;
        }

        public static int OperatorID
        {
            get
            {
                if (LoginInfo != null)
                {
                    // Each read runs a database lookup by operator identifier; the value is not
                    // cached.
                    return DBContext.GetOperatorIDByCode(LoginInfo.OpeIdent);
                }
                return -1;
            }
        }

        public static string OperatorCode
        {
            get
            {
                if (LoginInfo != null)
                {
                    return LoginInfo.OpeIdent;
                }
                return "";
            }
        }

        /// <summary>
        /// Turns XLLogin return codes into user messages. Codes with no case, such as 4, fall to
        /// the default text with the number included.
        /// </summary>
        private static string XLLoginResultInfo(int value)
        {
            switch (value)
            {
                case -9:
                    return "Operator nie jest podpięty do żadnego centrum.";
                case -8:
                    return "Nie podano nazwy bazy.";
                case -7:
                    return "Baza niezarejestrowana w systemie.";
                case -6:
                    return "Nie podano hasła lub brak operatora.";
                case -5:
                    return "Nieprawidłowe hasło.";
                case -4:
                    return "Konto operatora zablokowane.";
                case -3:
                    return "Nie podano nazwy programu (pole ProgramID).";
                case -2:
                    return "Błąd otwarcia pliku tekstowego, do którego mają być zapisywane komunikaty. Nie znaleziono ścieżki lub nazwa pliku jest nieprawidłowa.";
                case -1:
                    return "Podano niepoprawną wersję API.";
                case 0:
                    return "Logowanie powiodło się.";
                case 1:
                    return "Inicjalizacja nie powiodła się.";
                case 2:
                    return "Istnieje już jedna instancja programu, nastąpiło ponowne logowanie na tego samego operatora na tej samej maszynie.";
                case 3:
                    return "Istnieje już jedna instancja programu, nastąpiło ponowne logowanie z innego komputera, na tego samego operatora jednakże operator nie posiada prawa do wielokrotnego logowania";
                case 5:
                    return "Praca teminalowa. Operator nie ma prawa do wielokrotnego logowania. Na pytanie czy usunąć instniejące sesje terminalowe wybrano odpowiedź \"Nie\".";
                case 61:
                    return "Błąd zakładania nowej sesji.";
                default:
                    return string.Format("Nieznany powód błędnego logowania o numerze: {0}.", value);
            }
        }

        #region log error

        /// <summary>
        /// CallerMemberName fills methodName when it is omitted. Non-blank additionalInfo goes on
        /// its own line first, and a null ex leaves the message and stack-trace parts empty.
        /// </summary>
        private static void LogError(Exception ex, [CallerMemberName] string methodName = "", string additionalInfo = "")
        {
            if (!string.IsNullOrWhiteSpace(additionalInfo))
            {
                LogManager.GetCurrentClassLogger().Error(additionalInfo + "\n" + methodName + ": " + ex?.Message + "\nStackTrace:" + ex?.StackTrace);
                return;
            }

            LogManager.GetCurrentClassLogger().Error(methodName + ": " + ex?.Message + "\nStackTrace:" + ex?.StackTrace);
        }

        #endregion
    }
}
