/*
 * Parses a number that uses either '.' or ',' as its decimal separator by reading the whole and
 * fraction parts as separate integers. ret is written only when a part parses.
 */
using System;

namespace MagnuM
{
    public class ValueConverter
    {
        public ValueConverter()
        {
        }

        public static bool TryConvertStringToDouble(string value, ref double ret)
        {
            double d = 0;
            bool res = false;
            if (!string.IsNullOrEmpty(value))
            {
                string[] parts = value.Split(new char[] { '.', ',' }, StringSplitOptions.None);
                if (parts.Length > 0)
                {
                    int i = 0;
                    // The result counts as a success if either part parses. An integer part that
                    // does not parse counts as 0, so ".5" gives 0.5.
                    if (int.TryParse(parts[0], out i)) res = true;
                    d += i;
                    i = 0;
                    if (parts.Length > 1 && int.TryParse(parts[1], out i))
                    {
                        // Example: for "-3,25", d=-3 and i=25, and the fraction takes the sign of
                        // the whole part, giving -25/10^2 = -0.25 and d = -3.25.
                        d += (parts[0].TrimStart().StartsWith("-") ? -i : i) / Math.Pow(10, parts[1].Length);
                        res = true;
                    }
                }
            }
            if (res)
            {
                ret = d;
            }
            return res;
        }
    }
}
