/*
 * Checks an Editor's text on every change against whichever checks its public flags turn on:
 * fixed, maximum or minimum length and integer, float or alphanumeric patterns. Text that grows
 * past a fixed or maximum length is put back to its previous value. Each change first sets the
 * read-only IsValid to true, and any failing check sets it to false; no check sets it back to
 * true. The result is shown as a white or pale red background.
 */
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace TelviNix.Behaviors
{
    class EditorBehavior : Behavior<Xamarin.Forms.Editor>
    {
        private const string numericRegex = @"^\d+$";
        /// <summary>
        /// Accepts an optional sign, then optional digits with a dot, then at least one digit: "3",
        /// "-.5" and "1.25" match, while "1." and "" do not.
        /// </summary>
        private const string floatRegex = @"^[+-]?([0-9]*[.])?[0-9]+$";
        /// <summary>
        /// The * lets empty text match, so this check alone never rejects an empty editor.
        /// </summary>
        private const string alphanumericRegex = "^[a-zA-Z0-9_]*$";

        public int maximumLength { set; get; }
        public int fixedLength { set; get; }
        public int minimumLength { set; get; }

        /// <summary>
        /// Each flag turns on one check, and a length value is read only when its flag is set.
        /// </summary>
        public bool bFixedLength { set; get; } = false;
        public bool bMinimumLength { set; get; } = false;
        public bool bMaximumLength { set; get; } = false;
        public bool alphanumeric { set; get; } = false;
        public bool intNumeric { set; get; } = false;
        public bool floatNumeric { set; get; } = false;


        private static readonly BindablePropertyKey IsValidPropertyKey = BindableProperty.CreateReadOnly("IsValid", typeof(bool), typeof(EditorBehavior), false);
        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            private set { SetValue(IsValidPropertyKey, value); }
        }

        /// <summary>
        /// IsValid is not set here, so it stays false until the first text change runs the handler.
        /// </summary>
        protected override void OnAttachedTo(Editor editor)
        {
            editor.TextChanged += OnEditorTextChanged;
            base.OnAttachedTo(editor);
        }

        protected override void OnDetachingFrom(Editor editor)
        {
            editor.TextChanged -= OnEditorTextChanged;
            base.OnDetachingFrom(editor);
        }

        private void OnEditorTextChanged(object sender, TextChangedEventArgs e)
        {
            IsValid = true;        
            Editor me = (Editor)sender;
            if (this.bFixedLength == true)
            {
                if ((me.Text != null) && (me.Text.Length > this.fixedLength))
                {
                    // Detaching before putting back the old text stops that assignment from
                    // running this handler again; the handler is attached again right after.
                    me.TextChanged -= OnEditorTextChanged;              
                    me.Text = e.OldTextValue;
                    me.TextChanged += OnEditorTextChanged;
                }
                // Fixed length both blocks extra characters and requires the exact count: with
                // fixedLength 5, "abc" is kept but is invalid.
                if ((me.Text == null) || (me.Text.Length != this.fixedLength))
                {
                    IsValid = false;                
                }
            }
            if (this.bMaximumLength == true)
            {
                // With >, text can reach exactly maximumLength. For example, with maximumLength 10
                // the eleventh character is dropped, so at most 10 characters remain.
                if ((me.Text != null) && (me.Text.Length > this.maximumLength))
                {
                    me.TextChanged -= OnEditorTextChanged;
                    me.Text = e.OldTextValue;
                    me.TextChanged += OnEditorTextChanged;
                }
            }
            if (this.bMinimumLength == true)
            {
                if ((me.Text == null) || (me.Text.Length < this.minimumLength))
                {
                    IsValid = false;
                }
            }
            if (this.intNumeric == true)
            {
                // The pattern checks below test the text left after any revert above; null text
                // is tested as empty.
                if (!Regex.IsMatch(me.Text ?? "", numericRegex, RegexOptions.IgnoreCase, System.TimeSpan.FromMilliseconds(250)))
                {
                    IsValid = false;
                }
            }
            // As with the integer check, empty text fails here because the pattern needs at least
            // one digit.
            if (this.floatNumeric == true)
            {
                if (!Regex.IsMatch(me.Text ?? "", floatRegex, RegexOptions.IgnoreCase, System.TimeSpan.FromMilliseconds(250)))
                {
                    IsValid = false;
                }
            }
            if (this.alphanumeric == true)
            {
                if (!Regex.IsMatch(me.Text ?? "", alphanumericRegex, RegexOptions.IgnoreCase, System.TimeSpan.FromMilliseconds(250)))
                {
                    IsValid = false;
                }
            }
            // The colour is set after every check, so it always matches the final IsValid.
            me.BackgroundColor = IsValid ? Color.White : Color.FromHex("FFCCCC");
        }
    }
}
