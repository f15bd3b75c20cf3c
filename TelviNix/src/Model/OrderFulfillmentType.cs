namespace TelviNix.Model
{
    /// <summary>
    /// Model class that represent an enumerator $FulfillmentTypes of the complex form composed
    /// by the FulfillmentType and SalesOrganization. FulfillmentType is the enumerator that stores
    /// the most important information to decide if the order is a get storable and materialized in the SAP
    /// system or not.
    /// </summary>
    public class OrderFulfillmentType
    {
        /// <summary>
        /// Primary key value. Set as PrimaryKey because
        /// the id is provided by the external source, for example by a remote SQL database,
        /// and then stored in the local table.
        /// The Primary Key is indexed and has to be unique.
        /// </summary>
        [SQLite.PrimaryKey]
        public long Id { get; set; }

        /// <summary>
        /// The SAP fulfillment unique code.
        /// </summary>
        public string FulfillmentType { get; set; }   
    }
}
