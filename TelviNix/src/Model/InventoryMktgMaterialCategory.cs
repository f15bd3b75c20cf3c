namespace TelviNix.Model
{
    /// <summary>
    /// Model class that represents a marketing categories (posters, brochures, video...) that an 
    /// inventory space can have assigned. To manage the "N:N" association with the inventory space,
    /// the application provides also another intermediate table.
    /// </summary>
    public class InventoryMktgMaterialCategory
    {
        /// <summary>
        /// Primary key value. Set as PrimaryKey and AutoIncremental because
        /// it is internal to the iPad application life-cycle.
        /// The Primary Key is indexed and has to be unique.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Category of the marketing materials.
        /// </summary>
        public string Category { get; set; }    


        /// <summary>
        /// Wrapper to maintain clean the system with respect the old version picker management.
        /// In the new version we want to use new objects. We ignore it in the local SQLite table
        /// because we have to respect the normalization rules.
        /// </summary>
        [SQLite.Ignore]
        public string pickerText { get { return Category;} }


        /// <summary>
        /// Method to concatenate all the fields in simple string to use it in the debugging messages
        /// </summary>
        /// <returns>Provides the string concatenation of all the fields</returns>
        public override string ToString()
        {
            // Prints only the key and category. pickerText is a mirror of Category and adds
            // nothing to the log.
            return $"id: {Id.ToString()} - Category: {Category}";
        }
    }
}
