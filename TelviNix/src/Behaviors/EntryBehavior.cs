/*
 * Checks an Entry's text on each change against whichever checks its public flags turn on: length
 * limits, integer with an optional minimum value, float, three-decimal, alphanumeric,
 * Unicode-letter and email patterns. Text that grows past a fixed or maximum length is put back to
 * its previous value. On attach, IsValid is set to true unless a fixed or minimum length is
 * required without allowEmptyValue. Each change resets IsValid to true and any failing check
 * clears it. The background turns pale red on failure and white or backGroundColorOk on success.
 */
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace TelviNix.Behaviors
{
    class EntryBehavior : Behavior<Entry>
    {
        private const string numericRegex = @"^\d+$";
        private const string floatRegex = @"^[+-]?([0-9]*[.])?[0-9]+$";
        /// <summary>
        /// Digits, then optionally a dot and one to three digits: "12.345" matches, while
        /// "12.3456", ".5" and "-1" do not.
        /// </summary>
        private const string decimalRegexWithThreeDecimals = @"^[0-9]+(\.[0-9]{1,3})?$";
        private const string alphanumericRegex = "^[a-zA-Z0-9_]*$";
        /// <summary>
        /// The + needs at least one letter, so empty text fails here, while the two patterns below
        /// use * and accept empty text.
        /// </summary>
        private const string alphaUnicodeRegex = @"^\p{L}+$";
        private const string alphaCustomUnicodeRegex = @"^[\p{L}\-\s]*$";
        private const string alphaNumericUnicodeWithSpaceRegex = @"^[\p{L}0-9\s]*$";
        private const string emailRegex = @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$";

        public int maximumLength { set; get; }
        public int fixedLength { set; get; }
        public int minimumLength { set; get; }

        public bool bFixedLength { set; get; } = false;
        public bool bMinimumLength { set; get; } = false;
        public bool bMaximumLength { set; get; } = false;
        public bool alphanumeric { set; get; } = false;
        public bool alphaUnicode { set; get; } = false;
        public bool alphaCustomUnicode { set; get; } = false;
        public bool alphaNumericUnicodeWithSpace { set; get; } = false;
        public bool email { set; get; } = false;
        public bool intNumeric { set; get; } = false;
        public bool floatNumeric { set; get; } = false;
        public bool decimalNumeric { set; get; } = false;
        /// <summary>
        /// The minimum value is checked only when intNumeric is also set.
        /// </summary>
        public bool minimum { set; get; } = false;
        public int minimumValueInt { set; get; }
        public bool allowEmptyValue { set; get; } = false;
        /// <summary>
        /// Read as a hex colour through Color.FromHex when it is not null; otherwise white is used
        /// for valid text.
        /// </summary>
        public string backGroundColorOk { set; get; }



        private static readonly BindablePropertyKey IsValidPropertyKey = BindableProperty.CreateReadOnly("IsValid", typeof(bool), typeof(EntryBehavior), false);
        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            private set { SetValue(IsValidPropertyKey, value); }
        }

        protected override void OnAttachedTo(Entry entry)
        {
            // An entry with no required length, or one that may be empty, starts out valid;
            // otherwise IsValid keeps its default false until the first change.
            if (((this.bFixedLength == false) && (this.bMinimumLength == false)) ||
                (this.allowEmptyValue == true))
            {
                IsValid = true;
            }
            entry.TextChanged += OnEntryTextChanged;            
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            IsValid = true;
            Entry me = (Entry)sender;

            // With allowEmptyValue, empty or null text skips every check and leaves IsValid true.
            if (allowEmptyValue == true)
            {
                if ((me.Text==null) || (me.Text.Length<=0))
                {
                    me.BackgroundColor = Color.White;  
                    return;
                }
            }
            if (this.bFixedLength == true)
            {
                if (me.Text.Length > this.fixedLength)
                {
                    // Detaching before putting back the old text stops that assignment from
                    // running this handler again.
                    me.TextChanged -= OnEntryTextChanged;
                    me.Text = e.OldTextValue;
                    me.TextChanged += OnEntryTextChanged;
                }
                // Requires the exact count after any revert: with fixedLength 4, "12" is kept but
                // is invalid.
                if (me.Text.Length != this.fixedLength)
                {
                    IsValid = false;
                }
            }
            if (this.bMaximumLength == true)
            {
                if ((me.Text!=null) && (me.Text.Length > this.maximumLength))
                {
                    me.TextChanged -= OnEntryTextChanged;
                    me.Text = e.OldTextValue;
                    me.TextChanged += OnEntryTextChanged;
                }
            }
            if (this.bMinimumLength == true)
            {
                if ((me.Text == null) || (me.Text.Length < this.minimumLength))
                {
                    IsValid = false;
                }
            }
            // Unlike the Editor behavior, empty text passes the integer check.
            if (this.intNumeric == true)
            {
                if ((me.Text!=null) && (me.Text.Length>0) && (!Regex.IsMatch(me.Text, numericRegex, RegexOptions.IgnoreCase, System.TimeSpan.FromMilliseconds(250))))
                {
                    IsValid = false;
                }
            }
            // The order of the && terms matters: the value is read only after the digits check
            // has passed. For example, with minimumValueInt 10, "7" is invalid and "12" is valid;
            // digits beyond the int range are above any minimum.
            if ((minimum==true) && (intNumeric==true) && (me.Text.Length > 0) && (Regex.IsMatch(me.Text, numericRegex, RegexOptions.IgnoreCase, System.TimeSpan.FromMilliseconds(250))) && int.TryParse(me.Text, out int value) && (value < minimumValueInt))
            {
                IsValid = false;
            }
            // The float and decimal checks also skip empty text.
            if ((this.floatNumeric == true) && (me.Text.Length>0))
            {
                if (!Regex.IsMatch(me.Text, floatRegex, RegexOptions.IgnoreCase, System.TimeSpan.FromMilliseconds(250)))
                {
                    IsValid = false;
                }
            }
            if ((this.decimalNumeric == true) && (me.Text.Length > 0))
            {
                if (!Regex.IsMatch(me.Text, decimalRegexWithThreeDecimals, RegexOptions.IgnoreCase, System.TimeSpan.FromMilliseconds(250)))
                {
                    IsValid = false;
                }
            }

            // Empty text passes here because the pattern uses *.
            if (this.alphanumeric == true)
            {
                if (!Regex.IsMatch(me.Text, alphanumericRegex, RegexOptions.IgnoreCase, System.TimeSpan.FromMilliseconds(250)))
                {
                    IsValid = false;
                }
            }
            // Fails on empty text, and also on digits or spaces, since only letters are allowed.
            if (this.alphaUnicode == true)
            {
                if (!Regex.IsMatch(me.Text, alphaUnicodeRegex, RegexOptions.IgnoreCase, System.TimeSpan.FromMilliseconds(250)))
                {
                    IsValid = false;
                }
            }
            // Empty text fails the email pattern.
            if (this.email == true)
            {
                if (!Regex.IsMatch(me.Text, emailRegex, RegexOptions.IgnoreCase, System.TimeSpan.FromMilliseconds(250)))
                {
                    IsValid = false;
                }
            }

            if (this.alphaNumericUnicodeWithSpace == true)
            {
                if (!Regex.IsMatch(me.Text, alphaNumericUnicodeWithSpaceRegex, RegexOptions.IgnoreCase, System.TimeSpan.FromMilliseconds(250)))
                {
                    IsValid = false;
                }
            }

            if (this.alphaCustomUnicode == true)
            {
                if ((me.Text.Length > 0) && (!Regex.IsMatch(me.Text, alphaCustomUnicodeRegex, RegexOptions.IgnoreCase, System.TimeSpan.FromMilliseconds(250))))
                {
                    IsValid = false;
                }
            }

            // Every check has run by this point, so the colour reflects the final IsValid.
            me.BackgroundColor = IsValid ? ((backGroundColorOk!=null) ? Color.FromHex(backGroundColorOk) : Color.White) : Color.FromHex("FFCCCC");
        }
    }
}
