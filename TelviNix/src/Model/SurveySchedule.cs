/*
 * Schedules a survey header over a date range, optionally for one chain, with required, enabled
 * and compiled flags.
 */
using System;

namespace TelviNix.Model
{
    using SQLite;
    public class SurveySchedule
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int SurveyHeaderId { get; set; }
        /// <summary>
        /// Nullable, so a schedule row may name no chain.
        /// </summary>
        public int? ChainId { get; set; }
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public bool Required { get; set; }
        public bool IsEnabled { get; set; }
        public bool Compiled { get; set; }
        public string UserIns { get; set; }
        public DateTime DateIns { get; set; }
    }
}
