namespace TelviNix
{
    /// <summary>Home screen sections, the section numbers ChoosePosScreen takes.</summary>
    public enum Procedure { MandatoryVisits = 1, AutoschedulableVisits = 2, ClosedVisits = 3 }

    /// <summary>Visit.state. Scheduled and Open are the other names of the planned and confirmed states.</summary>
    public enum VisitState { PLANNED = 1, CONFIRMED = 2, Finished = 4, Scheduled = PLANNED, Open = CONFIRMED }

    /// <summary>Visit.type.</summary>
    public enum VisitType { Mandatory = 1 }

    /// <summary>SurveyInputType ids of the survey questions.</summary>
    public enum SurveyInputTypes { Text = 1 }
}
