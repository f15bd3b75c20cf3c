using System;

namespace TelviNix.Model
{
    /// <summary>
    /// Class that models the planogram update operation 
    /// </summary>
    public class PlanogramUpdate
    {

        /// <summary>
        /// Primary key value. Set as PrimaryKey and AutoIncremental because
        /// it's necessary to host more iterations of this activity. The Primary Key is indexed and has 
        /// to be unique.
        /// </summary>
        [SQLite.PrimaryKey]
        [SQLite.AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Foreign key id of the planogram.
        /// </summary>
        public int IdPlano { get; set; }

        /// <summary>
        /// Foreign key id of the chain.
        /// </summary>
        public int IdChain { get; set; }

        /// <summary>
        /// Foreign key id of the pos.
        /// </summary>
        public int IdPos { get; set; }

        /// <summary>
        /// Boolean flag that enables or disables the planogram and the specific point of sale.
        /// If true it is operational "bind" is useful to track in the back-office the existing association in a specific given slice of time.
        /// </summary>
        public bool BindedToPos { get; set; }




        /// <summary>
        /// An integer value useful to manipulate the level of compliance, initialized to -1,
        /// non compilant value.
        /// </summary>
        public int ComplianceLevel { get; set; } = -1;

        /// <summary>
        /// Free text notes.
        /// </summary>
        public string ComplianceNotes { get; set; }

        /// <summary>
        /// The username of the author of the visit.
        /// </summary>
        public string UserId { get; set; }


        /// <summary>
        /// Method to concatenate all the fields in simple string to use it in the debugging messages
        /// </summary>
        /// <returns>Provides the string concatenation of all the fields</returns>
        public override string ToString()
        {
            // Id is not printed, so two updates with identical content log identically. A
            // ComplianceLevel of -1 means the default non-compliant value was never replaced.
            return $"IdPlano: {IdPlano.ToString()} - IdChain: {IdChain.ToString()} - IdPos: {IdPos.ToString()} - BindedToPos: {BindedToPos.ToString()} - ComplianceLevel: {ComplianceLevel.ToString()} - ComplianceNotes: {ComplianceNotes} - UserId: {UserId}";
        }

    }

}
