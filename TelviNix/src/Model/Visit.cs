/*
 * sqlite-net row for one visit to a point of sale. It holds the request window and requester,
 * acceptance, confirmation and deletion stamps, check-in and check-out times, photo paths and
 * coordinates, and flags for the tasks to perform. SQLiteNetExtensions attributes relate the visit
 * to its point of sale through idPos, and to inventory spaces both as owned children and through
 * the InventorySpaceVisit link table.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;

namespace TelviNix.Model
{
    public class Visit
    {
        [PrimaryKey]
        public int id { get; set; }
        public long type { get; set; }
        public long state { get; set; }
        public int idPos { get; set; }
        /// <summary>
        /// The request dates are non-nullable, while the later stamps below are DateTime? and stay
        /// null until they are set.
        /// </summary>
        public DateTime dateReqFrom { get; set; }
        public DateTime dateReqTo { get; set; }
        public DateTime dateReqPlaced { get; set; }
        public string userReq { get; set; }
        public DateTime? dateAccepted { get; set; }
        public string userAccepted { get; set; }
        public DateTime? dateConfirmedForExec { get; set; }
        public string userConfirmedForExec { get; set; }
        public DateTime? dateDeleted { get; set; }
        public string userDeleted { get; set; }
        public DateTime? dateCheckIn { get; set; }
        public DateTime? dateCheckOut { get; set; }
        public string photoChkInPath { get; set; }
        public string photoChkOutPath { get; set; }
        /// <summary>
        /// Coordinates are plain doubles, so a position that was never recorded reads as 0, not
        /// null.
        /// </summary>
        public double latCheckIn { get; set; }
        public double lngCheckIn { get; set; }
        public double latCheckOut { get; set; }
        public double lngCheckOut { get; set; }
        public long frequency { get; set; }
        /// <summary>
        /// Task switches for the visit: pre and post inventory, price and quantity capture, brand
        /// and competitor product and promotion checks, survey, and order taking.
        /// </summary>
        public bool doInvPre { get; set; }
        public bool doInvPost { get; set; }
        public bool invPrice { get; set; }
        public bool invQty { get; set; }
        public bool doChkBrandProd { get; set; }
        public bool doChkCompetitorProd { get; set; }
        public bool doChkBrandPromo { get; set; }
        public bool doChkCompetitorPromo { get; set; }
        public bool doSurvey { get; set; }
        public bool takeOrder { get; set; }
        public DateTime? dateSynchroUpload { get; set; }
        public DateTime? dateIns { get; set; }
        public DateTime? dateUpd { get; set; }
        public DateTime? lastVisitDate { get; set; }

        /// <summary>
        /// SQLiteNetExtensions relation to the point of sale, keyed through idPos and id.
        /// </summary>
        [ManyToOne("idPos", "id")]
        public PointOfSale pos { get; set; }
        /// <summary>
        /// CascadeOperation.All makes SQLiteNetExtensions' recursive WithChildren calls read,
        /// insert and delete these spaces together with the visit.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<InventorySpace> InventorySpaces { get; set; }
        /// <summary>
        /// This property differs from InventorySpaces only in the case of its first letter. It is
        /// filled through InventorySpaceVisit link rows, not as owned children.
        /// </summary>
        [ManyToMany(typeof(InventorySpaceVisit))]
        public List<InventorySpace> inventorySpaces { get; set; }

        /// <summary>
        /// Joins the columns into 'name: value' pairs separated by ' - '. A null DateTime? or
        /// string adds empty text, and the relations are not printed.
        /// </summary>
        public override string ToString()
        {
            return "id: " + id +
                   " - type: " + type +
                   " - state: " + state +
                   " - idPos: " + idPos +
                   " - dateReqFrom: " + dateReqFrom +
                   " - dateReqTo: " + dateReqTo +
                   " - dateReqPlaced: " + dateReqPlaced +
                   " - userReq: " + userReq +
                   " - dateAccepted: " + dateAccepted +
                   " - userAccepted: " + userAccepted +
                   " - dateConfirmedForExec: " + dateConfirmedForExec +
                   " - userConfirmedForExec: " + userConfirmedForExec +
                   " - dateDeleted: " + dateDeleted +
                   " - userDeleted: " + userDeleted +
                   " - dateCheckIn: " + dateCheckIn +
                   " - dateCheckOut: " + dateCheckOut +
                   " - photoChkInPath: " + photoChkInPath +
                   " - photoChkOutPath: " + photoChkOutPath +
                   " - latCheckIn: " + latCheckIn +
                   " - lngCheckIn: " + lngCheckIn +
                   " - latCheckOut: " + latCheckOut +
                   " - lngCheckOut: " + lngCheckOut +
                   " - frequency: " + frequency +
                   " - doInvPre: " + doInvPre +
                   " - doInvPost: " + doInvPost +
                   " - invPrice: " + invPrice +
                   " - invQty: " + invQty +
                   " - doChkBrandProd: " + doChkBrandProd +
                   " - doChkCompetitorProd: " + doChkCompetitorProd +
                   " - doChkBrandPromo: " + doChkBrandPromo +
                   " - doChkCompetitorPromo: " + doChkCompetitorPromo +
                   " - doSurvey: " + doSurvey +
                   " - takeOrder: " + takeOrder +
                   " - dateSynchroUpload: " + dateSynchroUpload +
                   " - dateIns: " + dateIns +
                   " - dateUpd: " + dateUpd;
        }

    }
}
