using System;

namespace TelviNix.Model
{
    /// <summary>
    /// Model class that records the last update date of a synchronization process for every 
    /// single table.
    /// </summary>
    public class LastUpdates
    {
        /// <summary>
        /// Primary key value. Set as PrimaryKey because
        /// the name is used to select the specific table that has to be synchronized.
        /// The Primary Key is indexed and has to be unique.
        /// </summary>
        [SQLite.PrimaryKey]
        public string TableName { get; set; }

        /// <summary>
        /// The date and time of the last update id the synchronization process.
        /// </summary>
        public DateTime? LastUpdate { get; set; }   

    }
}
