using SQLiteNetExtensions.Attributes;
using System;
using System.Linq;

namespace TelviNix.Model
{
    /// <summary>
    /// Model class that represents an order arrived from a POS to Mivolix and managed by the iPad application itself.
    /// Every order freezes a level of material availability in time. There is neither a binding nor compatibility
    /// with other fields in the local model. An order need always a visit because it is an internal mandatory
    /// object that records a coherent set of information about an action performed by an Mivolix's sales person in a specific POS.
    /// </summary>
    public class Order
    {
        /// <summary>
        /// Primary key value. Set as PrimaryKey and AutoIncremental because
        /// it is internal to a visit life/cycle. It is not appreciable externally.
        /// The Primary Key is indexed and has to be unique.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public long Id { get; set; }

        /// <summary>
        /// The internal key useful to store data in an orders. No external id is used. Here it is useful to collect
        /// heterogeneous items from the inventory and the external promotions.
        /// </summary>
        public long IdVisit { get; set; }


        /// <summary>
        /// The stock keeping unit of the product today active in the POS.
        /// </summary>
        public string Sku { get; set; }


        /// <summary>
        /// The quantity of the final product.
        /// </summary>
        public int Qty { get; set; }

        /// <summary>
        /// Tha fulfillment unique key as a combination of two values: Mivolix's fulfillment picker and the SalesOrganization.
        /// </summary>
        public long FulFillmentId { get; set; }


        /// <summary>
        /// The price of the product.
        /// </summary>
        public decimal Price { get; set; }

        /// <summary>
        /// This is a synonym of FulFillmentId.
        /// </summary>
        public int PriceType { get; set; }

        /// <summary>
        /// Free text notes.
        /// </summary>
        public string Note { get; set; }




        /// <summary>
        /// Boolean flag that shows if the order has been synchronized.
        /// </summary>
        public bool synchronized { get; set; }

        /// <summary>
        /// Attribute that maps the insert date of the order.
        /// </summary>
        public DateTime DateIns { get; set; }
        


        /// <summary>
        /// Method to concatenate all the fields in simple string to use it in the debugging messages
        /// </summary>
        /// <returns>Provides the string concatenation of all the fields</returns>
        public override string ToString()
        {
            // FulFillmentId and PriceType are both printed because they are described as synonyms.
            // A mismatch between them in the log is visible at a glance. Price and DateIns use
            // current-culture formatting.
            return $"Id: {Id.ToString()} - IdVisit: {IdVisit.ToString()} - Sku: {Sku} - Qty: {Qty.ToString()} - FulFillmentId: {FulFillmentId.ToString()} - Price: {Price.ToString()} - PriceType: {PriceType.ToString()} - Note: {Note} - synchronized: {synchronized.ToString()} - DateIns: {DateIns.ToString()}";
        }
    }
}
