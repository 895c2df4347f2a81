/*
 * Holds one key-value configuration entry tied to an application by PaC_ApplicationID.
 */
namespace IxleRel.DB.Models
{
    public class ProAppConfigModel
    {
        public int PaC_ID { get; set; }
        public int PaC_ApplicationID { get; set; }
        public string PaC_Key { get; set; }
        public string PaC_Value { get; set; }
    }
}
