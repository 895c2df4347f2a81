/*
 * Links a permission entry ID to an operator's Ope_Ident and Ope_Nazwisko values.
 */
namespace IxleRel.DB.Models
{
    public class UserPermissionModel
    {
        public int EqP_ID { get; set; }
        public string Ope_Ident { get; set; }
        public string Ope_Nazwisko { get; set; }
    }
}
