using System;
using System.Linq;

namespace TelviNix.Model
{
    /// <summary>
    /// Model class that represent an inventory product. This represents the
    /// alive product associated in a specific inventory space on the POS where is
    /// running the iPad application.
    /// </summary>
    public class InventoryProduct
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
        public DateTime dateIns { get; set; }

        /// <summary>
        /// Attribute that maps the update date in the remote external SQL database of the
        /// specific product.
        /// </summary>
        public DateTime dateUpd { get; set; }

        /// <summary>
        /// Attribute that maps the foreign key to a specific external promotion.
        /// </summary>
        public long idExternalPromotion { get; set; }


        /// <summary>
        /// Method to concatenate all the fields in simple string to use it in the debugging messages
        /// </summary>
        /// <returns>Provides the string concatenation of all the fields</returns>
        public override string ToString()
        {
            // Prints every column, including the matrix position. Row and column are described as
            // 1-based, so a value of 0 in the log indicates the position was never filled. The
            // decimal price uses current-culture formatting.
            return $"id: {id.ToString()} - idInvSpaceVisit: {idInvSpaceVisit.ToString()} - inventoryType: {inventoryType.ToString()} - barcode: {barcode} - sku: {sku} - row: {row.ToString()} - column: {column.ToString()} - qty: {qty.ToString()} - price: {price.ToString()} - currency: {currency} - dateIns: {dateIns.ToString()} - dateUpd: {dateUpd.ToString()} - idExternalPromotion: {idExternalPromotion.ToString()}";
        }


    }
}
