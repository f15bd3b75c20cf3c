using System;
using System.Linq;

namespace TelviNix.Model
{
    /// <summary>
    /// Model class that represent a point of sale. This model class is used to maps the external
    /// representation of a point of sale to an internal model representation. The external
    /// representation is a JSON string embedded in the HTTP call response. The internal
    /// model representation is used to store data on the local SQLite table.
    /// </summary>
    public class PointOfSale
    {
        /// <summary>
        /// Primary key value. Set as PrimaryKey, here it is used as Id from the
        /// external data source.
        /// The Primary Key is indexed and has to be unique.
        /// </summary>
        [SQLite.PrimaryKey]
        public int Id { get; set; }

        /// <summary>
        /// Text code of the point of sale visible also on the user interface.
        /// </summary>
        public string PosNumber { get; set; }

        /// <summary>
        /// Account number of the point of sale. It can be empty is not mandatory.
        /// </summary>
        public string AccountNumber { get; set; }

        /// <summary>
        /// A reference to a chain.
        /// </summary>
        public int IdChain { get; set; }

        /// <summary>
        /// The global location number of the point of sale.
        /// </summary>
        public string Gln { get; set; }

        /// <summary>
        /// Business Name of the point of sale.
        /// </summary>
        public string BusinessName { get; set; }

        /// <summary>
        /// Address of the point of sale.
        /// </summary>
        public string Address { get; set; }


        /// <summary>
        /// City of the point of sale.
        /// </summary>
        public string City { get; set; }


        /// <summary>
        /// State province.
        /// </summary>
        public string StateProvince { get; set; }

        /// <summary>
        /// The ZIP/ Postal code.
        /// </summary>
        public string ZipCode { get; set; }

        /// <summary>
        /// The country of the point of sale.
        /// </summary>
        public string Country { get; set; }

        /// <summary>
        /// The VAT number of the point of sale.
        /// </summary>
        public string VatNumber { get; set; }

        /// <summary>
        /// Boolean flag that enables or disables the point of sale. If it is false, the point of sale
        /// is valid but it has to be disabled.
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// The latitude of the geolocalized address of the point of sale.
        /// </summary>
        public decimal Lat { get; set; }


        /// <summary>
        /// The longitude of the geolocalized address of the point of sale.
        /// </summary>
        public decimal Lng { get; set; }

        /// <summary>
        /// The geolocalization tolerance of the point of sale.
        /// </summary>
        public float GeolocationState { get; set; }   

        /// <summary>
        /// The cluster color of the point of sale.
        /// </summary>
        public int Cluster { get; set; }

        /// <summary>
        /// The user name of the sales person that has inserted the point of sale.
        /// </summary>
        public string UserIns { get; set; }


        /// <summary>
        /// The date of insert of the point of sale.
        /// </summary>
        public DateTime? DateIns { get; set; }

        /// <summary>
        /// The date of last update of the point of sale.
        /// </summary>
        public DateTime? DateUpd { get; set; }

        /// <summary>
        /// Boolean flag that shows if the country is in the business unit managed by the user. If not
        /// it is a temporary case. After the visit the set of POSs is cleaned.
        /// </summary>
        public bool IsCountryInMyBU { get; set; }


        /// <summary>
        /// Boolean flag used to tell if the chain is assigned to a particular sales person or not.
        /// This attribute is populated if the user is assigned to a specific point of sale.
        /// No check on the zone in which the point of sale is located.
        /// </summary>
        public bool chainAssigned { get; set; }

        /// <summary>
        /// This flag helps to the visit in the local wholesaler sustaining the existing physical relationship
        /// between users and point of sale in the preferences with low potential. 
        /// </summary>
        public bool chainAssignedToTeam { get; set; }

        /// <summary>
        /// Boolean flag used to tell if the point of sale is assigned to a particular sales person or not.
        /// </summary>
        public bool posAssigned { get; set; }

        /// <summary>
        /// This flag helps to the visit in the local wholesaler sustaining the existing physical relationship
        /// between users and point of sale in the preferences with low potential. 
        /// </summary>
        public bool posAssignedToTeam { get; set; }

    }
}
