/*
 * A Xamarin.Forms Entry for numbers: the constructor attaches a NumericEntryBehavior, which checks
 * each text change. The DecimalPlaces, MaximumValue, MinimumValue and SelectTextOnFocus properties
 * only forward to that behavior. The GetValue methods read the current text. The behavior is
 * created in the constructor, so the forwarded properties can be set from then on.
 */
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Controls
{
    public class NumericEntry : Entry
    {
        /// <summary>
        /// Behavior created and attached in the constructor; each forwarding property reads or
        /// writes its settings.
        /// </summary>
        NumericEntryBehavior _behavior;

        public int DecimalPlaces
        {
            get { return _behavior.DecimalPlaces; }
            set { _behavior.DecimalPlaces = value; }
        }

        public double MaximumValue
        {
            get { return _behavior.MaximumValue; }
            set { _behavior.MaximumValue = value; }
        }

        public double MinimumValue
        {
            get { return _behavior.MinimumValue; }
            set { _behavior.MinimumValue = value; }
        }

        public bool SelectTextOnFocus
        {
            get { return _behavior.SelectTextOnFocus; }
            set { _behavior.SelectTextOnFocus = value; }
        }

        public NumericEntry()
        {
            // Requests the numeric soft keyboard and right-aligns the text, as is usual for
            // numbers.
            this.Keyboard = Keyboard.Numeric;
            this.HorizontalTextAlignment = TextAlignment.End;

            _behavior = new NumericEntryBehavior();
            this.Behaviors.Add(_behavior);
        }

        public int GetValueAsInteger()
        {
            int value = 0;
            // If the text is empty, null or not a whole number, TryParse leaves 0, so "12.5" and
            // "" both return 0.
            int.TryParse(this.Text, out value);
            return value;
        }

        public decimal GetValueAsDecimal()
        {
            decimal value;
            // TryParse sets value to 0 when parsing fails, so unparsable text reads as 0m.
            decimal.TryParse(this.Text, out value);
            return value;
        }

        public double GetValueAsDouble()
        {
            double value = 0;
            double.TryParse(this.Text, out value);
            return value;
        }

        public string GetValue()
        {
            return this.Text;
        }
    }
}
