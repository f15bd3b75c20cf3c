/*
 * Aggregates that nest a whole survey for transfer: a header, sections that each hold their
 * questions, and schedules. Each question carries its input type, answer, option group with its
 * choices, and question-option links.
 */
using System.Collections.Generic;

namespace TelviNix.Model
{
    public class Survey
    {
        public SurveyHeader header { get; set; }
        public List<SurveySectionQuestions> Sections { get; set; }
        public List<SurveySchedule> Schedule { get; set; }
    }

    public class SurveySectionQuestions
    {
        public SurveySection Section { get; set; }
        public List<SurveyQuestionExtended> Questions { get; set; }
    }

    /// <summary>
    /// Bundles one question with everything needed to render and answer it.
    /// </summary>
    public class SurveyQuestionExtended
    {
        public SurveyQuestion Question { get; set; }
        public SurveyInputType InputType { get; set; }
        public SurveyAnswer Answer { get; set; }
        public SurveyOptionGroupOptionChoiches OptionGroups { get; set; }
        public List<SurveyQuestionOption> QuestionOptions { get; set; }
    }

    public class SurveyOptionGroupOptionChoiches
    {
        public SurveyOptionGroup OptionGroup { get; set; }
        public List<SurveyOptionChoice> OptionChoices { get; set; }
    }
}
