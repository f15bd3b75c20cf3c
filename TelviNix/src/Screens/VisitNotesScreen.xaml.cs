/*
 * Shows the ratings for the given posId, ordered by descending id, with each one paired to the
 * note from the same visit, and lets the user filter the list by note text. The constructor starts
 * the asynchronous load. Typing in the search box waits one second, and only the last keystroke in
 * a burst applies the filter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TelviNix.Manager;
using TelviNix.Model;
using TelviNix.Screens.Templates.OnScreenViews;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelviNix.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisitNotesScreen : ContentPage
    {
        private int posId;
        /// <summary>
        /// Counts text changes so that each delayed handler can tell whether a newer keystroke
        /// arrived while it was waiting.
        /// </summary>
        private int nTextChanged;

        private class NoteRatingDisplay
        {
            public decimal rating { get; set; }

            public DateTime dateIns { get; set; }

            public string note { get; set; }
        }

        private List<NoteRatingDisplay> ratingsNotes;

        public VisitNotesScreen(int posId)
        {
            this.posId = posId;
            InitializeComponent();
            Populate();
        }

        private async void Populate()
        {
            IsBusy = true;

            List<VisitNote> notes = await ConnectionManager.DefaultManager.getVisitNotes(posId);
            List<VisitRating> ratings = await ConnectionManager.DefaultManager.getVisitRating(posId);

            // When ratings is null, ratingsNotes stays unset and any search does nothing.
            if(ratings != null)
            {
                // The comparison is y against x, so the order is descending; ids 3 and 7 come out
                // as 7, then 3.
                ratings.Sort((x, y) => y.id.CompareTo(x.id));

                ratingsNotes = new List<NoteRatingDisplay>();

                foreach(VisitRating rating in ratings)
                {
                    // Notes are matched by visit id; a rating with no note, or with no notes loaded,
                    // shows an empty string, so the filter never meets a null note.
                    VisitNote visitNote = notes?.Find(n => n.visitId == rating.visitId);
                    ratingsNotes.Add(new NoteRatingDisplay
                    {
                        note = visitNote != null? visitNote.note : "",
                        dateIns = rating.dateIns,
                        rating = rating.rating
                    });
                }

                lvRatingNotes.ItemsSource = ratingsNotes;
            }

            IsBusy = false;
        }

        private void RefreshSearch()
        {
            // Typing before loading has finished, or after no ratings were loaded, leaves the list
            // unfiltered.
            if(ratingsNotes == null)
            {
                return;
            }

            lvRatingNotes.DataSource.Filter = FilterNotes;
            lvRatingNotes.DataSource.RefreshFilter();
        }

        private bool FilterNotes(object obj)
        {
            // Both texts are lowercased before matching, so the match ignores case, and an empty
            // search text matches every item.
            return (obj as NoteRatingDisplay).note.ToLower().Contains(eInputSearch.Text.ToLower());
        }

        private async void InputTextChanged(object sender, TextChangedEventArgs e)
        {
            nTextChanged++;
            int localTextChanged = nTextChanged;
            await Task.Delay(1000);

            // If "a" and "b" are typed within a second, the first handler sees a count of 2
            // against its own 1 and skips, so only the second handler refreshes.
            if(nTextChanged == localTextChanged)
            {
                RefreshSearch();
            }
        }
    }
}
