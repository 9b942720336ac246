/*
 * Value converter that turns a bound bool into display text from mdlGlobals.DaNgonNgu, using the
 * "DaChon" entry for true and the "Chon" entry for false.
 */
using FacebookLivePrinter.Models;
using System.Globalization;
namespace FacebookLivePrinter.Models
{
    class clsBoolToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A missing key fails here as a dictionary lookup.
            if ((bool)value)
                return mdlGlobals.DaNgonNgu["DaChon"].ToString()!;
            else
                return mdlGlobals.DaNgonNgu["Chon"].ToString()!;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "White";
        }
    }
}
