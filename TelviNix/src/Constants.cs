/*
 * Holds the app's fixed settings as static fields read across the app, plus a few mutable statics
 * that one part of the app sets while running and others read back.
 */
using System;

namespace TelviNix
{
    /// <summary>
    /// App settings, feature switches and limits, plus the session state written at run time.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The numeric values are passed as the inventory-type argument when counting products,
        /// e.g. (int)PreDOWithoutCategory gives 1.
        /// </summary>
        public enum InventoryType { PreDOWithoutCategory = 1, PostDOWithoutCategory = 2 }

        // Backend address (ends in "/"); the TELVINIX_URL environment variable overrides it.
        public static readonly string ApplicationURL = Environment.GetEnvironmentVariable("TELVINIX_URL") ?? "https://salesportal.example/";
        public static readonly string ApplicationVersion = "1.0.0";

        // Written at run time.
        public static bool networkAvailable = false;
        public static bool gpsAvaialable = false;
        public static string country;
        public static bool mustSynchronizeToken = false;

        /// <summary>
        /// Static readonly rather than const, so these are read at run time instead of being copied
        /// into the code that uses them.
        /// </summary>
        public static readonly bool Test = false;
        public static readonly bool SendErrorReports = true;
        public static readonly bool AllowKeepOpenedVisitsWhenRestart = true;
        public static readonly bool CanReOpenInventory = true;
        public static readonly bool CanChooseProductPosition = true;
        public static readonly bool CanEditAllProducts = true;
        public static readonly bool CanDeleteAllProducts = false;
        public static readonly bool CanDeleteLastProduct = true;
        public static readonly bool PickPricePreInventory = false;
        /// <summary>
        /// Picks the completion rule in ProductsChooseSpaceScreen.Populate: false needs products
        /// for each inventory the visit performs, true accepts any product in either.
        /// </summary>
        public static readonly bool SpaceCompletedSimpleConditions = false;

        public static readonly int maxDaysStorage = 7;
        public static readonly int MaxDaysLastSynchroDate = 10;
        public static readonly int maxVisitsNotSynchronized = 5;
        public static readonly int maxPhotoMarketingMaterialAllowed = 3;
        public static readonly int maxPhotoPrePostInventory = 3;
        /// <summary>
        /// Caps the photos per space and is the denominator of the shown count, such as "1/3".
        /// </summary>
        public static readonly int maxPhotoSpacesAllowed = 3;
    }
}
