using IxleRel.Controllers;
using IxleRel.DB;
using IxleRel.Helpers;
using System;
using System.Threading;
using Valdavan.License;

namespace IxleRel.Example
{
    /// <summary>
    /// Sets the program's classes going in the order the program does at start: ERP login,
    /// database, licence, then the queries. Nothing runs past a refused licence.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Three arguments are required, in order: SQL user, SQL password and licence token;
            // with fewer the program prints usage and returns 1.
            if (args.Length < 3)
            {
                Console.WriteLine("Użycie: IxleRel.Example.exe <użytkownik SQL> <hasło SQL> <token licencji>");
                return 1;
            }
            // The version is set here because the licence manager below is given it.
            AppStateGlobal.AppVersion = typeof(DBContext).Assembly.GetName().Version.ToString();

            if (!APIHelper.LogIn(out string errorMessage))
            {
                Console.WriteLine(errorMessage);
                return 1;
            }
            string server = APIHelper.SQLDatabaseServer;
            string database = APIHelper.SQLDatabaseName;
            Console.WriteLine($"XL: baza {APIHelper.XLDbName}, operator {APIHelper.XLUserName}");
            Console.WriteLine($"SQL: serwer {server}, baza {database}");

            bool connected = DBContext.CheckConnectionString(server, database);
            if (!connected)
            {
                // When the first check fails, the SQL login from the arguments is tried, the
                // structures are created or updated, and the check is repeated in its first form.
                DBContext.CheckConnectionString(server, database, false, args[0], args[1]);
                DBContext.CreateOrUpdateDatabaseStructures();
                connected = DBContext.CheckConnectionString(server, database);
            }
            Console.WriteLine(connected ? "Baza danych połączona." : "Brak połączenia z bazą danych.");
            if (connected)
            {
                // A missing app info record leaves the ID at 0.
                AppStateGlobal.ID = DBContext.GetAppInfo()?.PrA_ID ?? 0;
                (AppStateGlobal.XLOperatorID, AppStateGlobal.XLIsAdmin) = DBContext.CheckOperatorIDAndAdminInfo(APIHelper.OperatorCode);
            }

            var licenseManager = new LicenseManager(DBContext.GetNIP(), args[2], AppStateGlobal.AppCode, AppStateGlobal.AppVersion);
            var created = new ManualResetEventSlim();
            string licenseProblem = null;
            licenseManager.CreateSessionCompleted += (sender, e) =>
            {
                Console.WriteLine(e.Success ? $"Licencja: sesja {e.SessionId}." : "Licencja: odmowa.");
                AppStateGlobal.SessionID = e.SessionId;
                licenseProblem = e.LicenseProblem;
                created.Set();
            };
            licenseManager.Start();
            // There is no timeout, so this waits until the handler runs. The handler runs on
            // refusal too, with session 0.
            created.Wait();
            // A session ID of 0 or less means refused; the ERP session is closed before exit.
            if (AppStateGlobal.SessionID <= 0)
            {
                Console.WriteLine(licenseProblem);
                APIHelper.LogOut();
                return 1;
            }

            foreach (var query in DBContext.GetQueries(AppStateGlobal.XLOperatorID))
            {
                Console.WriteLine(query.EsQ_Name);
            }
            licenseManager.Stop();
            APIHelper.LogOut();
            return 0;
        }
    }
}
