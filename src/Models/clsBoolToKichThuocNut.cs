/*
 * Value converter that turns a bound bool into a size, giving 80 for true and 0 for false.
 */
using FacebookLivePrinter.Models;
using System;
using System.Globalization;
namespace FacebookLivePrinter.Models
{
    class clsBoolToKichThuocNut : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing without a check means a null value throws NullReferenceException and a
            // non-bool value throws InvalidCastException.
            if ((bool)value)
                return 80;
            else
                return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "White";
        }
    }
}
