using System;
using System.Linq;

namespace TelviNix.Model
{
    /// <summary>
    /// Model class that represents a Planogram useful to understand the reference of a specific POS.
    /// The planogram object tells how the left side of a Mivolix printer should be structured to let
    /// the mivolix brand work properly. We are still experimenting any other mivolix's partner.
    /// The concept is to yield a grade of compliance from a scale from 1 to 5 after the realization of a picture.
    /// The picture should be taken in a specific compliant angle. If the POS is compliant itť is possible
    /// to have the availability of statistical data in the back office.
    /// </summary>
    public class Planogram
    {

        /// <summary>
        /// Primary key value. Set as PrimaryKey because
        /// the name is used to select the specific table that has to be synchronized
        /// is provided by the external Mivolix's SQL Server DB. The id is used then from
        /// the local application.
        /// The Primary Key is indexed and has to be unique.
        /// </summary>
        [SQLite.PrimaryKey]
        public int Id { get; set; }

        /// <summary>
        /// Country of the POS. Useful to switch the localized language.
        /// </summary>
        public string Country { get; set; }


        /// <summary>
        /// Offline-synchronized reference id for the chain.
        /// </summary>
        public int IdChain { get; set; }

        /// <summary>
        /// The model and type of the printer.
        /// </summary>
        public int Cluster { get; set; }

        /// <summary>
        /// Name of the planogram.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Free text long description of the planogram.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The geometrical height available of the space of the planogram.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// The geometrical width available of the space of the planogram.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// The geometrical number of rows of the partitioned matrix representing the 
        /// compliant planogram.
        /// </summary>
        public int Rows { get; set; }

        /// <summary>
        /// The geometrical number of columns of the partitioned matrix representing the 
        /// compliant planogram.
        /// </summary>
        public int Columns { get; set; }

        /// <summary>
        /// The geometrical depth available of the space of the planogram.
        /// </summary>
        public int Depth { get; set; }

        /// <summary>
        /// The shape of the target area.
        /// </summary>
        public int TypeId { get; set; }

        /// <summary>
        /// Mivolix used to bind a specific compliant planogram to a POS for a defined time span.
        /// We suspect that this feature is obsolete. Under analysis.
        /// </summary>
        public bool BindedToPos { get; set; }

        /// <summary>
        /// The link address of the image associated to the planogram.
        /// </summary>
        public string ImagePathUriStorage { get; set; }


        /// <summary>
        /// The boolean flag that enables or disables the specific planogram record. 
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// The user name of the operator who inserted the planogram record.
        /// </summary>
        public string UserIns { get; set; }

        /// <summary>
        /// Record inserting date.
        /// </summary>
        public DateTime DateIns { get; set; }


    }
}
