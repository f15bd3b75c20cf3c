namespace TelviNix.Model
{
    /// <summary>
    /// Model class that represent a country. This model class is used to maps the external
    /// representation of a country to an internal model representation. The external
    /// representation is a JSON string embedded in the HTTP call response. The internal
    /// model representation is used to store data on the local SQLite table.
    /// </summary>
    public class Country
    {
        /// <summary>
        /// Primary key value. Set as PrimaryKey because
        /// includes the name of a nation and it is unique due to business rules.
        /// The Primary Key is indexed and has to be unique.
        /// </summary>
        [SQLite.PrimaryKey]
        public string countryA3 { get; set; }

        /// <summary>
        /// A 2 letter code of a nation.
        /// </summary>
        public string countryA2 { get; set; }

        /// <summary>
        /// The complete name of nation.
        /// </summary>
        public string isoName { get; set; }


        /// <summary>
        /// Override method useful to show in a list view only the name of the specific nation.
        /// </summary>
        /// <returns>The name of the nation.</returns>
        public override string ToString()
        {
            // The list view shows whatever this returns, so a record with no isoName renders as an
            // empty entry.
            return isoName;
        }

    }
}
