/*
 * Batch sent during synchronization, with one list per kind of local record: inventory products,
 * spaces and their visit links, visits, promotions, marketing materials and categories, photos,
 * orders, survey answers, planograms, space updates, contacts, visit notes and ratings, and
 * external promotion evaluations.
 */
using System.Collections.Generic;

namespace TelviNix.Model
{
    public class SynchronizationObject
    {
        /// <summary>
        /// Any list left unassigned stays null, so consumers must check before iterating.
        /// </summary>
        public List<InventoryProduct> inventoryProducts { get; set; }
        public List<InventorySpace> inventorySpaces { get; set; }
        public List<InventorySpaceVisit> inventorySpacesVisits { get; set; }
        public List<Visit> visits { get; set; }
        public List<InventoryPromotion> inventoryPromotions { get; set; }
        public List<InventoryMktgMaterial> inventoryMktgMaterials { get; set; }
        public List<InventoryMktgMaterialsCategories> inventoryMktgMaterialsCategories { get; set; }
        public List<Photo> photos { get; set; }
        public List<Order> orders { get; set; }
        public List<SurveyAnswer> answers { get; set; }
        public List<PlanogramUpdate> planograms { get; set; }
        public List<InventorySpaceUpdate> inventorySpacesUpdate { get; set; }
        public List<Contact> contacts { get; set; }
        public List<VisitNote> visitsNotes { get; set; }
        public List<VisitRating> visitsRatings { get; set; }
        public List<ExternalPromotionEvaluation> externalPromotionEvaluations { get; set; }
    }
}
