using System;
using System.Linq;

namespace TelviNix.Model
{
    /// <summary>
    /// Model class that represent a badge. This model class is used to maps the external
    /// representation of a badge to an internal model representation. The external
    /// representation is a JSON string embedded in the HTTP call response. The internal
    /// model representation is used to store data on the local SQLite table.
    /// </summary>
    public class Badge
    {
        /// <summary>
        /// Primary key value. Set as PrimaryKey, not AutoIncremental, because
        /// the id is provided by the external source, for example by a remote SQL database,
        /// and then stored in the local table.
        /// The Primary Key is indexed and has to be unique.
        /// </summary>
        [SQLite.PrimaryKey]
        public int Id { get; set; }

        /// <summary>
        /// Attribute that maps a badge name to a specific field. The init value is provided
        /// by the SQL function.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Attribute that maps a badge description to a specific field. The init value is provided
        /// by the SQL function.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Attribute that maps the image binary content of a badge to a specific field.
        /// The init value is provided by the SQL function.
        /// </summary>
        public Byte[] Image { get; set; }

        /// <summary>
        /// Attribute important to show the badges on the screen in the correct order.
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Attribute that shows the language in which there is the name and description of the
        /// specific badge.
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// Boolean flag that enables or disables a specific badge. If it is false, the badge
        /// is valid but it has to be disabled.
        /// </summary>
        public bool IsEnabled { get; set; }


        /// <summary>
        /// Attribute that maps the date of the insert operation, got from the external SQL function.
        /// </summary>
        public DateTime DateIns { get; set; }


        /// <summary>
        /// Attribute that maps the date of the last update operation, got from the external SQL function.
        /// </summary>
        public DateTime DateUpd { get; set; }


        /// <summary>
        /// Method to concatenate all the fields in simple string to use it in the debugging messages
        /// </summary>
        /// <returns>Provides the string concatenation of all the fields</returns>
        public override string ToString()
        {
            // Image is left out on purpose so that a log line never dumps the binary content. The
            // DateTime values are formatted with the current culture, so the text can differ
            // between devices.
            return $"Id: {Id.ToString()} - Name: {Name} - Description: {Description} - Order: {Order.ToString()} - Language: {Language} - IsEnabled: {IsEnabled.ToString()} - DateIns: {DateIns.ToString()} - DateUpd: {DateUpd.ToString()}";
        }

    }
}
