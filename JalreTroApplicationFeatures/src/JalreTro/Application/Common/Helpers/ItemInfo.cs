/*
 * Carries an item's ID, its description and a decimal display sequence value.
 */
namespace JalreTro.Application.Common.Helpers
{
    public class ItemInfo
    {
        public string ID { get; set; }
        public string Description { get; set; }
        public decimal DisplaySeq { get; set; }
    }
}
