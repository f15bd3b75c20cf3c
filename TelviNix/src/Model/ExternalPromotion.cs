using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelviNix.Model
{
    /// <summary>
    /// This model class represents the promotion carried out by a partner for the
    /// specific products that are associated to the Promotion Products model class.
    /// </summary>
    public class ExternalPromotion
    {

        /// <summary>
        /// The primary key of the table provided by the remote SQL DB. This attribute is not
        /// auto-incremental because we must respect the value coming from the outside of the iPad application.
        /// The Primary Key is indexed and has to be unique.
        /// </summary>
        [SQLite.PrimaryKey]
        public int Id { get; set; }

        /// <summary>
        /// Represent the country in which the promotion is carried out.
        /// </summary>
        public string Country { get; set; }

        /// <summary>
        /// Name of the external promotion. 
        /// </summary>
        public string Name { get; set; }    

        /// <summary>
        /// The id of the associated chain on which the external promotion is active.
        /// </summary>
        public int IdChain { get; set; }

       
        /// <summary>
        /// An external promotion can be Interal or External. 
        /// </summary>
        public int Type { get; set; }   

        /// <summary>
        /// Start date of the external promotion.
        /// </summary>
        public DateTime DateFrom { get; set; }

        /// <summary>
        /// Ending date of the external promotion.
        /// </summary>
        public DateTime DateTo { get; set; }

        /// <summary>
        /// Free text note.
        /// </summary>
        public string Notes { get; set; }

        /// <summary>
        /// The status of the external promotion.
        /// </summary>
        public int IdStatus { get; set; }

        /// <summary>
        /// Boolean flag that enables or disables a specific external promotion. If it is false, the external promotion
        /// is valid but it has to be disabled.
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Attribute that maps the inclusion date of the record provided by the remote SQL DB.
        /// </summary>
        public DateTime DateIns { get; set; }

        /// <summary>
        /// Attribute that maps the user who insert the specific external promotion in a remote SQL DB.
        /// </summary>
        public string UserIns { get; set; }

        /// <summary>
        /// Attribute that maps the date of the last record update provided by a remote SQL DB.
        /// </summary>
        public DateTime LastDateUpd { get; set; }

        /// <summary>
        /// Attribute the maps the user name of the last modification of the record on a remote SQL DB.
        /// </summary>
        public string LastUserUpd { get; set; } 

        /// <summary>
        /// The string which represents the chain on which the external promotion is carried out.  
        /// </summary>
        public string Chain { get; set; }


        /// <summary>
        /// Attribute added for compatibility with the new JSON coming from the external source.
        /// Every external promotion can have one or more external promotioned products.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<ExternalPromotionProduct> PromotionProducts { get; set; }


        /// <summary>
        /// Attribute added for compatibility with the new JSON coming from the external source.
        /// </summary>    
        public string PromotionProductsMemo { get; set; }   
        
        
    }
}
