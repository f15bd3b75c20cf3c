using System;

namespace TelviNix.Model
{
    /// <summary>
    /// Model class that represents marketing materials active in an inventory space.
    /// Here we have a "N to N" association. For this reason we have a third table called
    /// InventoryMktgMaterialsCategories in which we have a list of marketed categories
    /// for each inventory space.
    /// </summary>
    public class InventoryMktgMaterial
    {
        /// <summary>
        /// Primary key value. Set as PrimaryKey and AutoIncremental,
        /// because it is internal to the iPad application life-cycle.
        /// The Primary Key is indexed and has to be unique.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int id { get; set; }

        /// <summary>
        /// Attribute that points to the inventory space visit foreign key.
        /// </summary>
        public long idInvSpaceVisit { get; set; }   

        /// <summary>
        /// Name of the materiel.
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Description of the materiel.
        /// </summary>
        public string description { get; set; }

        /// <summary>
        /// Barcode of the marketing materiel.
        /// </summary>
        public string barcode { get; set; }

        /// <summary>
        /// Stock keeping unit of the materiel.
        /// </summary>
        public string sku { get; set; }     

        /// <summary>
        /// Attribute that maps the in-line inclusion date of a specific marketed materiel record.
        /// </summary>
        public DateTime? dateUpd { get; set; }

        /// <summary>
        /// Attribute that maps the local off-line inclusion date of a specific marketed materiel record.
        /// </summary>
        public DateTime? dateIns { get; set; }


        /// <summary>
        /// Method to concatenate all the fields in simple string to use it in the debugging messages
        /// </summary>
        /// <returns>Provides the string concatenation of all the fields</returns>
        public override string ToString()
        {
            // The nullable dates print as an empty string when null, so "dateIns: " with nothing
            // after it means the value was never set. It does not mean a formatting failure.
            return $"id: {id.ToString()} - idInvSpaceVisit: {idInvSpaceVisit.ToString()} - name: {name} - description: {description} - barcode: {barcode} - sku: {sku} - dateIns: {dateIns.ToString()} - dateUpd: {dateUpd.ToString()}";
        }
        
    }
}
