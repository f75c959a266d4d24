/*
 * Holds a float value and parses a leading decimal number from text.
 */
using System;

namespace SyvaZa.WarehouseInsight.Portable.MathSolver
{
    class EquationValue
    {
        private const char DecimalPoint = '.';

        float v;

        public EquationValue(float value, int depth)
        {
            this.v = value;
        }

        public float Value
        {
            get { return v; }
            set { v = value; }
        }

        /// <summary>
        /// Scans from the first character over digits and '.' characters, drops one trailing '.',
        /// and parses with the invariant culture. Example: "12.5+3" gives value 12.5 and length 4,
        /// while "7.x" gives 7 and length 1. Input that is empty or does not start with a numeric
        /// character returns false with length 0. Text that float.Parse rejects, such as "1.2.3",
        /// returns false with value 0, but length is still set to the scanned count.
        /// </summary>
        public static bool ParseFirstValue(string input, out float value, out int length)
        {
            if ((string.IsNullOrEmpty(input)) || (!Char.IsNumber(input[0])))
            {
                value = 0.0f;
                length = 0;
                return false;
            }

            int l = input.Length;
            length = 1; // At least 1 digit due to the above check

            while (length < l)
            {
                char c = input[length];
                if (!Char.IsNumber(c) && c != DecimalPoint)
                    break;

                length++;
            }

            if (length > 1 && input[length - 1] == DecimalPoint) length--;

            string val = input.Substring(0, length);
            try
            {
                value = float.Parse(val, System.Globalization.CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception) { }

            value = 0;

            return false;
        }
    }
}
