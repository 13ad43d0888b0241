using System;
using System.Globalization;
using System.Windows.Data;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Client.Common.Converter
{
    /// <summary>
    /// An enum value → its text in the current culture; other values stay. Not convertible back.
    /// </summary>
    public class LantavoLocalizedEnumCollectionUpdateConverter : IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            if( value is Enum single )
            {
                return LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForEnum( single, LantavoLocalizationPurpose.Display, LantavoLocalizationContext.None );
            }
            return value;
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            return Binding.DoNothing;
        }
    }
}
