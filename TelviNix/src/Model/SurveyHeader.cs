/*
 * sqlite-net row describing a survey: country, name, instructions, state, and who inserted it and
 * when.
 */
using System;

namespace TelviNix.Model
{
    using SQLite;

    public class SurveyHeader
    {
        [PrimaryKey]
        public long Id { get; set; }
        public string Country { get; set; }
        public string SurveyName { get; set; }
        public string Instructions { get; set; }
        public string OtherHeaderInfo { get; set; }
        public surveyState State { get; set; }
        public DateTime DateIns { get; set; }
        public string UserIns { get; set; }

        /// <summary>
        /// All is the first member, so a State that was never set reads as All.
        /// </summary>
        public enum surveyState
        {
            All,
            Draft,
            Deleted,
            Scheduled,
            Ended
        }
    }
}
