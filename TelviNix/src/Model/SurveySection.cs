/*
 * Section of a survey, tied to it by SurveyHeaderId, with a name, title, subtitle, required flag
 * and ordering value.
 */
namespace TelviNix.Model
{
    using SQLite;
    public class SurveySection
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int SurveyHeaderId { get; set; }
        public string SectionName { get; set; }
        public string SectionTitle { get; set; }
        public string SectionSubTitle { get; set; }
        public bool SectionRequired { get; set; }
        public int Order { get; set; }
    }
}
