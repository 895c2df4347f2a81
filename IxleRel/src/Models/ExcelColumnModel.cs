/*
 * Describes a spreadsheet column by name, letter and number, and a sheet by position and name;
 * only spaces become underscores.
 */
namespace IxleRel.Models
{
    public class ExcelColumnModel
    {
        public string ColumnName { get; set; }
        public string ColumnNameWithoutWhitespace { get { return ColumnName.Replace(" ", "_"); } }
        public string ColumnLetter { get; set; }
        public int ColumnNumber { get; set; }
    }

    public class SheetModel
    {
        public int Position { get; set; }

        public string Name { get; set; }
    }
}
