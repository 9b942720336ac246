/*
 * Supplies the value converters that bindings use to turn texts, flags and numbers into colours,
 * texts and true/false values. All except clsStringToColor throw NotSupportedException when asked
 * to convert back; clsStringToColor returns a hex text. The two pair converters share Chon, which
 * splits the binding parameter on ';' and picks one part.
 */
using System.Globalization;

namespace FacebookLivePrinter.Models
{
    /// <summary>A colour text ("#RRGGBB", "#AARRGGBB" or a colour name) to a Color; empty or invalid gives Transparent.</summary>
    public class clsStringToColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is string s && Color.TryParse(s, out var color) ? color : Colors.Transparent;

        /// <summary>
        /// Any value that is not a Color gives null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => (value as Color)?.ToArgbHex();
    }

    /// <summary>True when the text has something in it.</summary>
    public class clsStringNotNullOrEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => !string.IsNullOrEmpty(value?.ToString());

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    /// <summary>The parameter "A;B" holds the value for true (A) and for false (B).</summary>
    public abstract class clsBoolToPairConverter : IValueConverter
    {
        protected static string Chon(object value, object parameter)
        {
            // A null parameter becomes ";", which gives two empty parts.
            var hai = (parameter?.ToString() ?? ";").Split(';');
            // Only a boxed true picks the first part; false, null or any non-bool value picks the
            // second. Example: parameter "Red;Gray" gives "Red" for true and "Gray" otherwise. A
            // parameter without ';' gives "" for anything but true.
            return value is true ? hai[0] : hai.ElementAtOrDefault(1) ?? "";
        }

        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    public class clsBoolToColorConverter : clsBoolToPairConverter
    {
        /// <summary>
        /// If the chosen text is empty or not a colour, the result is Black, not the Transparent
        /// that clsStringToColor gives.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => Color.TryParse(Chon(value, parameter), out var color) ? color : Colors.Black;
    }

    public class clsBoolToStringConverter : clsBoolToPairConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => Chon(value, parameter);
    }

    /// <summary>True for a number other than zero (used for IsVisible).</summary>
    public class clsNonZeroToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// The value is read as a double in the invariant culture, so a numeric text must use '.'
        /// as its decimal sign. Both 0 and "0" give false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value != null && System.Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    /// <summary>True when the value is set.</summary>
    public class clsNullValueToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value != null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    /// <summary>Green for a positive amount, red for a negative one, gray for zero.</summary>
    public class clsNumberToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null counts as zero. So null and 0 give Gray, 5 gives Green and -3 gives Red.
            double so = value == null ? 0 : System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            return so > 0 ? Colors.Green : so < 0 ? Colors.Red : Colors.Gray;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    /// <summary>
    /// True only above zero; zero, negative numbers and null give false.
    /// </summary>
    public class clsNumberGreaterThanZeroConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value != null && System.Convert.ToDouble(value, CultureInfo.InvariantCulture) > 0;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
