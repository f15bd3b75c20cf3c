using System;
using System.Linq;

namespace TelviNix.Model
{
    /// <summary>
    /// This kind of model class is not represented by a table in the DB. It is just a
    /// join of multiple tables in order to build a specific report in the tablet devices.
    /// </summary>
    public class InventoryProductLastVisit
    {

        /// <summary>
        /// Primary key value. Set as PrimaryKey and AutoIncremental.
        /// The Primary Key is indexed and has to be unique.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public long id { get; set; }

        /// <summary>
        /// Attribute that points to the foreign reference of the inventory space visit. 
        /// </summary>
        public long idInvSpaceVisit { get; set; }

        /// <summary>
        /// The type of the inventory space in which the product is stored.
        /// </summary>
        public int inventoryType { get; set; }

        /// <summary>
        /// The barcode of the product.
        /// </summary>  
        public string barcode { get; set; }

        /// <summary>
        /// The stock keeping unit of the product.
        /// </summary>  
        public string sku { get; set; }

        /// <summary>
        /// The row index in which the product is positioned in a scale from 1 to the total number of rows.
        /// </summary> 
        public long row { get; set; }

        /// <summary>
        /// The column index in which the product is positioned in a scale from 1 to the total number of columns.
        /// </summary> 
        public long column { get; set; }

        /// <summary>
        /// The quantity of the specific product in the POS where there is the Mivolix Sales SFA Mobile
        /// application.
        /// </summary> 
        public long qty { get; set; }

        /// <summary>
        /// The unit price of the product.
        /// </summary>
        public decimal price { get; set; }

        /// <summary>
        /// The currency associated with the price of the product.
        /// </summary>  
        public string currency { get; set; }

        /// <summary>
        /// Attribute that maps the insert date in the remote external SQL database of the
        /// specific product.
        /// </summary>
        public string dateIns { get; set; }

        /// <summary>
        /// The name of the product.
        /// </summary>
        public string productName { get; set; }

        /// <summary>
        /// Attribute that maps the foreign key to a specific inventory space.
        /// </summary>
        public long idInvSpace { get; set; }

        /// <summary>
        /// Attribute that maps the foreign key to a specific visit.
        /// </summary>
        public long idVisit { get; set; }

        /// <summary>
        /// Attribute that maps the foreign key to a specific point of sale.
        /// </summary>
        public long idPos { get; set; }

    }
}
