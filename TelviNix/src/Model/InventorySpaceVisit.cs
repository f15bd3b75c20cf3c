namespace TelviNix.Model
{
    /// <summary>
    /// Model class that represents and implements  an intermediate join table in a "N:N" association between
    /// a specific visit and a specific inventory space.
    /// </summary>
    public class InventorySpaceVisit
    {
        /// <summary>
        /// Primary key value. Set as PrimaryKey and AutoIncremental.
        /// The Primary Key is indexed and has to be unique.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public long id { get; set; }

        /// <summary>
        /// A foreign key id reference to a visit.
        /// </summary>
        public long idVisit { get; set; }


        /// <summary>
        /// A foreign key id reference to an inventory space.
        /// </summary>
        public long idInvSpace { get; set; }
        

        /// <summary>
        /// Method to concatenate all the fields in simple string to use it in the debugging messages
        /// </summary>
        /// <returns>Provides the string concatenation of all the fields</returns>
        public override string ToString()
        {
            // One row per visit-to-space link. Nothing here prevents the same pair from being
            // stored twice.
            return $"id: {id.ToString()} - idVisit: {idVisit.ToString()} - idInvSpace: {idInvSpace.ToString()}";
        }

    }
}
