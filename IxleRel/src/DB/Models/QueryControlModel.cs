/*
 * Defines two records tied to a query by an EsQID field. One is an input control with type, label,
 * initial and default-value queries and order. The other is a variable with mapping column, type
 * and nullability, plus a settable value and error text. Each record maps its numeric type to an
 * SQL-style type name through a read-only property, and unmapped numbers get a fallback label.
 */
using IxleRel.Enums;

namespace IxleRel.DB.Models
{
    public class QueryControlModel
    {
        public int SqC_ID { get; set; }
        public int SqC_EsQID { get; set; }
        public int SqC_TypeID { get; set; }
        public string SqC_Name { get; set; }
        public string SqC_DisplayText { get; set; }
        public string SqC_InitQuery { get; set; }
        public string SqC_DefaultValueQuery { get; set; }
        public int SqC_OrdinalNumber { get; set; }
        /// <summary>
        /// Maps the literal codes 1 to 7; for example, 5 gives DATE and 8 gives the fallback label.
        /// </summary>
        public string ControlType
        {
            get
            {
                switch (SqC_TypeID)
                {
                    case 1:
                        return "VARCHAR";
                    case 2:
                        return "BIT";
                    case 3:
                        return "INT";
                    case 4:
                        return "DECIMAL";
                    case 5:
                        return "DATE";
                    case 6:
                        return "DATETIME";
                    case 7:
                        return "LISTA";
                    default:
                        return "NIEOBSŁUŻONY TYP";
                }
            }
        }
    }

    public class QueryVariableModel
    {
        public int SqV_ID { get; set; }
        public int SqV_EsQID { get; set; }
        public string SqV_VariableName { get; set; }
        public string SqV_MappingColumn { get; set; }
        public int SqV_VariableType { get; set; }
        public bool SqV_IsNullableValue { get; set; }
        /// <summary>
        /// Uses QueryParameterType member values instead of literals, so this mapping follows that
        /// enum's numbering. Only five members are handled, so any other value, including a
        /// date-only or list type, gives the fallback label.
        /// </summary>
        public string VariableType
        {
            get
            {
                switch (SqV_VariableType)
                {
                    case (int)QueryParameterType.String:
                        return "VARCHAR";
                    case (int)QueryParameterType.Boolean:
                        return "BIT";
                    case (int)QueryParameterType.Int:
                        return "INT";
                    case (int)QueryParameterType.Money:
                        return "DECIMAL";
                    case (int)QueryParameterType.DateTime:
                        return "DATETIME";
                    default:
                        return "NIEOBSŁUŻONY TYP";
                }
            }
        }
        public object VariableValue { get; set; }
        public string ReadError { get; set; }
    }

}
