using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelviNix.Model
{
    /// <summary>
    /// Model class that represent a special area in a point of sale.
    /// Every visit is on a single point of sale. Every inventory space
    /// is associated to a single visit which means in which point of sale there is a 
    /// specific inventory space of a specific kind or category.
    /// Initially an inventory space is copied from another visit of the same point of sale,
    /// but then it is managed independently. The idea is to keep the list of product that are
    /// typically present in a visit. 
    /// Inventory spaces are subdivided by brand and kind. If the kind of inventory space is non-competitor
    /// the model supports also Commercial Plan representation.
    /// When an inventory space is associated to a non-competitor brand is possible to report only the
    /// operated in-visit product promotions otherwise is possible also to report products on an inventory matrix.
    /// </summary>
    public class InventorySpace
    {

        /// <summary>
        /// Primary key value. Set as PrimaryKey and AutoIncremental,
        /// because it is internal to the iPad application life-cycle.
        /// The Primary Key is indexed and has to be unique.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int localId { get; set; }


        /// <summary>
        /// The id returned from the external Mivolix SQL DB.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The parentId field is used to preserve the mother inventory space from which
        /// this has been generated. This field is mandatory to understand which is the previous visit
        /// in time from which the local replicated records have been copied.
        /// </summary>
        public int parentId { get; set; }   

        /// <summary>
        /// Name of the inventory space.
        /// </summary>
        public string name { get; set; }    

        /// <summary>
        /// A free text note for each kind of inventory space.
        /// </summary>
        public string note { get; set; }    

        /// <summary>
        /// Reference to the brand foreign key associated to the inventory space.
        /// </summary>
        public long idBrand { get; set; }   

        /// <summary>
        /// Reference to the point of sale foreign key  associated to the inventory space.
        /// </summary>
        public long idPos { get; set; } 

        /// <summary>
        /// Reference to the inventory space type picker. 
        /// </summary>
        public long typeId { get; set; } 

        /// <summary>
        /// The number of plugs on which brochures, posters and other types of marketing materiels are attached.
        /// </summary>
        public long pegs { get; set; }  

        /// <summary>
        /// This is a substitute for pegs that create an issue on the local db creation.
        /// </summary>
        public long slots { get; set; } 

        /// <summary>
        /// The geometric height of the space.
        /// </summary>
        public long height { get; set; }    

        /// <summary>
        /// The geometric width of the space.
        /// </summary>
        public long width { get; set; } 

        /// <summary>
        /// The geometric depth of the space.
        /// </summary>
        public long depth { get; set; } 

        /// <summary>
        /// The number of rows of the matrix that is distributed in the geometrical available space of the inventory space.
        /// This attribute is valorized only if the kind of inventory space has the InputSlots flag
        /// valorized to true.
        /// </summary>
        public long rows { get; set; }  

        /// <summary>
        /// The number of columns of the matrix that is distributed in the geometrical available space of the inventory space.
        /// This attribute is valorized only if the kind of inventory space has the InputSlots flag
        /// valorized to true.
        /// </summary>
        public long columns { get; set; }   

        /// <summary>
        /// Boolean flag that disables or enables the inventory space.
        /// </summary>
        public bool isEnabled { get; set; } 

        /// <summary>
        /// Not used anymore, but this is the date inclusive of hour in which an inventory
        /// space record has been synchronized ut the remote external Sql server DB in order
        /// to not duplicate operations.
        /// </summary>
        public DateTime? dateSynchro { get; set; }  

        /// <summary>
        /// Attribute that maps the date inclusive of hour of insert on the local Sql server DB.
        /// </summary>
        public DateTime? localDateIns { get; set; } 

        /// <summary>
        /// Attribute that maps the date inclusive of hour of update on the local Sql server DB.
        /// </summary>
        public DateTime? localDateUpd { get; set; } 

        /// <summary>
        /// Attribute that maps the date inclusive of hour of insert on the remote external Sql 
        /// server DB.
        /// </summary>
        public DateTime? dateIns { get; set; }

        /// <summary>
        /// Attribute that maps the date inclusive of hour of update on the remote external Sql 
        /// server DB.
        /// </summary>
        public DateTime? dateUpd { get; set; }  


        /// <summary>
        /// This model class needs to have a much more complex object that is referred as a collection of items or products
        /// or unitary SKUs active in a specific inventory space during the specific visit.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<InventoryProduct> InventoryProducts { get; set; }   

        /// <summary>
        /// This model class needs to have a much more complex object that is referred as a collection of promotions
        /// that are active for a specific inventory space during the specific visit.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<InventoryPromotion> InventoryPromotions { get; set; }

        /// <summary>
        /// Cascade on all operations: saving or deleting a space with cascading also writes or
        /// removes its marketing-material rows through SQLiteNetExtensions.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<InventoryMktgMaterial> InventoryMktgMaterials { get; set; }
        

        /// <summary>
        /// Single-visit navigation property. It is filled only by the extension library's
        /// relationship calls, not by plain SQLite queries.
        /// </summary>
        [ManyToOne]
        public Visit visit { get; set; }

        /// <summary>
        /// Many-to-many link through InventorySpaceVisit, so a space copied across visits can
        /// belong to several visits without duplicating the space row.
        /// </summary>
        [ManyToMany(typeof(InventorySpaceVisit))]
        public List<Visit> visits { get; set; }

        /// <summary>
        /// Method to concatenate all the fields in simple string to use it in the debugging messages
        /// </summary>
        /// <returns>Provides the string concatenation of all the fields</returns>
        public override string ToString()
        {
            // The child collections and navigation properties are left out, so the output stays
            // one line per space. Nullable dates appear empty when unset.
            return $"localId: {localId.ToString()} - Id: {Id.ToString()} - parentId: {parentId.ToString()} - name: {name} - note: {note} - idBrand: {idBrand.ToString()} - idPos: {idPos.ToString()} - typeId: {typeId.ToString()} - pegs: {pegs.ToString()} - slots: {slots.ToString()} - height: {height.ToString()} - width: {width.ToString()} - depth: {depth.ToString()} - rows: {rows.ToString()} - columns: {columns.ToString()} - isEnabled: {isEnabled.ToString()} - dateSynchro: {dateSynchro.ToString()} - localDateIns: {localDateIns.ToString()} - localDateUpd: {localDateUpd.ToString()} - dateIns: {dateIns.ToString()} - dateUpd: {dateUpd.ToString()}";
        }

    }
}
