/*
 * Carries one stored query record: name, active flag, SQL text, permission type, and creation and
 * last-change dates and operators.
 */
using System;

namespace IxleRel.DB.Models
{
    public class ExcelQueryModel
    {
        public int EsQ_ID { get; set; }
        public string EsQ_Name { get; set; }
        public bool EsQ_IsActive { get; set; }
        public string EsQ_QueryString { get; set; }
        public DateTime EsQ_LastChangeDate { get; set; }
        public int EsQ_LastChangeOperatorID { get; set; }
        public DateTime EsQ_CreatedDate { get; set; }
        public int EsQ_CreatedOperatorID { get; set; }
        public int EsQ_PermissionType { get; set; }
    }

}
