/*
 * Describes one application record: its ID, code, name, key and current version string.
 */
namespace IxleRel.DB.Models
{
    public class ProAppModel
    {
        public int PrA_ID { get; set; }
        public string PrA_ApplicationCode { get; set; }
        public string PrA_ApplicationName { get; set; }
        public string PrA_ApplicationKey { get; set; }
        public string PrA_CurrentAppVersion { get; set; }
    }
}
