/*
 * Loads the latest planogram compliance records for one point of sale and pairs each with its
 * locally stored planogram to get a name and file path. It then shows them in a list with a tick
 * image for the compliance level. Tapping a row downloads that planogram's file, saves it as a PDF
 * and opens it in a popup. Both loads set IsBusy while they run, and a message is shown when there
 * are no records.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TelviNix.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelviNix.Manager;
using TelviNix.Resx;
using Syncfusion.ListView.XForms;
using TelviNix.Screens.Templates;
using FFImageLoading.Forms;
using TelviNix.Behaviors;
using TelviNix.SFConverter;
using TelviNix.Interfaces;
using Rg.Plugins.Popup.Services;
using TelviNix.Popup;

namespace TelviNix.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnalyticsPlanogramComplianceScreen : ContentPage
    {

        #region Fields
        private bool isVisibleMessage;

        private Dictionary<string,string> lColor;

        public string Message
        {
            get { return message; }
            // Raises the change notification on every set, even when the value is the same.
            set { message = value; OnPropertyChanged("Message"); }
        }

        public bool IsVisibleMessage
        {
            get { return isVisibleMessage; }
            set { isVisibleMessage = value; OnPropertyChanged("IsVisibleMessage"); }
        }
        public List<Color> colors { get; set; }

        private string message = "";
        #endregion

        #region Constructors

        public AnalyticsPlanogramComplianceScreen (int visitId, int posId)
        {
            colors = new List<Color>();
            lColor = new Dictionary<string, string>();

            // Must run before Populate, because Populate assigns
            // lvPlanogramCompliance.ItemsSource.
            InitializeComponent();
            Populate(visitId, posId);
        }

        /// <summary>
        /// The constructor does not await this, so the page returns and appears before the records
        /// arrive.
        /// </summary>
        private async void Populate(int visitId, int posId)
        {
            IsBusy = true;
            //Get the last planogram information display
            List<PlanogramPOSCompliance> planogramCompliances = await ConnectionManager.DefaultManager.getLastPlanogramPosCompliance(posId);

            if (planogramCompliances != null)
            {
                ObservableCollection<PlanogramComplianceDisplay> planogramsDisplay = new ObservableCollection<PlanogramComplianceDisplay>();

                foreach(PlanogramPOSCompliance planogramCompliance in planogramCompliances)
                {
                    PlanogramComplianceDisplay planogramComplianceDisplay = new PlanogramComplianceDisplay();
                    // Each lookup is awaited in turn, so records are resolved one after another.
                    // If no planogram is found, the name and path stay null.
                    Planogram planogram = await App.Database.GetPlanogram(planogramCompliance.IdPlano);
                    if (planogram != null)
                    {
                        planogramComplianceDisplay.planogramName = planogram.Name;
                        planogramComplianceDisplay.planogramPathFile = planogram.ImagePathUriStorage;
                    }
                    planogramComplianceDisplay.complianceNotes = planogramCompliance.ComplianceNotes;
                    planogramComplianceDisplay.complianceLevel = planogramCompliance.ComplianceLevel;
                    // Level 1 gives the green tick and level 2 the yellow one. Any other value,
                    // such as 0 or 3, gives the red tick.
                    planogramComplianceDisplay.complianceLevelImage = planogramCompliance.ComplianceLevel == 1 ? "planogramGreenTick.png" : (planogramCompliance.ComplianceLevel == 2 ? "planogramYellowTick.png" : "planogramRedTick.png");

                    planogramsDisplay.Add(planogramComplianceDisplay);
                }

                // Resets the binding before the new collection is assigned.
                lvPlanogramCompliance.ItemsSource = null;
                lvPlanogramCompliance.ItemsSource = planogramsDisplay;

            }

            // A null result and an empty list both show the no-elements message. On null, the
            // list's ItemsSource is left unchanged.
            if ( planogramCompliances == null || planogramCompliances.Count == 0)
            {
                IsVisibleMessage = true ;
                Message = AppResources.AnalyticsPlanogramComplianceScreenNoElements;
                
            }

            IsBusy = false;
        }

        private async void lvPlanogramComplianceItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            try
            {                
                IsBusy = true;

                PlanogramComplianceDisplay planogramComplianceDisplay = (PlanogramComplianceDisplay)e.ItemData;
                byte[] file = await ConnectionManager.DefaultManager.getFileBlobStorage(planogramComplianceDisplay.planogramPathFile);
                // An empty download gives an empty path, and the popup is still opened with it.
                // Every tap writes to the same file name, replacing the previous file.
                var path = (file.Length == 0) ? "" : DependencyService.Get<ISaveFile>().SaveByteArray("planogram.pdf", file);

                ViewPdfPopupPage popup = new ViewPdfPopupPage(path);
                // Cleared before the popup is pushed, so the busy state ends as the popup appears.
                IsBusy = false;
                await PopupNavigation.Instance.PushAsync(popup);
            }
            catch (Exception)
            {
                // Any failure, such as a null download or a null path, ends here without a popup
                // and only clears the busy state.
                IsBusy = false;
            }
        } 

        #endregion

        #region Private class
        class ProductDisplay
        {
            public String ProductName { set; get; }
            public String ProductSku { set; get; }
            public String ProductCategory { set; get; }
            public String ProductCategoryColor { set; get; }
            public int Qty { set; get; }
        }

        /// <summary>
        /// Row object bound to the list. It is filled only in Populate and read back from ItemData
        /// on tap.
        /// </summary>
        private class PlanogramComplianceDisplay
        {
            public String planogramName { set; get; }
            public String planogramPathFile { set; get; }
            public int complianceLevel { set; get; }
            public String complianceNotes  { set; get; }
            public string complianceLevelImage { set; get; }
        }
        #endregion
    }
}
