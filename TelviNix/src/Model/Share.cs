/*
 * Flat record of shelf-share figures for one visit. It combines visit, brand, chain, point-of-sale
 * and country names with counts for four display kinds: pegs, shelf, projector and pallet. Each
 * kind is counted as total and Mivolix slots and spaces, and boolean flags mark which kinds apply
 * to a brand or a space type.
 */
using System;

namespace TelviNix.Model
{
    public class Share
    {
        public int VisitId { get; set; }
        public DateTime VisitDateCheckIn { get; set; }
        public int BrandId { get; set; }
        public string BrandName { get; set; }
        public int ChainId { get; set; }
        public string ChainBusinessName { get; set; }
        public int PosId { get; set; }
        public string PosBusinessName { get; set; }

        /// <summary>
        /// Entered and calculated counts sit side by side, so a consumer can compare the two.
        /// </summary>
        public int Pegs { get; set; }
        public int PegsCalculated { get; set; }
        public int Slots { get; set; }
        public int SlotsCalculated { get; set; }

        /// <summary>
        /// Per-kind totals; the Mivolix group below mirrors these four fields one to one.
        /// </summary>
        public int TotalPegs { get; set; }
        public int TotalShelfSlots { get; set; }
        public int TotalProjectorSlots { get; set; }
        public int TotalPalletSlots { get; set; }

        public int MivolixPegs { get; set; }
        public int MivolixShelfSlots { get; set; }
        public int MivolixProjectorSlots { get; set; }
        public int MivolixPalletSlots { get; set; }

        public int TotalPegsSpaces { get; set; }
        public int TotalShelfSpaces { get; set; }
        public int TotalProjectorSpaces { get; set; }
        public int TotalPalletSpaces { get; set; }

        public int MivolixPegsSpaces { get; set; }
        public int MivolixShelfSpaces { get; set; }
        public int MivolixProjectorSpaces { get; set; }
        public int MivolixPalletSpaces { get; set; }

        public string PosCountry { get; set; }
        public string FullNameCountry { get; set; }
        public int SpaceTypeId { get; set; }
        public string SpaceTypeDescription { get; set; }
        public bool SpaceConfirmed { get; set; }

        /// <summary>
        /// Mark which of the four share kinds apply to the brand and to the space type.
        /// </summary>
        public bool BrandShareOfPegs { get; set; }
        public bool BrandShareOfShelf { get; set; }
        public bool BrandShareOfProjector { get; set; }
        public bool BrandShareOfPallet { get; set; }
        public bool SpaceTypeShareOfPegs { get; set; }
        public bool SpaceTypeShareOfShelf { get; set; }
        public bool SpaceTypeShareOfProjector { get; set; }
        public bool SpaceTypeShareOfPallet { get; set; }
    }
}
