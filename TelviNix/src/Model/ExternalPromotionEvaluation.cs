using System;
using System.Linq;

namespace TelviNix.Model
{
    /// <summary>
    /// Model class that represent an External promotion evaluation. This model class is 
    /// used to maps an external promotion evaluation to an internal model representation.
    /// The external representation is a JSON string embedded in the HTTP call response.
    /// The internal model representation is used to store data on the local SQLite table.
    /// </summary>
    public class ExternalPromotionEvaluation
    {
        /// <summary>
        /// Primary key value. Set as PrimaryKey and AutoIncremental because
        /// we want to define an object as unique in the internal table and we don't want
        /// to respect the value coming from the external source but internal ones.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public long Id { get; set; }

        /// <summary>
        /// Attribute that points to the external promotion foreign key.
        /// </summary>
        public long IdExternalPromotion { get; set; }


        /// <summary>
        /// Attribute that points to the visit foreign key.
        /// </summary>
        public long IdVisit { get; set; }


        /// <summary>
        /// Attribute that points to the inventory space visit foreign key.
        /// </summary>
        public long IdInvSpaceVisit { get; set; }

        /// <summary>
        /// Attribute that points to a specific POS foreign key.
        /// </summary>
        public long IdPos { get; set; }
        
        /// <summary>
        /// Attribute that points to a chain foreign key.
        /// </summary>
        public long IdChain { get; set; }

        /// <summary>
        /// A country on which the external promotion is evaluated.
        /// </summary>
        public string Country { get; set; }

        /// <summary>
        /// A ranking of the external promotion.
        /// </summary>
        public long EvaluationLevel { get; set; }

        /// <summary>
        /// Free text notes.
        /// </summary>
        public string Notes { get; set; }

        /// <summary>
        /// The user name of the operator who evaluates the specific external promotion.
        /// </summary>
        public string EvaluationUser { get; set; }

        /// <summary>
        /// The date of the evaluation of the external promotion.
        /// </summary>
        public DateTime EvaluationDate { get; set; }


        /// <summary>
        /// The début date of the external promotion.
        /// </summary>
        public DateTime DateFrom { get; set; }

        /// <summary>
        /// The end date of the external promotion.
        /// </summary>
        public DateTime DateTo { get; set; }


        /// <summary>
        /// Boolean flag that shows if the evaluation has been synchronized.
        /// </summary>
        public bool Synchronized { get; set; }


        /// <summary>
        /// Method to concatenate all the fields in simple string to use it in the debugging messages
        /// </summary>
        /// <returns>Provides the string concatenation of all the fields</returns>
        public override string ToString()
        {
            // Every field is printed, Notes included, so the debug output can get long. The long
            // and DateTime values use the current culture's formatting, so the same record can log
            // differently on differently configured devices.
            return $"id: {Id.ToString()} - idExternalPromotion: {IdExternalPromotion.ToString()} - idVisit: {IdVisit.ToString()} - idInvSpaceVisit: {IdInvSpaceVisit.ToString()} - idPos: {IdPos.ToString()} - idChain: {IdChain.ToString()} - country: {Country} - evaluationLevel: {EvaluationLevel.ToString()} - notes: {Notes} - evaluationUser: {EvaluationUser} - evaluationDate: {EvaluationDate.ToString()} - dateFrom: {DateFrom.ToString()} - dateTo: {DateTo.ToString()} - synchronized: {Synchronized.ToString()}";
        }

    }
}
