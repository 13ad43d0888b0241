using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Client.Common.Converter
{
    /// <summary>
    /// A collection of enum values → pairs of value (Key) and its text in the current culture
    /// (Value); other items keep their text. A single enum value → its text. Not convertible back.
    /// </summary>
    public class LantavoLocalizedEnumCollectionUpdateConverter : IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            if( value is Enum single )
            {
                return LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForEnum( single, LantavoLocalizationPurpose.Display, LantavoLocalizationContext.None );
            }
            if( value is not IEnumerable items || value is string )
            {
                return value;
            }

            var current = LantavoLocalization.CurrentCulture.Culture;

            return items.Cast<object>()
                .Select( x => new KeyValuePair<object, string>( x, x is Enum e ? current.GetLocalizedStringForEnum( e, LantavoLocalizationPurpose.Display, LantavoLocalizationContext.None ) : x?.ToString() ) )
                .ToList();
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            return Binding.DoNothing;
        }
    }
}
