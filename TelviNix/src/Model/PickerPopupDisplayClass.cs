namespace TelviNix.Model
{
    /// <summary>
    /// Model class that represent a display class used during the composition
    /// of a picker. The two fields DisplayName and Value should be populated.
    /// The design is that the DisplayName is important for the rendering of a picker.
    /// This model class is of interest for all pickers for which the value and the DisplayName
    /// are two different objects. A good example is the planogram compliance object that
    /// is composed by an integer logic value stored in a "ComplianceLevel" and the related 
    /// text description visible on the pickers.
    /// We decided to ignore this class on the persistence layer and store the real value
    /// and then is populated here just before populating the picker.
    /// </summary>
    public class PickerPopupDisplayClass
    {

        /// <summary>
        /// Text to be rendered in the picker view.
        /// </summary>
        public string DisplayName { get; set; }
        

        /// <summary>
        /// Value associated to the rendered text in the picker.
        /// </summary>
        public object Value { get; set; }

    }
}
