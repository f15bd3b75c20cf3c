/*
 * One selectable choice inside an option group, linked by OptionGroupId and sorted by Order.
 */
namespace TelviNix.Model
{
    using SQLite;

    public class SurveyOptionChoice
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int OptionGroupId { get; set; }
        public string OptionChoiceName { get; set; }
        public bool IsEnabled { get; set; }
        public int Order { get; set; }
    }
}
