/*
 * Pairs an integer ID with a display name for list items.
 */
namespace IxleRel.DB.Models
{
    public class ComboboxItemsModel
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }
}
