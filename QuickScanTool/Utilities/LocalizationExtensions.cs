using QuickScanToolResources.Properties;
using System;
using System.Globalization;
using System.Windows.Data;

namespace QuickScanTool.Utilities
{
    public static class LocalizationExtensions
    {
        /// <summary>
        /// The display text of an enum value, kept in the resources as "Type_Value".
        /// </summary>
        public static string ToLocalizedString(this Enum value)
        {
            return Resource.ResourceManager.GetString(value.GetType().Name + "_" + value, Resource.Culture) ?? value.ToString();
        }
    }

    /// <summary>
    /// Shows an enum value by its display text.
    /// </summary>
    public class LocalizedEnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Enum e ? e.ToLocalizedString() : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
