using System;
using System.Linq;

namespace TelviNix.Model
{
    /// <summary>
    /// Model class that represent an order to a wholesaler the external promotion.
    /// During the ordering activity, the iPad shows all the wholesalers associated to the
    /// pos on which the iPad is running in the specific date and time.
    /// The operator can select one or more wholesalers and put the number of promoted items
    /// that he wants to order.
    /// </summary>
    public class ExternalPromotionOrder
    {
        /// <summary>
        /// The id of the order. Initial value is provided by the sql server
        /// function.
        /// </summary>
        [SQLite.PrimaryKey]
        public int Id { get; set; }

        /// <summary>
        /// Attribute that points ot the partner id foreign key.
        /// </summary>
        public int IdWholeSaler { get; set; }

        /// <summary>
        /// Attribute that points to the promoted product id foreign key.
        /// </summary>
        public int IdPromotionProduct { get; set; }   


        /// <summary>
        /// The quantity of the item ordered to the wholesaler.
        /// </summary>
        public int Quantity { get; set; }

        /// <summary>
        /// The date in which the order is sent.
        /// </summary>
        public DateTime? OrderDate { get; set; }   

        /// <summary>
        /// Free text notes.
        /// </summary>
        public string Notes { get; set; }   

        /// <summary>
        /// The inclusion date of the specific order coming from the remote SQL DB.
        /// </summary>
        public DateTime DateIns { get; set; }

        /// <summary>
        /// The username of the operator who inserted the order.
        /// </summary>
        public string UserIns { get; set; }

        /// <summary>
        /// The date of the last modification of the order on the remote SQL DB.
        /// </summary>
        public DateTime LastDateUpd { get; set; }   

        /// <summary>
        /// The username of the last modification of the order.
        /// If the operator is on line the system will show him the username coming from
        /// the profile imported from the remote SQL DB.
        /// If the username is off-line the system uses a dummy username that is encrypted in the
        /// outbox managed by the synchronization process.
        /// </summary>
        public string LastUserUpd { get; set; } 

        /// <summary>
        /// The unit price of the single item.
        /// </summary>
        public decimal OrderPrice { get; set; } 

        /// <summary>
        /// The type of the order. It is always Normal, new name of "Taker" ("Taker" old value).
        /// </summary>
        public int OrderType { get; set; }  

        /// <summary>
        /// The currency used in the order.
        /// </summary>
        public string Currency { get; set; }    

        /// <summary>
        /// Boolean flag that enables or disables a specific order.
        /// </summary>
        public bool IsEnabled { get; set; } 

        /// <summary>
        /// The stock quantity of the ordered product.
        /// </summary>
        public int StockQuantity { get; set; }

        /// <summary>
        /// The stock keeping unit of the ordered product.
        /// </summary>
        public string Sku { get; set; }    

        /// <summary>
        /// Attribute that provides the first name of the last user who modified the order.
        /// </summary>
        public string LastUserUpdName { get; set; } 

        /// <summary>
        /// Attribute that provides the last name of the last user who modified the order.
        /// </summary>
        public string LastUserUpdSurname { get; set; }     

        /// <summary>
        /// Attribute that provides the email of the last user who modified the order.
        /// </summary>
        public string LastUserUpdEmail { get; set; }

        /// <summary>
        /// Attribute that provides user name, surname and email of the last user who modified the order.
        /// </summary>
        public string LastUserUpdDescription
        {
            // Read-only and computed on each access, so it always reflects the three name fields
            // at the time of reading.
            get
            {
                // Joins with HTML line breaks, so the result is meant for an HTML-rendering view,
                // not plain text. A null part becomes an empty string in C# concatenation. For
                // example, name "N", no surname and email "E" give "N<br /><br />E".
                return LastUserUpdName + "<br />" + LastUserUpdSurname + "<br />" + LastUserUpdEmail;
            }
        } 

        /// <summary>
        /// The 4 letter string code of the wholesaler.
        /// </summary>
        public string Wholesaler { get; set; }

        /// <summary>
        /// The label shown to an operator during the external promotion ordering activity.
        /// </summary>
        public string ProductName { get; set; }     

        /// <summary>
        /// The complete description of the Mivolix product during the external promotion ordering activity.
        /// </summary>
        public string ProductDescription { get; set; }     
        

    }
}
