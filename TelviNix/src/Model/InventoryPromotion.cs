using System;
using System.Linq;

namespace TelviNix.Model
{
    /// <summary>
    /// Model class that represents a promotion associated to a specific inventory space and then
    /// to a given point of sale.
    /// This is different from the model class that represents the external promotion.
    /// The external promotion is a promotion made by an Mivolix's partner with multiple products
    /// having different kind of prices. In this case the InventoryPromotion object represent a single
    /// promotion instance on a specific product.
    /// </summary>
    public class InventoryPromotion
    {
        /// <summary>
        /// Primary key value. Set as PrimaryKey and AutoIncremental.
        /// The Primary Key is indexed and has to be unique.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public long id { get; set; }


        /// <summary>
        /// Attribute tht points to a specific visit foreign key.
        /// </summary>
        public long idVisit { get; set; }   

        /// <summary>
        /// Attribute that points to a brand foreign key.
        /// </summary>
        public long idBrand { get; set; }   

        /// <summary>
        /// Start date of the active promotion.
        /// </summary>
        public DateTime? dateFrom { get; set; } 

        /// <summary>
        /// End date of the active promotion.
        /// </summary>
        public DateTime? dateTo { get; set; }   

        /// <summary>
        /// Stock keeping unit of a product.
        /// </summary>
        public string sku { get; set; } 

        /// <summary>
        /// Barcode of a product.
        /// </summary>
        public string barcode { get; set; } 

        /// <summary>
        /// Promoted price of the product.
        /// </summary>
        public decimal price { get; set; }  

        /// <summary>
        /// Original price of the product.
        /// </summary>
        public decimal originalPrice { get; set; }

        /// <summary>
        /// Currency correspondent to the prices.
        /// </summary>
        public string currency { get; set; }    

        /// <summary>
        /// One or more promotion can share the same promotion range.
        /// </summary>
        public int promotionRange { get; set; } 

        /// <summary>
        /// Name of the promotion. It is a free text field for huge range of applications.
        /// This promotion instance object model is used also to build unstructured promotion
        /// managed by the operator in a free text area. 
        /// </summary>   
        public string name { get; set; }    

        /// <summary>
        /// Description of the promotion. It is a free text field for huge range of applications.
        /// This promotion instance object model is used also to build unstructured promotion
        /// managed by the operator in a free text area. 
        /// </summary> 
        public string description { get; set; }  
        

        /// <summary>
        /// The type of promotion. It is an integer valorized value shared between external Mivolix SFA cloud ecosystem and the iPad application
        /// ecosystem.
        /// </summary>
        public int promotionTypeId { get; set; }    

        /// <summary>
        /// Free text notes of a promotion instance.
        /// </summary>
        public string promotionTypeNote { get; set; }


        /// <summary>
        /// Attribute that maps the insert date of a promotion.
        /// </summary>
        public DateTime? dateIns { get; set; }  

        /// <summary>
        /// Attribute that maps the last updated date of a promotion.
        /// </summary>   
        public DateTime? dateUpd { get; set; }   

        /// <summary>
        /// Method to concatenate all the fields in simple string to use it in the debugging messages
        /// </summary>
        /// <returns>Provides the string concatenation of all the fields</returns>
        public override string ToString()
        {
            // Prints both prices for comparison. promotionTypeId and promotionTypeNote are not
            // included, so they have to be inspected separately when debugging type-dependent
            // behaviour. The nullable dates print as empty when null.
            return $"id: {id.ToString()} - idVisit: {idVisit.ToString()} - idBrand: {idBrand.ToString()} - dateFrom: {dateFrom.ToString()} - dateTo: {dateTo.ToString()} - sku: {sku} - barcode: {barcode} - price: {price.ToString()} - original price{originalPrice.ToString()} - currency: {currency} - promotion range: {promotionRange.ToString()} - name: {name} - description: {description} - dateIns: {dateIns.ToString()} - dateUpd: {dateUpd.ToString()}";
        }
    }
}
