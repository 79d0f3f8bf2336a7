/*
 * A WPF spin box built on RangeBase that keeps a string Text and the double Value in step, plus a
 * toggle button carrying two text properties. Text edits are parsed with the chosen culture,
 * number style and format (percent included), clamped to Minimum and Maximum, and written to
 * Value; changes to Value, FormatString or CultureInfo re-render Text. OnApplyTemplate wires a
 * templated TextBox and two RepeatButtons: the buttons step Value by Increment, and the TextBox's
 * key handler guards the decimal separator. Two flags, a reentrancy guard and an internal-set
 * marker, stop the text and value updates from feeding back into each other. No syncing happens
 * until IsInitialized is true; the Initialized handler does the first one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MovieMaker.MaterialModule.CustomControls
{
    /// <summary>
    /// Declares the named parts the control template is expected to contain; OnApplyTemplate looks
    /// each one up by these names and tolerates any of them being absent.
    /// </summary>
    [TemplatePart(Name = TextBoxPartName, Type = typeof(TextBox))]
    [TemplatePart(Name = IncrementButtonPartName, Type = typeof(RepeatButton))]
    [TemplatePart(Name = DecrementButtonPartName, Type = typeof(RepeatButton))]
    public class NumericUpDown : RangeBase
    {
        /// <summary>
        /// These strings must match the x:Name values used in the control template, or FindName
        /// returns null and that part is left unwired.
        /// </summary>
        private const string TextBoxPartName = "PART_TextBox";
        private const string IncrementButtonPartName = "PART_IncrementRepeatButton";
        private const string DecrementButtonPartName = "PART_DecrementRepeatButton";
        /// <summary>
        /// Reentrancy guard: true for the whole of a sync, so a nested sync caused by setting Text
        /// or Value inside it returns true at once without doing anything.
        /// </summary>
        private bool _isSyncingTextAndValueProperties;
        /// <summary>
        /// True only while SetValueInternal assigns Value, so OnValueChanged and the Initialized
        /// handler skip starting a sync of their own for a change that a text parse made.
        /// </summary>
        private bool _internalValueSet;

        public static readonly DependencyProperty UpDownButtonVisibilityProperty = DependencyProperty.Register("UpDownButtonVisibility", typeof(Visibility), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(Visibility.Visible));
        /// <summary>
        /// Used by double.TryParse in ConvertTextToValueCore; the percent path ignores it and
        /// always parses with NumberStyles.Any.
        /// </summary>
        public static readonly DependencyProperty ParsingNumberStyleProperty = DependencyProperty.Register("ParsingNumberStyle", typeof(NumberStyles), typeof(NumericUpDown),
          new PropertyMetadata(NumberStyles.Any));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(NumericUpDown),
          new PropertyMetadata(string.Empty, OnTextChanged));
        /// <summary>
        /// Either a composite pattern containing "{0", such as "{0:N1} s", or a plain numeric
        /// format, such as "F2"; the empty default renders Value with the general format.
        /// </summary>
        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register("FormatString", typeof(string), typeof(NumericUpDown),
          new PropertyMetadata(string.Empty, FormatStringChanged));
        /// <summary>
        /// The default is read from CultureInfo.CurrentCulture once, when this static field is
        /// initialized, not per instance.
        /// </summary>
        public static readonly DependencyProperty CultureInfoProperty = DependencyProperty.Register("CultureInfo", typeof(CultureInfo), typeof(NumericUpDown), 
            new PropertyMetadata(CultureInfo.CurrentCulture, OnCultureInfoChanged));
        /// <summary>
        /// The amount each increment or decrement click adds to or subtracts from Value.
        /// </summary>
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register("Increment", typeof(double), typeof(NumericUpDown),
            new PropertyMetadata(0.1));

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is NumericUpDown numeric)
            {
                var oldValue = (string)e.OldValue;
                var newValue = (string)e.NewValue;
                numeric.OnTextChanged(oldValue, newValue);
            }
        }

        /// <summary>
        /// A parse failure makes the sync return false, and Text is put back to oldValue; that
        /// assignment re-enters here and re-syncs from the old text. A Text set made during a sync
        /// re-enters while the guard is set, gets true back, and is never reverted.
        /// </summary>
        protected virtual void OnTextChanged(string oldValue, string newValue)
        {
            if (IsInitialized && !SyncTextAndValueProperties(true, Text))
            {
                Text = oldValue;
            }
        }

        private static void FormatStringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is NumericUpDown numeric)
            {
                var oldValue = (string)e.OldValue;
                var newValue = (string)e.NewValue;
                numeric.OnFormatStringChanged(oldValue, newValue);
            }
        }

        /// <summary>
        /// Re-renders Text from the current Value. The sync is not forced, so an empty Text stays
        /// empty.
        /// </summary>
        protected void OnFormatStringChanged(string oldValue, string newValue)
        {
            if (IsInitialized)
            {
                SyncTextAndValueProperties(false, null);
            }
        }

        private static void OnCultureInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is NumericUpDown numeric)
            {
                var oldValue = (CultureInfo)e.OldValue;
                var newValue = (CultureInfo)e.NewValue;
                numeric.OnCultureInfoChanged(oldValue, newValue);
            }
        }

        /// <summary>
        /// Same as a format change: Text is re-rendered in the new culture only if it is not empty.
        /// </summary>
        protected virtual void OnCultureInfoChanged(CultureInfo oldValue, CultureInfo newValue)
        {
            if (IsInitialized)
            {
                SyncTextAndValueProperties(false, null);
            }
        }

        public Visibility UpDownButtonVisibility
        {
            get => (Visibility)GetValue(UpDownButtonVisibilityProperty);
            set => SetValue(UpDownButtonVisibilityProperty, value);
        }

        public NumberStyles ParsingNumberStyle
        {
            get => (NumberStyles)GetValue(ParsingNumberStyleProperty);
            set => SetValue(ParsingNumberStyleProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string FormatString
        {
            get => (string)GetValue(FormatStringProperty);
            set => SetValue(FormatStringProperty, value);
        }

        public CultureInfo CultureInfo
        {
            get => (CultureInfo)GetValue(CultureInfoProperty);
            set => SetValue(CultureInfoProperty, value);
        }

        public double Increment
        {
            get => (double)GetValue(IncrementProperty);
            set => SetValue(IncrementProperty, value);
        }

        /// <summary>
        /// Set from the template in OnApplyTemplate; null when the template lacks the part or it
        /// has another type.
        /// </summary>
        private TextBox ValueTextBox
        {
            get;
            set;
        }

        private RepeatButton IncrementButton
        {
            get;
            set;
        }

        private RepeatButton DecrementButton
        {
            get;
            set;
        }

        /// <summary>
        /// Points the default style key at this type so the theme style for NumericUpDown is picked
        /// up instead of RangeBase's.
        /// </summary>
        static NumericUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericUpDown),
                new FrameworkPropertyMetadata(typeof(NumericUpDown)));
        }

        public NumericUpDown()
        {
            // Property callbacks skip syncing before initialization, so this forced sync is the
            // first one that fills Text from Value, even when Text is still empty.
            Initialized += (sender, e) =>
            {
                if (!_internalValueSet && IsInitialized)
                {
                    SyncTextAndValueProperties(false, null, true);
                }
            };
        }

        /// <summary>
        /// Handlers on the previous template's parts are removed first; otherwise re-templating
        /// would leave them wired to controls no longer shown.
        /// </summary>
        public override void OnApplyTemplate()
        {
            if (ValueTextBox != null)
            {
                ValueTextBox.PreviewKeyDown -= ValueTextBox_PreviewKeyDown;
            }
            if (IncrementButton != null)
            {
                IncrementButton.Click -= IncrementButton_Click;
            }
            if (DecrementButton != null)
            {
                DecrementButton.Click -= DecrementButton_Click;
            }

            ValueTextBox = Template.FindName(TextBoxPartName, this) as TextBox;
            IncrementButton = Template.FindName(IncrementButtonPartName, this) as RepeatButton;
            DecrementButton = Template.FindName(DecrementButtonPartName, this) as RepeatButton;

            if (ValueTextBox != null)
            {
                ValueTextBox.PreviewKeyDown += ValueTextBox_PreviewKeyDown;
            }
            if (IncrementButton != null)
            {
                IncrementButton.Click += IncrementButton_Click;
            }
            if (DecrementButton != null)
            {
                DecrementButton.Click += DecrementButton_Click;
            }

            base.OnApplyTemplate();
        }

        /// <summary>
        /// Stops Backspace and Delete from removing the decimal separator and steps the caret over
        /// it instead. With "." as separator and text "12.5": Backspace with the caret at 3 sees
        /// dotIndex 2 == 3 - 1 and no selection, so the key is swallowed and the caret moves to 2.
        /// Delete with the caret at 2 is swallowed and moves the caret to 3.
        /// </summary>
        private void ValueTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                var numberFormat = NumberFormatInfo.GetInstance(CultureInfo);
                int dotIndex = textBox.Text.IndexOf(numberFormat.NumberDecimalSeparator);
                bool selectedTextIsDot = textBox.SelectedText.Contains(numberFormat.NumberDecimalSeparator);
                if (e.Key == Key.Back)
                {
                    // A selection containing the separator is never deleted by Backspace; with no
                    // selection, only the separator just left of the caret is protected.
                    e.Handled = selectedTextIsDot || (dotIndex == textBox.SelectionStart - 1 && string.IsNullOrWhiteSpace(textBox.SelectedText));
                    if (e.Handled && textBox.SelectionStart > 0)
                    {
                        textBox.SelectionStart = textBox.SelectionStart - 1;
                    }
                }
                else if (e.Key == Key.Delete)
                {
                    // Delete protects the separator just right of the caret, or any selection
                    // containing it.
                    e.Handled = selectedTextIsDot || (dotIndex == textBox.SelectionStart && string.IsNullOrWhiteSpace(textBox.SelectedText));

                    if (e.Handled)
                    {
                        textBox.SelectionStart = textBox.SelectionStart + 1;
                    }
                }
            }
        }

        /// <summary>
        /// Value changes from bindings, code or the buttons re-render Text, forced so an empty Text
        /// gets filled. Changes made by SetValueInternal are skipped here because the sync that
        /// made them is still running.
        /// </summary>
        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            if (!_internalValueSet && IsInitialized)
            {
                SyncTextAndValueProperties(false, null, true);
            }
        }

        private void DecrementButton_Click(object sender, RoutedEventArgs e)
        {
            this.OnDecrement();
        }

        private void IncrementButton_Click(object sender, RoutedEventArgs e)
        {
            this.OnIncrement();
        }

        /// <summary>
        /// Adds Increment and clamps; with Value 0.95, Increment 0.1 and Maximum 1, the sum 1.05 is
        /// clamped to 1.
        /// </summary>
        private void OnIncrement()
        {
            var resultValue = Value + Increment;
            Value = Clamp(resultValue, Minimum, Maximum);
        }

        /// <summary>
        /// Mirror of OnIncrement; with Value 0.05, Increment 0.1 and Minimum 0, the result -0.05 is
        /// clamped to 0.
        /// </summary>
        private void OnDecrement()
        {
            var resultValue = Value - Increment;
            Value = Clamp(resultValue, Minimum, Maximum);
        }

        private bool SyncTextAndValueProperties(bool updateValueFromText, string text)
        {
            return SyncTextAndValueProperties(updateValueFromText, text, false);
        }

        /// <summary>
        /// Runs in two phases: text to value when asked and the text is not empty, then value to
        /// text. Parse exceptions are caught and reported as a false return. Even on failure the
        /// second phase still rewrites a non-empty Text from the current Value before OnTextChanged
        /// reverts it. The method returns true whenever the guard is already set.
        /// </summary>
        private bool SyncTextAndValueProperties(bool updateValueFromText, string text, bool forceTextUpdate)
        {
            if (_isSyncingTextAndValueProperties) { return true; }

            // If the has already been a recursive call to SyncTextAndValueProperties
            // there is no need to also do a CoerceValue in the inner call
            // since it will happen as the recursive calls unwind.
            _isSyncingTextAndValueProperties = true;
            bool parsedTextIsValid = true;

            try
            {
                // First Update Value using the Text
                if (updateValueFromText && !string.IsNullOrEmpty(text))
                {
                    try
                    {
                        var newValue = ConvertTextToValue(text);
                        // Assigning only on a real change avoids raising ValueChanged for text
                        // that parses to the current value.
                        if (!Equals(newValue, Value))
                        {
                            SetValueInternal(newValue);
                        }
                    }
                    catch (Exception)
                    {
                        // Text could not be parsed so Text is in an invalid state
                        parsedTextIsValid = false;
                    }
                }

                // Finally Update the Text Property if it's not empty or forced
                if (forceTextUpdate || !string.IsNullOrEmpty(Text))
                {
                    // When Text is empty and not forced, nothing is written, so clearing the box
                    // leaves both Value and the empty text as they are.
                    string newText = ConvertValueToText();
                    if (!Equals(Text, newText))
                    {
                        Text = newText;
                    }
                }
            }
            finally
            {
                _isSyncingTextAndValueProperties = false;
            }

            return parsedTextIsValid;
        }

        /// <summary>
        /// The finally block clears the flag even if the Value setter throws, so later external
        /// changes still sync.
        /// </summary>
        private void SetValueInternal(double value)
        {
            _internalValueSet = true;
            try
            {
                Value = value;
            }
            finally
            {
                _internalValueSet = false;
            }
        }

        #region ---- 转化属性 ----
        /// <summary>
        /// With "{0:N1} s" and Value 2.5 the result is "2.5 s"; with "F2" and Value 3 it is "3.00".
        /// </summary>
        private string ConvertValueToText()
        {
            string result;
            if (FormatString.Contains("{0"))
            {
                result = string.Format(CultureInfo, FormatString, Value);
            }
            else
            {
                result = Value.ToString(FormatString, CultureInfo);
            }
            return result;
        }
        /// <summary>
        /// Returns the current Value unchanged when the text equals the current rendering or fails
        /// IsNumeric, so "05" leaves Value alone. Otherwise the parsed number is clamped: with
        /// Maximum 10, "25" yields 10.
        /// </summary>
        private double ConvertTextToValue(string text)
        {
            double result = 0;
            if (string.IsNullOrEmpty(text))
            {
                return result;
            }

            var currentValueText = ConvertValueToText();
            if (!Equals(currentValueText, text) && IsNumeric(text, CultureInfo))
            {
                result = ConvertTextToValueCore(currentValueText, text);
                return Clamp(result, Minimum, Maximum);
            }
            else
            {
                return Value;
            }
        }

        /// <summary>
        /// Percent formats divide by 100. Otherwise a plain parse is tried; if that fails and the
        /// current rendering does not parse either, as with a suffix like "2 s", the fallback
        /// strips every non-digit character of the input, provided it contains all non-digit
        /// characters of the current rendering. With current "2 s" and input "3 s", the ' ' and 's'
        /// are removed and "3" parses to 3.
        /// </summary>
        private double ConvertTextToValueCore(string currentValueText, string text)
        {
            double val;
            if (IsPercent(FormatString))
            {
                val = (double)ParsePercent(text, CultureInfo);
            }
            else
            {
                if (!double.TryParse(text, ParsingNumberStyle, CultureInfo, out val))
                {
                    bool isInvalid = true;
                    double currentValue;
                    if (!double.TryParse(currentValueText, ParsingNumberStyle, CultureInfo, out currentValue))
                    {
                        IEnumerable<char> textChars = currentValueText.Where(c => !char.IsDigit(c));
                        IEnumerable<char> argChars = text.Where(c => !char.IsDigit(c));
                        var result = textChars.Except(argChars).ToList();
                        if (result.Count == 0)
                        {
                            foreach (var item in argChars)
                            {
                                text = text.Replace(item.ToString(), string.Empty);
                            }
                            if (double.TryParse(text, ParsingNumberStyle, CultureInfo,
                                out val))
                            {
                                isInvalid = false;
                            }
                        }
                    }
                    if (isInvalid)
                    {
                        // Caught by SyncTextAndValueProperties, which turns it into a false return
                        // and so a revert of Text.
                        throw new InvalidDataException("Input string was not in a correct format.");
                    }
                }
            }
            return val;
        }

        /// <summary>
        /// Values below min return min and values above max return max; NaN fails both comparisons
        /// and is returned unchanged.
        /// </summary>
        public double Clamp(double val, double min, double max)
        {
            if (val < min)
            {
                return min;
            }
            if (val > max)
            {
                return max;
            }
            return val;
        }

        /// <summary>
        /// Treats the format as a percent format when it holds an uppercase "P", unless quote
        /// characters appear both before and after it. "P1" and "{0:P1}" count; "'P'0" does not.
        /// </summary>
        private bool IsPercent(string stringToTest)
        {
            var percentIndex = stringToTest.IndexOf("P", StringComparison.Ordinal);
            if (percentIndex >= 0)
            {
                return !stringToTest.Substring(0, percentIndex).Contains("'") || !stringToTest.Substring(percentIndex, FormatString.Length - percentIndex).Contains("'");
            }
            return false;
        }

        /// <summary>
        /// The culture's percent symbol is removed before parsing, so "12.5%" and "12.5" both give
        /// 0.125. decimal.Parse throws on bad input, and the sync catches that.
        /// </summary>
        private decimal ParsePercent(string text, IFormatProvider cultureInfo)
        {
            var numberFormatInfo = NumberFormatInfo.GetInstance(cultureInfo);
            text = text.Replace(numberFormatInfo.PercentSymbol, null);
            return decimal.Parse(text, NumberStyles.Any, numberFormatInfo) / 100m;
        }

        /// <summary>
        /// Anything not starting with '0' passes, letters included; the real parse comes later in
        /// ConvertTextToValueCore.
        /// </summary>
        private bool IsNumeric(string text, IFormatProvider cultureInfo)
        {
            var numberFormat = NumberFormatInfo.GetInstance(cultureInfo);
            // Empty text never reaches here, because ConvertTextToValue returns earlier, so
            // First() has a character to read. A lone "0" is a number; "05" is not.
            return text.IndexOf(numberFormat.NumberDecimalSeparator) >= 0 || text.First() != '0' || text.Length == 1;
        } 
        #endregion
    }

    /// <summary>
    /// A ToggleButton that adds two string dependency properties, CheckText and UnCheckText, both
    /// defaulting to empty; the class itself never reads them.
    /// </summary>
    public class SwitchButton : ToggleButton
    {
        public static readonly DependencyProperty CheckTextProperty = DependencyProperty.Register("CheckText", typeof(string), typeof(SwitchButton), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty UnCheckTextProperty = DependencyProperty.Register("UnCheckText", typeof(string), typeof(SwitchButton), new PropertyMetadata(string.Empty));

        public string CheckText
        {
            get
            {
                return (string) GetValue(CheckTextProperty);
            }
            set
            {
                SetValue(CheckTextProperty, value);
            }
        }

        public string UnCheckText
        {
            get
            {
                return (string)GetValue(UnCheckTextProperty);
            }
            set
            {
                SetValue(UnCheckTextProperty, value);
            }
        }
    }
}
