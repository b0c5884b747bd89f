/*
 * Lazily clones the current culture's number format once and forces comma grouping in threes, so
 * 1234567 formatted with "N0" gives 1,234,567; later culture changes aren't picked up.
 */
using System.Globalization;

namespace Core.ToolKits
{
    public abstract class NumberFormat
    {
        private static NumberFormatInfo _numberFormat;

        public static NumberFormatInfo GetNumberFormat()
        {
            if (_numberFormat != null) return _numberFormat;
            _numberFormat = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
            _numberFormat.NumberGroupSeparator = ",";
            _numberFormat.NumberGroupSizes = new int[] { 3 };
            return _numberFormat;
        }
    }
}
