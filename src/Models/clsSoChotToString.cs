/*
 * Value converter that shows a nullable int as text.
 */
using System;
using System.Globalization;
namespace FacebookLivePrinter.Models
{
    class clsSoChotToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // as int? yields null for a null or non-int input, so 5 gives "5" while null gives
            // "C".
            int? soChot = value as int?;
            if (!soChot.HasValue)
                return "C";
            return soChot.Value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "White";
        }
    }
}
