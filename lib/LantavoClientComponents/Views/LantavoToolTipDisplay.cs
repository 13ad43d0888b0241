using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace De.Lantavo.Client.Common.Views
{
    /// <summary>
    /// A warning sign, shown while the editor entry of the cell (DataContext.DataItem) is not
    /// valid; its tool tip lists the invalid properties.
    /// </summary>
    public class LantavoToolTipDisplay : ContentControl, IValueConverter
    {
        public LantavoToolTipDisplay()
        {
            Content = "!";
            FontWeight = FontWeights.Bold;
            Focusable = false;
            HorizontalAlignment = HorizontalAlignment.Center;
            SetBinding( ToolTipProperty, new Binding( "DataItem.InvalidProperties" ) { Converter = this } );
            SetBinding( VisibilityProperty, new Binding( "DataItem.IsValid" ) { Converter = this, FallbackValue = Visibility.Collapsed } );
        }

        object IValueConverter.Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            return value is bool isValid
                ? ( isValid ? Visibility.Collapsed : Visibility.Visible )
                : ( value is IEnumerable<string> properties ? string.Join( Environment.NewLine, properties ) : null );
        }

        object IValueConverter.ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            return Binding.DoNothing;
        }
    }
}
