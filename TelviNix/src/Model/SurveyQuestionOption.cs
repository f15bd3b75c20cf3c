/*
 * Link row tying a question to one option choice by id.
 */
namespace TelviNix.Model
{
    using SQLite;

    public class SurveyQuestionOption
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int QuestionId { get; set; }
        public int OptionChoiceId { get; set; }
    }
}
