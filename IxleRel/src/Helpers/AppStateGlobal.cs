/*
 * Holds process-wide static values that any code can read or overwrite; only AppCode and
 * FullAppName are fixed by read-only initializers.
 */
namespace IxleRel.Helpers
{
    public class AppStateGlobal
    {
        public static int ID { get; set; }
        public static string LicenseKey { get; set; }
        public static string AppVersion { get; set; }
        public static int XLOperatorID { get; set; }
        public static bool XLIsAdmin { get; set; }
        public static string AppCode { get; } = "SXZ117";
        public static string FullAppName { get; } = "VALDAVAN Excel2SQL"; //tutaj można zmienić nazwę programu
        public static long SessionID { get; set; }
    }
}
