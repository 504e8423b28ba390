/*
 * Converts between "1"/"0" flag strings and booleans for WPF bindings, sending each direction
 * through a string-to-string helper.
 */
using System.Globalization;
using System.Windows.Data;

namespace TwainDriverSettings.Converters
{
    public class BooleanConverter : IValueConverter
    {
        // Binds a "1"/"0" flag to a check box.
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => ConvertIntStringtoBoolString(value as string) == "True";

        /// <summary>
        /// A boxed bool's ToString gives "True" or "False", so true becomes "1", while false, null
        /// or any other value becomes "0".
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => ConvertBoolStringtoIntString(value?.ToString());

        public string ConvertBoolStringtoIntString(string value)
        {
            switch (value)
            {
                case "True":
                    return 1.ToString();
                case "False":
                    return 0.ToString();
                default:
                    return 0.ToString();
            }
        }

        /// <summary>
        /// Only "1" yields "True"; "0", "2", null and any other text yield "False". Convert casts
        /// with as, so a non-string value such as a boxed int also reads as false.
        /// </summary>
        public string ConvertIntStringtoBoolString(string value)
        {
            switch (value)
            {
                case "1":
                    return "True";
                case "2":
                    return "False";
                default:
                    return "False";
            }
        }
    }
}
