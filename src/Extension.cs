/*
 * Checks that a value converts to the given type and lies within an optional lower and upper
 * bound. A failed check is reported by an exception.
 */
using System.Globalization;

namespace WpfApplication2
{
    public static class Extension
    {
        public static void Validate(this System.Type type, object value, params object[] args)
        {
            if (type == typeof(TypeChar8))
            {
                byte[] data;
                TypeChar8.ConvertToData(value.ToString(), out data);
                return;
            }

            var val = System.Convert.ChangeType(
                type == typeof(float) || type == typeof(double) 
                                ? value.ToString().Replace(',', '.')
                                : value,
                type,
                CultureInfo.InvariantCulture);

            var compareVal = val as System.IComparable;
            if (compareVal != null)
            {
                // args[0] is the lower and args[1] the upper bound, so at least two args are
                // required, and null skips a bound. For int with "300" and bounds 0 and 255, 300
                // is above 255 and OverflowException is thrown.
                if ((args[0] != null && compareVal.CompareTo(args[0]) < 0) ||
                    (args[1] != null && compareVal.CompareTo(args[1]) > 0))
                {
                    throw new System.OverflowException();
                }
            }
        }
    }
}
