namespace TelviNix.Model
{
    /// <summary>
    /// Model class that represent a data feed product belonging to competitors brands. This model class is used to maps the external
    /// representation of a data feed product to an internal model representation. The external
    /// representation is a JSON string embedded in the HTTP call response. The internal
    /// model representation is used to store data on the local SQLite table.
    /// </summary>
    public class DataFeedProductCompetitors
    {
        /// <summary>
        /// The primary key of the table. It is auto-incremental so it does not relate with any external 
        /// id. The Primary Key is indexed and has to be unique.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public long Id { get; set; }

        /// <summary>
        /// Alphanumeric string correspondent to the stock keeping unit of the specific product.
        /// </summary>
        public string Sku { get; set; }

        /// <summary>
        /// Alphanumeric string that represent the barcode of a specific product.
        /// </summary>
        public string Ean { get; set; }

        /// <summary>
        /// The complete commercial and unique name of the product.
        /// </summary>
        public string ProductName { get; set; }     

        /// <summary>
        /// The brand id associated to the specific product.
        /// This attribute is mapped with the Brand model class.
        /// </summary>
        public int MergedProductBrand { get; set; } 

        /// <summary>
        /// The complete commercial and unique name of the product provided by the competitor vendor.
        /// </summary>
        public string MergedProductName { get; set; }   
 
    }
}
