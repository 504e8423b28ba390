using System.Globalization;
using System.Windows;

namespace TwainDriverSettings.Utilities
{
    public static class LanguageUtilities
    {
        /// <summary>
        /// The flow direction of the current UI language, as the FlowDirection name.
        /// </summary>
        public static string ReturnFlow()
        {
            return (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight).ToString();
        }
    }
}
