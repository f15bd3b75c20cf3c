/*
 * Builds a page listing a chain's planograms for one point of sale, with one row per planogram
 * holding a bind checkbox, three compliance ticks (green, yellow, red), a notes entry and a PDF
 * icon. Populate fetches the planograms and any saved updates, downloads each PDF to a local file
 * and builds the rows. While it does so it fills three lists that run in step with planos, so one
 * row index reaches every control of a row. The tap and checkbox handlers change tick opacity,
 * which doubles as the selection state. On confirm, CheckInput validates the rows and one
 * PlanogramUpdate per row is saved before the page pops.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TelviNix.Interfaces;
using TelviNix.Manager;
using TelviNix.Model;
using TelviNix.Popup;
using TelviNix.Resx;
using FFImageLoading.Forms;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Services;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelviNix.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlanogramChoosePlanogramScreen : ContentPage
    {
        /// <summary>
        /// List of plaograms standart to be showed
        /// </summary>
        private List<Planogram> planos;


        /// <summary>
        /// Point of sale and chain ids from the constructor, used to load the planograms and
        /// stamped on every saved update.
        /// </summary>
        private int idPos, idChain;

        /// <summary>
        /// Checkboxes that binds to point of sale
        /// </summary>
        private List<SfCheckBox> cbsBindedToPos = new List<SfCheckBox>();

        /// <summary>
        /// Entryes for planograms notes
        /// </summary>
        private List<Entry> ePlanogramsNotes= new List<Entry>();

        /// <summary>
        /// Images of planograms compliances
        /// </summary>
        private List<List<CachedImage>> iPlanogramsCompliance = new List<List<CachedImage>>();

        /// <summary>
        /// Constructor
        /// </summary>
        public PlanogramChoosePlanogramScreen(int idPos, int idChain)
        {
            // The controls must exist before Populate adds rows to slPlanogram.
            InitializeComponent();

            this.idChain = idChain;
            this.idPos = idPos;

            try
            {
                // Populate is not awaited, so the constructor returns while the rows are still
                // being loaded, and this catch only sees exceptions thrown before Populate's first
                // await.
                Populate();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Populates the view with the planograms
        /// </summary>
        private async Task Populate()
        {
            IsBusy = true;

            // A cluster of -1 means no point-of-sale cluster is known, and then every planogram of
            // the chain is kept.
            int cluster = -1;
            try
            {
                PointOfSale pos = await App.Database.GetPointOfSale(idPos);
                if (pos != null)
                {
                    cluster = pos.Cluster;
                }
                
                // If the lookup of the point of sale or the filtered query throws, the chain-wide
                // query below is used instead; cluster keeps any value already read, so with
                // cluster 4 set the fallback list is still cut down to cluster 4.
                planos = await App.Database.GetPlanograms(idChain, cluster);
            }
            catch (Exception)
            {
                planos = await App.Database.GetPlanograms(idChain);
            }
            // Only the planograms shown below stay in the list, so a row index is also their index.
            planos = planos.FindAll(p => cluster == -1 || cluster == p.Cluster);

            // Row index: it becomes the checkbox ClassId and the first part of each tick ClassId,
            // and it matches the position in planos, cbsBindedToPos, ePlanogramsNotes and
            // iPlanogramsCompliance.
            int i = 0;

            foreach (Planogram p in planos)
            {
                if (cluster == -1 || cluster == p.Cluster)
                {
                    PlanogramUpdate pu = await App.Database.GetPlanogramUpdate(p.Id, idPos);
                    byte[] fileByteArray = await ConnectionManager.DefaultManager.getFileBlobStorage(p.ImagePathUriStorage);
                    string path;

                    // An empty download leaves the path empty, and OnPdfButtonClicked then ignores
                    // taps on this row's PDF icon.
                    if (fileByteArray.Length > 0)
                    {
                        path = DependencyService.Get<ISaveFile>().SaveByteArray("planogram_" + p.Id.ToString() + ".pdf", fileByteArray);
                    }
                    else
                    {
                        path = "";
                    }

                    Grid rowGrid = new Grid()
                    {
                        HeightRequest = 110
                    };

                    rowGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    rowGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    rowGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                    // Three columns in a 1.35 : 3 : 0.5 ratio: checkbox and ticks on the left,
                    // name, description and note in the middle, PDF icon on the right.
                    rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.35, GridUnitType.Star) });
                    rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                    rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });

                    // A saved update for this planogram and point of sale wins over the
                    // planogram's own default binding.
                    SfCheckBox cbBindedToPos = new SfCheckBox
                    {
                        IsChecked = pu != null ? pu.BindedToPos : p.BindedToPos,
                        ClassId = i.ToString(),
                        IsThreeState = false,
                        HeightRequest = 30
                    };
                    // The handler is attached after IsChecked is set in the initializer, so
                    // building the row does not run it.
                    cbBindedToPos.StateChanged += CbBindedToPosCheckedChanged;
                    cbsBindedToPos.Add(cbBindedToPos);
                    rowGrid.Children.Add(cbBindedToPos, 0, 0);

                    rowGrid.Children.Add(new Label { Text = p.Name }, 1, 0);
                    rowGrid.Children.Add(new Label { Text = p.Description }, 1, 1);

                    Grid compliance = new Grid();
                    compliance.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    compliance.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    compliance.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    compliance.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    List < CachedImage > cachedImages = new List<CachedImage>();
                    
                    iPlanogramsCompliance.Add(cachedImages);

                    // Opacity is the selection state: 1 marks the chosen tick and 0.1 the others.
                    // Saved ComplianceLevel 1, 2 and 3 light the green, yellow and red ticks,
                    // which hold positions 0, 1 and 2 in the ClassId and in cachedImages. Ticks
                    // start disabled on unbound rows.
                    CachedImage cimagegreen = new CachedImage
                    {
                        Source = "planogramGreenTick.png",
                        IsEnabled = cbBindedToPos.IsChecked.Value,
                        Opacity = pu != null && pu.ComplianceLevel == 1? 1 :0.1,
                        ClassId = i + " " + 0,
                        HeightRequest = 30
                    };

                    TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.Tapped += TickTapped;

                    cimagegreen.GestureRecognizers.Add(tapGestureRecognizer);

                    CachedImage cimageyellow = new CachedImage
                    {
                        Source = "planogramYellowTick.png",
                        IsEnabled = cbBindedToPos.IsChecked.Value,
                        Opacity = pu != null && pu.ComplianceLevel == 2 ? 1 : 0.1,
                        ClassId = i + " " + 1,
                        HeightRequest = 30
                    };

                    TapGestureRecognizer tapGestureRecognizer2 = new TapGestureRecognizer();
                    tapGestureRecognizer2.Tapped += TickTapped;

                    cimageyellow.GestureRecognizers.Add(tapGestureRecognizer2);

                    CachedImage cimagered = new CachedImage
                    {
                        Source = "planogramRedTick.png",
                        IsEnabled = cbBindedToPos.IsChecked.Value,
                        Opacity = pu != null && pu.ComplianceLevel == 3 ? 1 : 0.1,
                        ClassId = i + " " + 2,
                        HeightRequest = 30
                    };

                    TapGestureRecognizer tapGestureRecognizer3 = new TapGestureRecognizer();
                    tapGestureRecognizer3.Tapped += TickTapped;

                    cimagered.GestureRecognizers.Add(tapGestureRecognizer3);

                    // The order green, yellow, red is relied on by index in TickTapped,
                    // CbBindedToPosCheckedChanged, CheckInput and OnConfirmButtonClicked.
                    cachedImages.Add(cimagegreen);
                    cachedImages.Add(cimageyellow);
                    cachedImages.Add(cimagered);

                    compliance.Children.Add(cimagegreen, 0, 0);
                    compliance.Children.Add(cimageyellow, 1, 0);
                    compliance.Children.Add(cimagered, 2, 0);

                    // The tick grid sits under the checkbox and spans the description and note
                    // rows.
                    rowGrid.Children.Add(compliance, 0, 1);
                    Grid.SetRowSpan(compliance, 2);

                    Entry ePlanogramNote = new Entry
                    {
                        Placeholder = AppResources.Note,
                        Text = pu != null ? pu.ComplianceNotes : ""
                    };
                    ePlanogramsNotes.Add(ePlanogramNote);
                    rowGrid.Children.Add(ePlanogramNote, 1, 2);

                    // The local PDF path is carried in ClassId so the tap handler can read it from
                    // the sender.
                    CachedImage cImage = new CachedImage
                    {
                        ClassId = path,
                        Source = "PDFicon.png",
                    };

                    var tapGestureRecognizerPdf = new TapGestureRecognizer();
                    tapGestureRecognizerPdf.Tapped += OnPdfButtonClicked;
                    cImage.GestureRecognizers.Add(tapGestureRecognizerPdf);

                    rowGrid.Children.Add(cImage, 2, 0);
                    Grid.SetRowSpan(cImage, 3);

                    slPlanogram.Children.Add(rowGrid);

                    BoxView boxView = new BoxView
                    {
                        HeightRequest = 1,
                        Color = Color.FromHex("#E610218B")
                    };

                    slPlanogram.Children.Add(boxView);

                    i++;
                }
            }

            IsBusy = false;
        }

        private void TickTapped(object sender, EventArgs e)
        {
            // ClassId is "row tick", for example "2 1" is row 2, yellow tick.
            string[] id = ((CachedImage)sender).ClassId.Split(' ');
            int uiPosition = Convert.ToInt32(id[0]);
            int compliance = Convert.ToInt32(id[1]);

            List<CachedImage> aux = iPlanogramsCompliance[uiPosition];
            // Exactly one tick ends at full opacity; tapping an already chosen tick keeps it
            // chosen, so a choice cannot be cleared this way.
            aux[0].Opacity = compliance == 0 ? 1 : 0.1;
            aux[1].Opacity = compliance == 1 ? 1 : 0.1;
            aux[2].Opacity = compliance == 2 ? 1 : 0.1;
        }

        private void CbBindedToPosCheckedChanged(object sender, StateChangedEventArgs e)
        {
            // IsThreeState is false on every checkbox, so IsChecked holds a value here.
            bool state = e.IsChecked.Value;
            int classId = Convert.ToInt32(((SfCheckBox)sender).ClassId);

            List<CachedImage> aux = iPlanogramsCompliance[classId];
            // Checking a row lights all three ticks, so CheckInput counts 3 and rejects the row
            // until one tick is tapped; unchecking dims all three, so the saved level becomes -1.
            aux[0].Opacity = state? 1 : 0.1;
            aux[1].Opacity = state? 1 : 0.1;
            aux[2].Opacity = state? 1 : 0.1;
            aux[0].IsEnabled = state;
            aux[1].IsEnabled = state;
            aux[2].IsEnabled = state;

            ePlanogramsNotes[classId].IsEnabled = state;

            // An unbound row's note is cleared, so an empty note is saved for it.
            if (!state)
            {
                ePlanogramsNotes[classId].Text = "";
            }
        }

        /// <summary>
        /// Opens the pdf of a given planogram
        /// </summary>
        private async void OnPdfButtonClicked(object sender, EventArgs e)
        {
            try
            {
                string path = ((CachedImage)sender).ClassId;

                // Nothing opens when the row had no PDF data or when the device reports no
                // connection.
                if (path.Length != 0 && CrossConnectivity.Current.IsConnected)
                {
                    ViewPdfPopupPage viewPdfPopupPage = new ViewPdfPopupPage(path);
                    await PopupNavigation.Instance.PushAsync(viewPdfPopupPage);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Check input fields
        /// Returns true if everything is correct
        /// </summary>
        /// <returns></returns>
        private bool CheckInput()
        {
            for (int i = 0; i < cbsBindedToPos.Count; i++)
            {
                SfCheckBox sfCheckBox = cbsBindedToPos[i];
                // Only bound rows are checked; unbound rows pass whatever their ticks show.
                if (sfCheckBox.IsChecked.Value)
                {
                    int aux = 0;
                    CachedImage cimaggreen = iPlanogramsCompliance[i][0];
                    CachedImage cimagyellow = iPlanogramsCompliance[i][1];
                    CachedImage cimagred = iPlanogramsCompliance[i][2];

                    if (cimaggreen.Opacity == 1) { aux++; }
                    if (cimagyellow.Opacity == 1) { aux++; }
                    if (cimagred.Opacity == 1) { aux++; }

                    // A bound row needs exactly one tick at opacity 1: none (0) or the all-lit
                    // state after checking (3) both fail.
                    if (aux != 1) { return false; }
                }
            }

            return true;
        }

        /// <summary>
        /// Save all the updates and go back
        /// </summary>
        private async void OnConfirmButtonClicked(object sender, EventArgs e)
        {
            IsBusy = true;

            // IsBusy is cleared before the alert so the busy state does not stay on behind it.
            if (!CheckInput())
            {
                IsBusy = false;
                await DisplayAlert(AppResources.Warning, AppResources.PlanogramChoosePlanogramScreenCheckInputWarningMessage, AppResources.Ok);
                return;
            }

            try
            {
                for (int i = 0; i < cbsBindedToPos.Count; i++)
                {
                    // -1 is saved when no tick is at full opacity; the checks run green first, so
                    // the first lit tick in that order gives the level.
                    int compliance = -1;
                    if (iPlanogramsCompliance[i][0].Opacity == 1)  //is green
                    {
                        compliance = 1;
                    }
                    else if (iPlanogramsCompliance[i][1].Opacity == 1)   //is yellow
                    {
                        compliance = 2;
                    }
                    else if (iPlanogramsCompliance[i][2].Opacity == 1)   //is red
                    {
                        compliance = 3;
                    }

                    // Every row is saved, bound or not, and planos[i] lines up with row i because
                    // planos holds only the rows that were shown.
                    PlanogramUpdate pu = new PlanogramUpdate
                    {
                        BindedToPos = cbsBindedToPos[i].IsChecked.Value,
                        IdChain = idChain,
                        IdPlano = planos[i].Id,
                        IdPos = idPos,
                        UserId = Application.Current.Properties["userId"].ToString(),
                        ComplianceLevel = compliance,
                        ComplianceNotes = ePlanogramsNotes[i].Text
                    };

                    await App.Database.SavePlanogramUpdate(pu);
                }

                IsBusy = false;

                // The page pops only after all rows have been saved.
                await Navigation.PopAsync();
            }
            catch (Exception)
            {
                await DisplayAlert(AppResources.Error, AppResources.PlanogramChoosePlanogramScreenErrorMessage, AppResources.Ok);
            }

            // Runs on both the success and the error path, clearing the busy state after a failed
            // save.
            IsBusy = false;
        }
    }
}
