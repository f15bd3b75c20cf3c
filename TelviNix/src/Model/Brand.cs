using System;
using System.Linq;

namespace TelviNix.Model
{
    /// <summary>
    /// Model class that represent a brand. This model class is used to maps the external
    /// representation of a brand to an internal model representation. The external
    /// representation is a JSON string embedded in the HTTP call response. The internal
    /// model representation is used to store data on the local SQLite table.
    /// </summary>
    public class Brand
    {
        /// <summary>
        /// The primary key of the table. This one is not auto-incremental as we want to use the Id received from the call.
        /// The Primary Key is indexed and has to be unique.
        /// </summary>
        [SQLite.PrimaryKey]
        public int Id { get; set; }

        /// <summary>
        /// Name of the brand. 
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Alias of the brand useful to understand the reference competitor brands
        /// in the application.
        /// </summary>
        public string Alias { get; set; }

        /// <summary>
        /// Boolean flag that shows if the brand is a competitor one.
        /// </summary>
        public bool isCompetitor { get; set; }

        /// <summary>
        /// Boolean flag that enables or disables the specific brand.
        /// </summary>
        public bool Enabled { get; set; }   

        /// <summary>
        /// In which specific order show brands. 
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Boolean flag that enables or disables the text input field of a specific inventory 
        /// space during the update of the inventory operation.
        /// </summary>
        public bool NoteField { get; set; }

        /// <summary>
        /// To store the string color code arrived from the source to associate to a specific brand.
        /// </summary>
        public string color { get; set; }   


    }
}
