using System;
using System.Globalization;
using System.Windows.Data;

namespace De.Lantavo.Client.Common.Converter
{
    /// <summary>
    /// True when the bound value is the very object given as converter parameter, or, as a
    /// multi-value converter, when all values are the same object.
    /// </summary>
    public class ReferenceEqualityConverter : IValueConverter, IMultiValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            return ReferenceEquals( value, parameter );
        }

        public object Convert( object[] values, Type targetType, object parameter, CultureInfo culture )
        {
            return Array.TrueForAll( values, x => ReferenceEquals( x, values[0] ) );
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            return Binding.DoNothing;
        }

        public object[] ConvertBack( object value, Type[] targetTypes, object parameter, CultureInfo culture )
        {
            return null;
        }
    }
}
