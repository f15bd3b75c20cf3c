using System;

namespace TelviNix.Model
{
    /// <summary>
    /// Model class that represent a type of inventory space. This model class is used to maps the external
    /// representation of a inventory space to an internal model representation. The external
    /// representation is a JSON string embedded in the HTTP call response. The internal
    /// model representation is used to store data on the local SQLite table.
    /// </summary>
    public class InventorySpaceType
    {
        /// <summary>
        /// Primary key value provided by the external source.
        /// </summary>
        [SQLite.PrimaryKey]
        public int Id { get; set; }

        /// <summary>
        /// Description of the specific kind of inventory spaces. For instance
        /// Gondola, GSR (Gondola Side Rack) or POSM (Point of Sale Materials).
        /// </summary>
        public string Description { get; set; }

        
        /// <summary>
        /// Stored as an int rather than a bool. Code reading it must compare values and cannot
        /// treat it as a flag.
        /// </summary>
        public int Competitor { get; set; }

        /// <summary>
        /// Boolean flag that enables or disables the text input field of a specific inventory 
        /// space during the update of the inventory operation.
        /// </summary>
        public bool NoteField { get; set; }


        /// <summary>
        /// The inventory space rendering order 
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Boolean flag that enables or disables a specific kind of inventory space. If it is false, the inventory space type
        /// is valid but it has to be disabled.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Attribute that contains the name of the image associated with the object to be shown during
        /// the inventory space type selection. (*.png files)
        /// </summary>
        public string Image { get; set; }


        /// <summary>
        /// Boolean flag that enables or disables the rendering of the input text box during the inventory space update.
        /// </summary>
        public bool InputPegs { get; set; }

        /// <summary>
        /// Boolean flag that enables or disables the rendering and population of a matrix or grid during the inventory space update.
        /// </summary>
        public bool InputSlots { get; set; }


        /// <summary>
        /// Method to concatenate all the fields in simple string to use it in the debugging messages
        /// </summary>
        /// <returns>Provides the string concatenation of all the fields</returns>
        public override string ToString()
        {
            // Image is printed as its file name, not as content, since it holds only the name of a
            // .png resource.
            return $"Id: {Id.ToString()} - Description: {Description} - Competitor: {Competitor.ToString()} - NoteField: {NoteField.ToString()} - Order: {Order.ToString()} - Enabled: {Enabled.ToString()} - Image: {Image} - InputPegs: {InputPegs.ToString()} - InputSlots: {InputSlots.ToString()}";
        }
    }
}
