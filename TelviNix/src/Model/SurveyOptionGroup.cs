/*
 * Named, country-scoped set of option choices with an enabled flag.
 */
namespace TelviNix.Model
{
    using SQLite;

    public class SurveyOptionGroup
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Country { get; set; }
        public string OptionGroupName { get; set; }
        public bool IsEnabled { get; set; }
    }
}
