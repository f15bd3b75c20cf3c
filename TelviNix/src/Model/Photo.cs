using System;
using System.Linq;

namespace TelviNix.Model
{
    /// <summary>
    /// Model class that represent a photo. This a photo can be taken with 
    /// the local camera of the device.
    /// </summary>
    public class Photo
    {
        /// <summary>
        /// Primary key value. Set as PrimaryKey and AutoIncremental because
        /// it is internal to the application life-cycle.
        /// The Primary Key is indexed and has to be unique.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public long id { get; set; }

        /// <summary>
        /// Foreign key visit id
        /// </summary>
        public long idVisit { get; set; }

        /// <summary>
        /// Foreign key inventory space id
        /// </summary>
        public long idSpace { get; set; }

        /// <summary>
        /// Promotion foreign key 
        /// </summary> 
        public long idPromotion { get; set; }

        /// <summary>
        /// Foreign key for linking mother space pictures to del space
        /// </summary>
        public long idParent { get; set; }

        /// <summary>
        /// Foreign key marketing materiel id
        /// </summary> 
        public long idMktgMaterial { get; set; }


        /// <summary>
        /// An unique key used to ingest a picture nesting in an understandable object tree model.
        /// We populate every new insert with a timestamp in the ModelView of Mivolix SFA.
        /// </summary>
        public long idSpaceVisit { get; set; }

        /// <summary>
        /// The type of picture. It is not yet used.
        /// </summary>
        public int type { get; set; }


        /// <summary>
        /// A flag shared between the iPad application and the serverless architecture over AWS; 
        /// when the visit is flagged as True all the related pictures are deleted from the serverless
        /// storage.
        /// </summary>
        public bool checkIn { get; set; }


        /// <summary>
        /// A flag shared between the iPad application and the serverless architecture over AWS; 
        /// when all the related pictures are taken and displayed correctly are flagged as True.
        /// </summary>
        public bool checkOut { get; set; }


        /// <summary>
        /// A flag that memorizes the state of the upload and checkOut of a picture. The goal is to establish
        /// a synchronization process companion to the .NET Core WebAPI serverless architecture over AWS.
        /// </summary>
        public bool synchronized { get; set; }
        

        /// <summary>
        /// This is the byte stream of the h jpg image bitmap content. We managed all the photos in a separated
        /// folder.
        /// </summary>
        public byte[] byteArrayImage { get; set; }

        /// <summary>
        /// Boolean flag that enables or disables the main thumbnails image during validation.
        /// </summary>
        public bool Main { get; set; } = true;


        /// <summary>
        /// Method to concatenate all the fields in simple string to use it in the debugging messages
        /// </summary>
        /// <returns>Provides the string concatenation of all the fields</returns>
        public override string ToString()
        {
            // byteArrayImage is left out so that log lines never contain image bytes. Main
            // defaults to true, so a newly created photo logs main: True unless it was changed.
            return $"id: {id.ToString()} - idVisit: {idVisit.ToString()} - idSpace: {idSpace.ToString()} - idPromotion: {idPromotion.ToString()} - idParent: {idParent.ToString()} - main: {Main.ToString()} - idMktgMaterial: {idMktgMaterial.ToString()} - idSpaceVisit: {idSpaceVisit.ToString()} - type: {type.ToString()} - checkIn: {checkIn.ToString()} - synchronized: {synchronized.ToString()}";
        }


    }
}
