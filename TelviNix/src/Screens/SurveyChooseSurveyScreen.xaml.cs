/*
 * Lists the surveys for idPos and lets the user open one that is not yet compiled for the current
 * visit. Each time the page appears, populate reloads the surveys from App.Database, checks each
 * one against idVisit, and binds the rows to lvSurveys. Tapping a row pushes
 * SurveyInsertSurveyScreen with that survey's id and idVisit. IsBusy keeps overlapping taps from
 * pushing a page twice.
 */
using System;
using FFImageLoading.Forms;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using TelviNix.Behaviors;
using TelviNix.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelviNix.Screens
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SurveyChooseSurveyScreen : ContentPage
	{
        private long idPos;
        private long idVisit;

        ObservableCollection<SurveyDisplay> surveys;

		public SurveyChooseSurveyScreen(long idPos, long idVisit)
		{
            this.idPos = idPos;
            this.idVisit = idVisit;

			InitializeComponent();
		}

        async void populate()
        {
            List<Model.Survey> surveys = await App.Database.GetSurveys(this.idPos);
            this.surveys = new ObservableCollection<SurveyDisplay>();

            foreach (Model.Survey survey in surveys)
            {
                SurveyDisplay surveyDis = new SurveyDisplay
                {
                    SurveyInfo = survey.header.OtherHeaderInfo,
                    SurveyInstructions = survey.header.Instructions,
                    SurveyName = survey.header.SurveyName,
                    IdSurvey = survey.header.Id,
                    Compiled = await App.Database.CheckIfCompiledSurvey(survey.header.Id, this.idVisit)
                };

                // For example, a survey already compiled for this visit gets greenTick.png, and
                // any other survey gets blueArrow.png.
                surveyDis.Img = surveyDis.Compiled ? "greenTick.png" : "blueArrow.png";

                this.surveys.Add(surveyDis);
            }

            // A fresh collection is bound on every appearance, so the ticks are refreshed after
            // returning from the insert screen.
            lvSurveys.ItemsSource = this.surveys;
        }

        protected override void OnAppearing()
        {
            // populate is async void, so OnAppearing returns before the list has loaded.
            populate();
        }

        async void OnSurveyTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;

            if (IsBusy)
                return;
            // Every return after this point resets IsBusy, including the early exit for compiled
            // surveys.
            IsBusy = true;
            
            var listView = (ListView)sender;
            // The row is read from SelectedItem before clearing it, so the same row can be
            // selected again later.
            var surveyDis = (SurveyDisplay)listView.SelectedItem;
            listView.SelectedItem = null;

            if (surveyDis.Compiled)
            {
                IsBusy = false;
                return;
            }

            await Navigation.PushAsync(new SurveyInsertSurveyScreen(surveyDis.IdSurvey, this.idVisit));

            IsBusy = false;
        }

        /// <summary>
        /// Row model for the list, holding header fields of one survey plus its per-visit Compiled
        /// flag and the image derived from it.
        /// </summary>
        public class SurveyDisplay
        {
            public string SurveyName { get; set; }
            public string SurveyInfo { get; set; }
            public string SurveyInstructions { get; set; }
            public long IdSurvey { get; set; }
            public bool Compiled { get; set; }
            public string Img { get; set; }
        }
    }
}
