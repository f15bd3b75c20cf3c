using System.Linq;

namespace TelviNix.Model
{
    /// <summary>
    /// Model class that represent a locale culture. This model class is used to maps the external
    /// representation of a culture to an internal model representation. The external
    /// representation is a JSON string embedded in the HTTP call response. The internal
    /// model representation is used to store data on the local SQLite table.
    /// </summary>
    public class Culture
    {
        /// <summary>
        /// Primary key value. Set as PrimaryKey,
        /// the code provided from external is encoded like en-GB, it8 or fr4.
        /// The Primary Key is indexed and has to be unique.
        /// </summary>
        [SQLite.PrimaryKey]
        public string CultureCode { get; set; }

        /// <summary>
        /// The corresponding abbreviation of the Culture Code, for example en or it or fr.
        /// </summary>
        public string abbreviatedIsoName { get; set; }

        /// <summary>
        /// Override method to show in a list view only the abbreviation.
        /// </summary>
        /// <returns>The abbreviation corresponding to the culture.</returns>
        public override string ToString()
        {
            // The picker text is the abbreviation only. Two culture codes that share an
            // abbreviation appear identical in the list.
            return abbreviatedIsoName;
        }



    }
}
