using System;

namespace TelviNix.Model
{
    /// <summary>
    /// Model class that formalizes a logical table. A logical table is the classic set of tables closer to
    /// the idea of preserving relational database theories even in a mobile device. A logical table cannot
    /// be used as a visible picker because it has not its own name per se.
    /// </summary>
    public class PlanogramPOSCompliance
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
        /// Foreign key id of the visit.
        /// </summary>
        public int IdVisit { get; set; }


        /// <summary>
        /// Foreign key id of the planogram.
        /// </summary>
        public int IdPlano { get; set; }


        /// <summary>
        /// An integer value useful to manipulate the level of compliance.
        /// </summary>
        public int ComplianceLevel { get; set; }

        /// <summary>
        /// Free text notes.
        /// </summary>
        public string ComplianceNotes { get; set; }

        /// <summary>
        /// The date inclusive of hour and minute of the last update.
        /// </summary>
        public DateTime DateIns { get; set; }




        /// <summary>
        /// Method to concatenate all the fields in simple string to use it in the debugging messages
        /// </summary>
        /// <returns>Provides the string concatenation of all the fields</returns>
        public override string ToString()
        {
            // Several rows per visit and planogram are allowed, since the key is auto-increment.
            // Each one is a separate compliance iteration and is printed without grouping.
            return $"Id: {Id.ToString()} - IdVisit: {IdVisit.ToString()} - IdPlano: {IdPlano.ToString()} - ComplianceLevel: {ComplianceLevel.ToString()} - ComplianceNotes: {ComplianceNotes} - DateIns: {DateIns.ToString()}";
        }
    }
}
