/*
 * Names an input type by integer id for survey questions.
 */
namespace TelviNix.Model
{
    public class SurveyInputType
    {
        public int Id { get; set; }
        public string inputTypeName { get; set; }
    }
}
