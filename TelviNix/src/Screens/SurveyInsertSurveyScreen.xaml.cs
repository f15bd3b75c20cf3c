/*
 * Builds a survey form at run time from the survey loaded for one id, and on confirmation
 * validates it and saves one set of answers against a visit id. Populate appends every header,
 * section, question and answer control to the one layout slSurvey, and records each control's
 * child position in one of two lists of AnswerFeature. The three event handlers and the validation
 * and save steps find their controls through those positions, so the layout's children must not be
 * inserted, removed or reordered after Populate. Questions that depend on an option start hidden.
 * Choosing that option in a check box, radio button or dropdown shows them through
 * ChangeDependingElements, and clearing it hides and resets them. Only visible answers are checked
 * and saved.
 */
using TelviNix.Behaviors;
using TelviNix.Model;
using TelviNix.Resx;
using FFImageLoading.Forms;
using Syncfusion.SfPicker.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelviNix.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyInsertSurveyScreen : ContentPage
    {
        /// <summary>
        /// The survey to display and the visit its answers are saved under; both come from the
        /// constructor.
        /// </summary>
        long idSurvey, idVisit;
        /// <summary>
        /// One dropdown item, pairing the question option id that dependent questions match on with
        /// the text the dropdown shows.
        /// </summary>
        private class ComboBoxElement
        {
            public int QuestionOptionId { get; set; }
            public string OptionChoiceName { get; set; }
        }
        /// <summary>
        /// Bookkeeping for one control in slSurvey: its child position plus the question data that
        /// validation, saving and visibility changes need.
        /// </summary>
        private class AnswerFeature
        {
            /// <summary>
            /// Used for title entries, which only need a position, a dependency and the owning
            /// question for highlighting.
            /// </summary>
            public AnswerFeature(int indexIntoStackLayout, int dependingOn, int questionId)
            {
                IndexIntoStackLayout = indexIntoStackLayout;
                DependingOn = dependingOn;
                QuestionId = questionId;
            }
            /// <summary>
            /// Used for answer controls; questionOptionId is only set for check boxes, and cbGroup
            /// is 0 for every type except check boxes.
            /// </summary>
            public AnswerFeature(int indexIntoStackLayout, int questionTypeId, int questionId, int questionOptionId, int questionOptionGroup, bool required,
                    bool visible, int dependingOn, int maxMultipleAnswers, int cbGroup)
            {
                IndexIntoStackLayout = indexIntoStackLayout;
                QuestionTypeId = questionTypeId;
                QuestionId = questionId;
                QuestionOptionId = questionOptionId;
                QuestionOptionGroup = questionOptionGroup;
                Required = required;
                IsVisible = visible;
                DependingOn = dependingOn;
                MaxMultipleAnswers = maxMultipleAnswers;
                CbGroup = cbGroup;
            }
            /// <summary>
            /// Child index in slSurvey, taken as Children.Count - 1 right after the control was
            /// added.
            /// </summary>
            public int IndexIntoStackLayout { get; set; }
            public int QuestionTypeId { get; set; }
            public int QuestionId { get; set; }
            public int QuestionOptionId { get; set; }
            public int QuestionOptionGroup { get; set; }
            public bool Required { get; set; }
            public bool IsVisible { get; set; }
            /// <summary>
            /// Option id whose selection makes this control visible; 0 means the control is shown
            /// from the start.
            /// </summary>
            public int DependingOn { get; set; }
            public int MaxMultipleAnswers { get; set; }
            /// <summary>
            /// Check-box questions are numbered 1, 2, 3 in build order, and all boxes of one
            /// question share a number. CheckSurvey uses it as row CbGroup - 1 of its counting
            /// table.
            /// </summary>
            public int CbGroup { get; set; }
        }
        /// <summary>
        /// listAnswers holds answer controls, and listAnswersTitles holds the three heading views
        /// added before each question's answers.
        /// </summary>
        List<AnswerFeature> listAnswers, listAnswersTitles;
        /// <summary>
        /// Next check-box group number. After Populate it equals the number of check-box questions
        /// plus one; for example, two such questions leave it at 3.
        /// </summary>
        int nGroupCb = 1;
        /// <summary>
        /// Populate is async void, so the constructor returns before the survey is loaded and the
        /// controls are added.
        /// </summary>
        public SurveyInsertSurveyScreen(long idSurvey, long idVisit)
        {
            this.idSurvey = idSurvey;
            this.idVisit = idVisit;
            InitializeComponent();
            Populate();
        }

        /// <summary>
        /// Adds the survey header labels, then for each section a divider and two title labels. For
        /// each question it adds three heading views and the answer control or controls that match
        /// the question's input type, then adds the confirm button last.
        /// </summary>
        async void Populate()
        {
            listAnswers = new List<AnswerFeature>();
            listAnswersTitles = new List<AnswerFeature>();

            // The list is cleared only at the start of this method, so it is built once per page.
            Survey survey = await App.Database.GetSurvey(idSurvey);
            string name = survey.header.SurveyName;
            string headerDescription = survey.header.OtherHeaderInfo;
            string headerIntructions = survey.header.Instructions;
            Label titleLabel = new Label { Text = name, FontSize = 25f, TextColor = Color.FromHex("#E610218B") };
            slSurvey.Children.Add(titleLabel);

            Label descriptionLabel = new Label { Text = headerDescription, FontSize = 20f };
            slSurvey.Children.Add(descriptionLabel);

            Label instructionsLabel = new Label { Text = headerIntructions, FontSize = 20f };
            slSurvey.Children.Add(instructionsLabel);



            // Each section gets a horizontal divider of two lines around an image, followed by two
            // title labels.
            foreach (SurveySectionQuestions section in survey.Sections)
            {
                StackLayout sectionSL = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(10, 20, 10, 20)
                };
                BoxView leftLine = new BoxView
                {
                    BackgroundColor = Color.Black,
                    HeightRequest = 2,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                BoxView rightLine = new BoxView
                {
                    BackgroundColor = Color.Black,
                    HeightRequest = 2,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                CachedImage diamondImage = new CachedImage
                {
                    Source = "diamond.png",
                    WidthRequest = 30
                };

                sectionSL.Children.Add(leftLine);
                sectionSL.Children.Add(diamondImage);
                sectionSL.Children.Add(rightLine);
                slSurvey.Children.Add(sectionSL);

                Label sectionTitle = new Label
                {
                    Text = section.Section.SectionName,
                    FontSize = 18,
                };
                slSurvey.Children.Add(sectionTitle);
                Label sectionSubtitle = new Label
                {
                    Text = section.Section.SectionName,
                    FontSize = 15,
                };
                slSurvey.Children.Add(sectionSubtitle);

                // Every view of a question gets IsVisible = (dependingOn == 0), so dependent
                // questions stay hidden until their option is chosen.
                foreach (SurveyQuestionExtended question in section.Questions)
                {
                    bool required = question.Question.AnswerRequired;
                    // Matched against the option ids carried by check boxes and radio buttons in
                    // ClassId and by dropdown items in QuestionOptionId.
                    int dependingOn = question.Question.DependentQuestionOptionId;
                    int maxMultipleAnswers = question.Question.MaxMutipleOptionAnswers;
                    // The boundary line, question label and subtext label are each added to
                    // listAnswersTitles with the same question id. Visibility changes act on all
                    // three, but highlighting only recolours the two Labels.
                    BoxView questionTopBoundary = new BoxView
                    {
                        HeightRequest = 2,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Color = Color.Blue,
                        IsVisible = dependingOn == 0
                    };
                    
                    slSurvey.Children.Add(questionTopBoundary);
                    // The position is read right after Add, so Count - 1 is the index of the view
                    // just added.
                    listAnswersTitles.Add(new AnswerFeature(slSurvey.Children.Count - 1, dependingOn, question.Question.Id));
                    Label questionLbl = new Label
                    {
                        Text = (question.Question.AnswerRequired ? "* " : "") +  question.Question.QuestionName,
                        FontSize = 15,
                        IsVisible = dependingOn==0,
                        Margin = new Thickness(0, 10, 0, 0)
                    };
                    
                    
                    slSurvey.Children.Add(questionLbl);
                    listAnswersTitles.Add(new AnswerFeature(slSurvey.Children.Count - 1, dependingOn, question.Question.Id));
                    Label questionSubtextLbl = new Label
                    {
                        Text = question.Question.QuestionSubtext,
                        FontSize = 14,
                        IsVisible = dependingOn == 0
                    };

                    slSurvey.Children.Add(questionSubtextLbl);
                    listAnswersTitles.Add(new AnswerFeature(slSurvey.Children.Count - 1, dependingOn, question.Question.Id));
                    // Text input gets one Entry. Case 2 gets one check box per option, case 3 one
                    // dropdown, and case 4 one radio group; any other type adds only the headings.
                    switch (question.Question.InputTypeId)
                    {
                        case (int)SurveyInputTypes.Text:
                            Entry ans = new Entry { Placeholder = AppResources.Answer, StyleId = question.Question.Id.ToString() };
                            slSurvey.Children.Add(ans);
                            ans.IsVisible = dependingOn == 0;
                            listAnswers.Add(new AnswerFeature(slSurvey.Children.Count - 1, question.Question.InputTypeId, question.Question.Id,
                                0, 0, question.Question.AnswerRequired, dependingOn == 0, dependingOn, maxMultipleAnswers, 0));
                            break;
                        // Each option becomes its own check box and its own listAnswers entry. All
                        // of them share the group number nGroupCb, so several rows of listAnswers
                        // belong to one question.
                        case 2:
                            foreach (SurveyQuestionOption option in question.QuestionOptions)
                            {
                                SurveyOptionChoice oc = question.OptionGroups.OptionChoices.Find(o => o.Id == option.OptionChoiceId);
                                // The option's display text is looked up in the question's option
                                // choices by OptionChoiceId. ClassId carries the option id that
                                // CheckBoxStateChanged passes on.
                                SfCheckBox cb = new SfCheckBox { Text = oc.OptionChoiceName, ClassId = option.Id.ToString() };
                                cb.IsVisible = dependingOn == 0;
                                slSurvey.Children.Add(cb);
                                listAnswers.Add(new AnswerFeature(slSurvey.Children.Count - 1, question.Question.InputTypeId, question.Question.Id,
                                    oc.Id, (int)question.Question.OptionGroupId, question.Question.AnswerRequired, dependingOn == 0, dependingOn, maxMultipleAnswers, nGroupCb));
                                cb.StateChanged += CheckBoxStateChanged;
                            }
                            // Raised once per check-box question, after all of its boxes, so the
                            // next question gets a new group.
                            nGroupCb++;
                            break;
                        // The dropdown lists one ComboBoxElement per option, in option order, and
                        // shows OptionChoiceName.
                        case 3:
                            SfComboBox cbo = new SfComboBox();
                            cbo.IsVisible = dependingOn == 0;
                            List<ComboBoxElement> filteredList = new List<ComboBoxElement>();
                            foreach (SurveyQuestionOption option in question.QuestionOptions)
                            {
                                SurveyOptionChoice oc = question.OptionGroups.OptionChoices.Find(o => o.Id == option.OptionChoiceId);
                                filteredList.Add(new ComboBoxElement { QuestionOptionId = option.Id, OptionChoiceName = oc.OptionChoiceName });
                            }
                            cbo.DataSource = filteredList;
                            cbo.DisplayMemberPath = "OptionChoiceName";
                            slSurvey.Children.Add(cbo);
                            listAnswers.Add(new AnswerFeature(slSurvey.Children.Count - 1, question.Question.InputTypeId, question.Question.Id,
                                0, (int)question.Question.OptionGroupId, question.Question.AnswerRequired, dependingOn == 0, dependingOn, maxMultipleAnswers, 0));
                            // The selection is watched before it changes, so the handler can still
                            // read the old item from SelectedItem.
                            cbo.SelectionChanging += ComboBoxSelectionChanging;
                            break;
                        case 4:
                            SfRadioGroup rbg = new SfRadioGroup
                            {
                                IsClippedToBounds = true,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Padding = new Thickness(1),
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                IsVisible = dependingOn == 0
                            };
                            // The radio buttons live inside the group. Only the group gets a child
                            // position, and the buttons are later reached by their order within
                            // it.
                            foreach (SurveyQuestionOption option in question.QuestionOptions)
                            {
                                SurveyOptionChoice oc = question.OptionGroups.OptionChoices.Find(o => o.Id == option.OptionChoiceId);
                                SfRadioButton radiobtn =new SfRadioButton { ClassId = option.Id.ToString()};
                                radiobtn.Text = oc.OptionChoiceName;
                                rbg.Children.Add(radiobtn);
                                radiobtn.StateChanged += RadioButtonStateChanged;
                            }

                            slSurvey.Children.Add(rbg);
                            // One listAnswers entry stands for the whole radio group; the option
                            // group id is kept so the chosen button's index can be resolved on
                            // save.
                            listAnswers.Add(new AnswerFeature(slSurvey.Children.Count - 1, question.Question.InputTypeId, question.Question.Id,
                                0, (int)question.Question.OptionGroupId, question.Question.AnswerRequired, dependingOn == 0, dependingOn, maxMultipleAnswers, 0));
                            break;
                            
                    }
                }
            }
            Button btnConfirm = new Button { Text = AppResources.Confirm };
            btnConfirm.Margin = new Thickness(50, 10, 50, 0);
            btnConfirm.BackgroundColor = Color.FromHex("#E610218B");
            btnConfirm.TextColor = Color.White;
            btnConfirm.Clicked += OnConfirmButtonClicked;
            slSurvey.Children.Add(btnConfirm);
        }
        /// <summary>
        /// Every state change passes the button's own option id and new state, so a button that
        /// turns off hides its dependents and one that turns on shows theirs.
        /// </summary>
        private void RadioButtonStateChanged(object sender, StateChangedEventArgs e)
        {
            bool isChecked = (bool)((SfRadioButton)sender).IsChecked;
            int questionOptionId = Convert.ToInt32(((SfRadioButton)sender).ClassId);
            ChangeDependingElements(questionOptionId, isChecked);
        }
        private void CheckBoxStateChanged(object sender, StateChangedEventArgs e)
        {
            bool isChecked = (bool)((SfCheckBox)sender).IsChecked;
            int questionOptionId = Convert.ToInt32(((SfCheckBox)sender).ClassId);
            ChangeDependingElements(questionOptionId, isChecked);
        }
        /// <summary>
        /// Reacts to a dropdown selection that is about to change, from the previously selected
        /// item (or none) to e.Value (or none).
        /// </summary>
        private void ComboBoxSelectionChanging(object sender, Syncfusion.XForms.ComboBox.SelectionChangingEventArgs e)
        {
            ComboBoxElement oldItem = (ComboBoxElement)((Syncfusion.XForms.ComboBox.SfComboBox)sender).SelectedItem;
            ComboBoxElement newItem = (ComboBoxElement)e.Value;
            // Hiding the old option's dependents before showing the new one's means that
            // re-picking the same item still leaves them visible.
            if (oldItem != null)
                ChangeDependingElements(oldItem.QuestionOptionId, false);
            if (newItem != null)
                ChangeDependingElements(newItem.QuestionOptionId, true);
        }
        /// <summary>
        /// Shows or hides every answer control and heading view whose DependingOn equals
        /// questionOptionId. Hidden controls also have their input cleared, so a stale answer
        /// cannot be validated or saved later.
        /// </summary>
        private void ChangeDependingElements(int questionOptionId, bool nowVisible)
        {
            // The IsVisible copy in AnswerFeature is what CheckSurvey and the save loop filter on,
            // so it is updated together with the view.
            List<AnswerFeature> dependingElements = listAnswers.FindAll(a => a.DependingOn == questionOptionId);
            foreach (AnswerFeature component in dependingElements)
            {
                View element = slSurvey.Children[component.IndexIntoStackLayout];
                element.IsVisible = nowVisible;
                component.IsVisible = nowVisible;
                // Hidden check boxes are unchecked, entries emptied, dropdowns deselected and
                // every radio button in a group unchecked.
                if (!nowVisible)
                {
                    if (element is SfCheckBox) ((SfCheckBox)element).IsChecked = false;
                    else if (element is Entry) ((Entry)element).Text = "";
                    else if (element is SfComboBox) ((SfComboBox)element).SelectedItem = null;
                    else if (element is SfRadioGroup) foreach (View v in ((SfRadioGroup)element).Children) ((SfRadioButton)v).IsChecked = false;
                }
            }
            // The question headings follow the same visibility, so a hidden question shows no
            // label or boundary line.
            List<AnswerFeature> dependingTitles = listAnswersTitles.FindAll(a => a.DependingOn == questionOptionId);
            foreach (AnswerFeature title in dependingTitles)
                slSurvey.Children[title.IndexIntoStackLayout].IsVisible = nowVisible;

        }
        /// <summary>
        /// Validates, asks for confirmation, saves each visible answer, marks the survey schedule,
        /// and then closes the page.
        /// </summary>
        public async void OnConfirmButtonClicked(System.Object sender, System.EventArgs e)
        {
            // IsBusy is reset on each exit path, before the alert or the navigation.
            IsBusy = true;
            if (!CheckSurvey())
            {
                IsBusy = false;
                await DisplayAlert(AppResources.Warning, AppResources.InsertSurveyScreenBadValidation, AppResources.Ok);
                return;
            }
            // Choosing No leaves the form as it is, with nothing saved.
            if(!await DisplayAlert(AppResources.Confirm, AppResources.InsertSurveyScreenConfirmMessage, AppResources.Yes, AppResources.No))
            {
                IsBusy = false;
                return;
            }
            // Hidden controls were cleared when they were hidden, and they are skipped here, so
            // dependent questions that were never shown save nothing.
            List<AnswerFeature> list = listAnswers.FindAll(la => la.IsVisible);
            foreach (AnswerFeature answer in list)
            {
                switch (answer.QuestionTypeId)
                {
                    // Each visible text question saves one row, even when it is optional and left
                    // empty.
                    case (int)SurveyInputTypes.Text://Open text entry format
                        Entry entry = (Entry)slSurvey.Children[answer.IndexIntoStackLayout];
                        await App.Database.SaveAnswer(idVisit, answer.QuestionId, answer.QuestionOptionId, answer.QuestionTypeId, entry.Text);
                        break;
                    case 2://Checkbox multiple selection
                        SfCheckBox cb = (SfCheckBox)slSurvey.Children[answer.IndexIntoStackLayout];
                        // Each checked box saves its own row with its option id, so a question
                        // with two ticked boxes saves two rows.
                        if ((bool)cb.IsChecked)
                        {
                            await App.Database.SaveAnswer(idVisit, answer.QuestionId, answer.QuestionOptionId, answer.QuestionTypeId, "");
                        }
                        break;
                    case 3://Dropdown menu
                        SfComboBox cbo = (SfComboBox)slSurvey.Children[answer.IndexIntoStackLayout];
                        // An optional dropdown left empty has SelectedIndex -1 and produces no row.
                        if (cbo.SelectedIndex >= 0)
                        {
                            // The option is resolved from the option group and the selected index,
                            // because items were added in option order.
                            await App.Database.SaveAnswer(idVisit, answer.QuestionId,
                                await App.Database.GetSurveyOptionChoice(answer.QuestionOptionGroup, cbo.SelectedIndex), answer.QuestionTypeId, "");
                        }
                        break;
                    case 4://Radio button
                        SfRadioGroup rbtn = (SfRadioGroup)slSurvey.Children[answer.IndexIntoStackLayout];
                        // Only the first checked button is saved, again resolved by its index
                        // within the group.
                        for (int j = 0; j < rbtn.Children.Count; j++)
                        {
                            if ((bool)((SfRadioButton)rbtn.Children[j]).IsChecked)
                            {
                                await App.Database.SaveAnswer(idVisit, answer.QuestionId,
                                    await App.Database.GetSurveyOptionChoice(answer.QuestionOptionGroup, j), answer.QuestionTypeId, "");
                                break;
                            }
                        }
                        break;
                }
            }
            IsBusy = false;
            // Runs only after every answer has been awaited, so the schedule is marked only once
            // the whole save loop has finished.
            await App.Database.SetSurveyScheduleCompiled(idSurvey);
            await Navigation.PopAsync();
        }
        /// <summary>
        /// Returns false when any visible required answer is missing or a check-box group breaks
        /// its limits. Every failing question has its heading labels turned red.
        /// </summary>
        private bool CheckSurvey()
        {
            bool ret = true;
            // Heading labels are reset to black first, so a question corrected since the last
            // attempt loses its red.
            foreach (AnswerFeature title in listAnswersTitles)
            {
                if (slSurvey.Children[title.IndexIntoStackLayout] is Label)
                    ((Label)slSurvey.Children[title.IndexIntoStackLayout]).TextColor = Color.Black;
            }
            // One row per check-box group, holding the number of ticked boxes, the required flag
            // as 0 or 1, and the maximum. Row nGroupCb - 1 has no group and keeps its zeros.
            int[,] values = new int[nGroupCb, 3];

            for (int i = 0; i < values.GetLength(0); i++)
            {
                values[i, 0] = 0; //Number of selected checkboxes in group
                values[i, 1] = 0; //Required
                values[i, 2] = 0; //Maximum number of answers
            }

            // Only visible answers count, so rows for hidden check-box groups stay zero and pass.
            List<AnswerFeature> visibleAnswers = listAnswers.FindAll(la => la.IsVisible);
            foreach (AnswerFeature answer in visibleAnswers)
            {
                switch (answer.QuestionTypeId)
                {
                    case (int)SurveyInputTypes.Text://Open text entry format
                        Entry entry = (Entry)slSurvey.Children[answer.IndexIntoStackLayout];
                        // An Entry whose text is null counts as empty, the same as an empty
                        // string.
                        if (answer.Required && (entry.Text == null || entry.Text.Length == 0))
                        {
                            ret = false;
                            HighLightWrongFields(answer.QuestionId);
                        }
                        break;
                    case 2://Checkbox multiple selection
                        SfCheckBox cb = (SfCheckBox)slSurvey.Children[answer.IndexIntoStackLayout];
                        // Group numbers start at 1, so the row index is CbGroup - 1; for example,
                        // the second check-box question uses row 1.
                        int groupCb = answer.CbGroup - 1;
                        if ((bool)cb.IsChecked)
                        {
                            values[groupCb, 0]++;
                        }
                        // Every box of a group carries the same question settings, so overwriting
                        // these cells per box gives the same values.
                        values[groupCb, 1] = answer.Required ? 1 : 0;
                        values[groupCb, 2] = answer.MaxMultipleAnswers;

                        break;
                    case 3://Dropdown menu
                        SfComboBox cbo = (SfComboBox)slSurvey.Children[answer.IndexIntoStackLayout];
                        // A dropdown with nothing selected fails only when the question is
                        // required.
                        if (answer.Required && cbo.SelectedItem == null)
                        {
                            ret = false;
                            HighLightWrongFields(answer.QuestionId);
                        }
                        break;
                    case 4://Radio button

                        SfRadioGroup rbtn = (SfRadioGroup)slSurvey.Children[answer.IndexIntoStackLayout];
                        // A required radio group passes if any one of its buttons is checked.
                        if (answer.Required)
                        {
                            bool foundAnswer = false;
                            foreach (View radioButton in rbtn.Children)
                            {
                                if ((bool)((SfRadioButton)radioButton).IsChecked)
                                {
                                    foundAnswer = true;
                                    break;
                                }
                            }
                            if (!foundAnswer)
                            {
                                ret = false;
                                HighLightWrongFields(answer.QuestionId);
                            }
                        }
                        break;


                }
            }
            // Each check-box group is judged after all its boxes have been counted.
            for (int i = 0; i < values.GetLength(0); i++)
            {
                // It fails when a non-zero maximum is exceeded, or when the count is below the
                // required flag. With a maximum of 2, three ticks fail because 3 > 2; when
                // required with no ticks, 0 < 1 fails; a maximum of 0 means no limit.
                if ((values[i, 0] > values[i, 2] && values[i, 2] != 0) || values[i, 0] < values[i, 1])
                {
                    ret = false;
                    // The group number is i + 1 because rows are zero-based; all boxes in a group
                    // share one question id, so the first match is enough.
                    List<AnswerFeature> aux = listAnswers.FindAll(a => a.CbGroup == i + 1);
                    if (aux != null && aux.Count > 0)
                        HighLightWrongFields(aux[0].QuestionId);
                }
            }
            return ret;
        }
        /// <summary>
        /// Turns red the heading Labels of the given question, skipping the boundary line, which is
        /// not a Label.
        /// </summary>
        private void HighLightWrongFields(int questionId)
        {
            List<AnswerFeature> titles = listAnswersTitles.FindAll(lat => lat.QuestionId == questionId);
            foreach (AnswerFeature title in titles)
            {
                if (slSurvey.Children[title.IndexIntoStackLayout] is Label)
                    ((Label)slSurvey.Children[title.IndexIntoStackLayout]).TextColor = Color.Red;
            }
        }
    }



}
