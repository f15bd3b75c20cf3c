/*
 * Survey question row linked to its section, its input type and an optional option group, with
 * required flags and an order value.
 */
namespace TelviNix.Model
{
    using SQLite;
    public class SurveyQuestion
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int ParentId { get; set; }
        public int SurveySectionId { get; set; }
        public int InputTypeId { get; set; }
        public string QuestionName { get; set; }
        public string QuestionSubtext { get; set; }
        public bool QuestionRequired { get; set; }
        public bool AnswerRequired { get; set; }
        /// <summary>
        /// Nullable, so null means the question has no linked option group.
        /// </summary>
        public int? OptionGroupId { get; set; }
        public bool AllowMutipleOptionAnswers { get; set; }
        /// <summary>
        /// Pairs with AllowMutipleOptionAnswers as the cap on how many options may be picked.
        /// </summary>
        public int MaxMutipleOptionAnswers { get; set; }
        public int DependentQuestionOptionId { get; set; }
        public int Order { get; set; }
    }
}
