using System;
using System.Linq;

namespace TelviNix.Model
{
    /// <summary>
    /// Model class that represent a POS contact. This model class is used to maps the external
    /// representation of a contact to an internal model representation. The external
    /// representation is a JSON string embedded in the HTTP call response. The internal
    /// model representation is used to store data on the local SQLite table.
    /// </summary>
    public class Contact
    {
        /// <summary>
        /// Primary key value. Set as PrimaryKey and AutoIncremental because
        /// it is a value internal to the application life-cycle.
        /// The Primary Key is indexed and has to be unique.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int localId { get; set; }

        /// <summary>
        /// The external Id provided within the JSON.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// External reference to the principal point of sale of the contact.
        /// </summary>
        public int idPos { get; set; }  

        /// <summary>
        /// Name of the contact.
        /// </summary>
        public string name { get; set; } 

        /// <summary>
        /// Surname of the contact.
        /// </summary>
        public string surname { get; set; } 

        /// <summary>
        /// Role in the organization of the contact (for example CEO).
        /// </summary>
        public string role  { get; set; }

        /// <summary>
        /// Area in the organization in which the contact has an influence.
        /// </summary>
        public string area { get; set; }

        /// <summary>
        /// Email address of the contact person.
        /// </summary>
        public string emailAddress  { get; set; }

        /// <summary>
        /// Telephone number of the contact.
        /// </summary>
        public string phoneNumber  { get; set; }

        /// <summary>
        /// Boolean flag that enables or disables the specific contact. If it is false, the contact
        /// is valid but it has to be disabled.
        /// </summary>
        public bool isEnabled { get; set; }

        /// <summary>
        /// Attribute that maps the date inclusive of hour of insert in the local database.
        /// </summary>
        public DateTime dateIns { get; set; }

        /// <summary>
        /// Attribute that maps the date inclusive of hour of update in the local database.
        /// </summary>
        public DateTime dateUpd { get; set; }

        /// <summary>
        /// Boolean flag coming from the JSON object provided from the external SQL DB
        /// that enables or disables the possibility to edit a contact on the iPad application after
        /// the insertion process.
        /// </summary>
        public bool toBeUpdated { get; set; }

        /// <summary>
        /// Boolean flag coming from the JSON object provided from the external SQL DB that enables or disables the possibility to create a brand 
        /// new contact from the iPad application.
        /// </summary>
        public bool toBeInserted { get; set; }


        /// <summary>
        /// Method to concatenate all the fields in simple string to use it in the debugging messages
        /// </summary>
        /// <returns>Provides the string concatenation of all the fields</returns>
        public override string ToString()
        {
            // Lists both keys, the local auto-increment localId and the external Id, because they
            // are independent. A record created on the device can show localId 5 with Id 0 until
            // an external Id is assigned. DateTime parts follow the current culture.
            return $"localId: {localId.ToString()} - Id: {Id.ToString()} - idPos: {idPos.ToString()} - name: {name} - surname: {surname} - role: {role} - area: {area} - emailAddress: {emailAddress} - phoneNumber: {phoneNumber} - isEnabled: {isEnabled.ToString()} - toBeUpdated: {toBeUpdated.ToString()} - toBeInserted: {toBeInserted.ToString()} - dateIns: {dateIns.ToString()} - dateUpd: {dateUpd.ToString()}";
        }
    }
}
