using System;

namespace TelviNix.Model
{
    /// <summary>
    /// Model class that represent a transient object which represent an inventory space in a specific 
    /// visit during an update of the inventory space, managed by the Mivolix Sales SFA Mobile App.
    /// </summary>
    public class InventorySpaceUpdate
    {

        /// <summary>
        /// Primary key value. Set as PrimaryKey and AutoIncremental.
        /// The Primary Key is indexed and has to be unique.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// The foreign key reference to the inventory space located in the POS in which is
        /// running the Mivolix Sales SFA Mobile iPad application.
        /// </summary>
        public int IdInventorySpace { get; set; }

        /// <summary>
        /// The foreign key reference to the visit located in the POS in which is
        /// running the Mivolix Sales SFA Mobile iPad application.
        /// </summary>
        public int IdVisit { get; set; }

        /// <summary>
        /// Boolean flag that enables or disables a specific update of an inventory space model. If it is false,
        /// the inventory space update is not sent, for instance in case of the operator click on "Cancel" button.
        /// </summary>
        public bool isEnabled { get; set; }


        /// <summary>
        /// Method to concatenate all the fields in simple string to use it in the debugging messages
        /// </summary>
        /// <returns>Provides the string concatenation of all the fields</returns>
        public override string ToString()
        {
            // isEnabled false marks an update that is not to be sent, such as after a cancel. Rows
            // stay in the table, so callers must filter on this flag.
            return $"Id: {Id.ToString()} - IdInventorySpace: {IdInventorySpace.ToString()} - IdVisit: {IdVisit.ToString()} - isEnabled: {isEnabled.ToString()}";
        }


    }
}
