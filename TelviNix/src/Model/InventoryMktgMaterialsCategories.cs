using System;

namespace TelviNix.Model
{
    /// <summary>
    /// This class models an intermediate table that is used to create a corresponded "N to N" association
    /// for inventory space and the corresponding one or more categories associated. In this table for every inventory space to
    /// the specific category.
    /// </summary>
    public class InventoryMktgMaterialsCategories
    {
        /// <summary>
        /// Primary key value. Set as PrimaryKey and AutoIncremental because
        /// it is internal to the application life-cycle.
        /// The Primary Key is indexed and has to be unique.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Attribute that points to the inventory marketing material foreign key.
        /// </summary>
        public int IdInvMktgMaterial { get; set; }


        /// <summary>
        /// Attribute that points to the inventory material marketed category foreign key.
        /// </summary>
        public int IdInvMktgMaterialCategory { get; set; }

        /// <summary>
        /// Method to concatenate all the fields in simple string to use it in the debugging messages
        /// </summary>
        /// <returns>Provides the string concatenation of all the fields</returns>
        public override string ToString()
        {
            // Each row links one material to one category. Several rows with the same
            // IdInvMktgMaterial express the many-to-many link.
            return $"Id: {Id.ToString()} - IdInvMktgMaterial: {IdInvMktgMaterial.ToString()} - IdInvMktgMaterialCategory: {IdInvMktgMaterialCategory.ToString()}";
        }

    }
}
