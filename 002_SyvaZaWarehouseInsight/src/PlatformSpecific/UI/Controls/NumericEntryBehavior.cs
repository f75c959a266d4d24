/*
 * Attached to an Entry, this behavior checks each text change. Text that fails a rule is put back
 * to its previous value. The rules are: it must parse as a double in the current culture, stay
 * within MinimumValue and MaximumValue, and stay within the allowed decimal places. A lone minus
 * sign is accepted while negatives are allowed, and a lone decimal separator becomes a leading
 * zero. On focus it can select the whole text so that typing replaces it. Setting Text from inside
 * the handler raises TextChanged again, so the rewritten text is checked once more.
 */
using System;
using Xamarin.Forms;
using System.Globalization;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Controls
{
    public class NumericEntryBehavior : Behavior<Entry>
    {
        /// <summary>
        /// Defaults allow any double and five decimal places; NumericEntry changes them through its
        /// forwarding properties.
        /// </summary>
        public double MaximumValue { get; set; } = double.MaxValue;
        public double MinimumValue { get; set; } = double.MinValue;
        public int DecimalPlaces { get; set; } = 5;
        public bool SelectTextOnFocus { get; set; } = true;

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            // Both handlers are subscribed here; they take the Entry from sender, so one behavior
            // instance works per attached Entry.
            bindable.TextChanged += TextChanged_Handler;
            bindable.Focused += Focused_Handler;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
        }

        protected virtual void TextChanged_Handler(object sender, TextChangedEventArgs e)
        {
            // Empty text is always allowed, so the user can clear the field.
            if (string.IsNullOrEmpty(e.NewTextValue))
                return;

            NumberFormatInfo currentNumberFormat = CultureInfo.CurrentCulture.NumberFormat;
            // Allows "-" alone so a negative number can be typed; with MinimumValue 0 the lone "-"
            // fails parsing below and is reverted.
            if (e.NewTextValue.Equals(currentNumberFormat.NegativeSign) && MinimumValue < 0)
                return;

            double doubleValue;
            // Parsing uses the current culture, matching the separator and sign taken from
            // CurrentCulture above.
            if (!double.TryParse(e.NewTextValue, out doubleValue))
            {
                // A lone separator such as "." is rewritten to "0." rather than rejected.
                if (e.NewTextValue.Equals(currentNumberFormat.NumberDecimalSeparator))
                {
                    ((Entry)sender).Text = string.Format("{0}{1}", 0, currentNumberFormat.NumberDecimalSeparator);
                    return;
                }
                ((Entry)sender).Text = e.OldTextValue;
                return;
            }

            // Range is checked on every keystroke; with a positive minimum, a non-negative value
            // below it is kept because further digits may still reach the minimum.
            if (doubleValue > MaximumValue || (doubleValue < MinimumValue && (MinimumValue <= 0 || doubleValue < 0)))
            {
                ((Entry)sender).Text = e.OldTextValue;
                return;
            }

            // Zero or negative DecimalPlaces means whole numbers only: any separator is refused,
            // and int.TryParse also refuses values outside the int range such as "3000000000".
            if (DecimalPlaces <= 0)
            {
                if (e.NewTextValue.Contains(currentNumberFormat.NumberDecimalSeparator))
                {
                    ((Entry)sender).Text = e.OldTextValue;
                    return;
                }

                int intValue;
                if (!int.TryParse(e.NewTextValue, out intValue))
                {
                    ((Entry)sender).Text = e.OldTextValue;
                    return;
                }
            }
            else
            {
                int decimalIndex = e.NewTextValue.IndexOf(currentNumberFormat.NumberDecimalSeparator);
                // Counts the characters after the separator, e.g. "1.234567" with DecimalPlaces 5
                // has six and is reverted, while "1.23456" is kept.
                if (decimalIndex >= 0 && e.NewTextValue.Substring(decimalIndex + 1).Length > DecimalPlaces)
                {
                    ((Entry)sender).Text = e.OldTextValue;
                    return;
                }
            }
        }

        protected virtual void Focused_Handler(object sender, FocusEventArgs e)
        {
            // Selecting the whole text lets the first keystroke replace the existing value; null
            // text is skipped because Length would throw.
            if (SelectTextOnFocus)
            {
                Entry entry = (Entry)sender;
                if (entry.Text != null)
                {
                    entry.CursorPosition = 0;
                    entry.SelectionLength = entry.Text.Length;
                }
            }
        }
    }
}
