using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelviNix.Model
{
    /// <summary>
    /// Model class that represents external promoted product that have been taken by
    /// the sales person of the partner. Every external promotion can have one or more external 
    /// products. 
    /// </summary>
    public class ExternalPromotionProduct
    {

        /// <summary>
        /// The primary key of the table provided by the remote SQL DB. This attribute is not
        /// auto-incremental because we must respect the value coming from the outside of the iPad application.
        /// The Primary Key is indexed and has to be unique.
        /// </summary>
        [SQLite.PrimaryKey]
        public int Id { get; set; }

        /// <summary>
        /// The stock keeping unit correspondent to the product code understood by the mivolix SFA ecosystem.
        /// This is the main key for educational purpose in the Mivolix SFA ecosystem, 
        /// the bar code is just used to scan the product.
        /// </summary>
        public string SkuProduct { get; set; }

        /// <summary>
        /// Attribute that points  foreign key to a specific external promotion.
        /// </summary>
        public int IdPromotion { get; set; }



        /// <summary>
        /// Original price of the specific product before the start of the external promotion.
        /// </summary>
        public decimal OriginalPrice { get; set; }


        /// <summary>
        /// Promotion price of the specific product applied by the partner during the business day.
        /// </summary>
        public decimal PromotionPrice { get; set; }

        /// <summary>
        /// The total required quantity of the product for the promotion target.
        /// </summary>
        public int RequiredQuantity { get; set; }

        /// <summary>
        /// The stock total quantity of the promotion product.
        /// </summary>
        public int StockQuantity { get; set; }

        /// <summary>
        /// The partner id of a specific wholesale reference for a specific promotion product. 
        /// </summary>
        public int IdPartner { get; set; }

        /// <summary>
        /// The name of the associated external product.
        /// </summary>
        public string ProductName { get; set; } 
        
        /// <summary>
        /// The name of the associated partner.
        /// </summary>
        public string PartnerName { get; set; }


        /// <summary>
        /// The quantity of the promotion product already ordered by the partner to the wholesalers.
        /// </summary>
        public int OrderedQuantity { get; set; }

        /// <summary>
        /// The quantity of the promotion product not yet ordered by the partner to the wholesalers.
        /// </summary>
        public int MissingQuantity { get; set; }




        /// <summary>
        /// The currency used in the specific for the current promotion product.
        /// </summary>
        public string Currency { get; set; } 
        
        /// <summary>
        /// Attribute that returns the stock code and the product name of the promotion
        /// product.
        /// </summary>
        public string Description { get { return string.Format("{0} - {1}", SkuProduct, ProductName);} }

        /// <summary>
        /// Boolean flag that enables or disables a specific external promotion product record.
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Attribute added for compatibility with the new JSON coming from the external source.
        /// Every external promotion product can have one or more orders (even 0 orders).
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<ExternalPromotionOrder> ExternalOrders { get; set; }
        
    }
}
