using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Client.XamlTools
{
    /// <summary>
    /// The current culture as a bindable source; it notifies when the culture changes.
    /// </summary>
    internal sealed class LantavoCultureSource : INotifyPropertyChanged
    {
        public static readonly LantavoCultureSource Instance = new LantavoCultureSource();

        private LantavoCultureSource()
        {
            LantavoLocalization.StaticPropertyChanged += ( s, e ) => PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( nameof( Culture ) ) );
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public CultureInfo Culture => LantavoLocalization.CurrentCulture.Culture;

        public static Binding CreateBinding()
        {
            return new Binding( nameof( Culture ) ) { Source = Instance, Mode = BindingMode.OneWay };
        }
    }

    /// <summary>
    /// {Localized Key}: the text of the key in the current culture; follows culture changes.
    /// </summary>
    [MarkupExtensionReturnType( typeof( string ) )]
    public class LocalizedExtension : MarkupExtension, IValueConverter
    {
        public LocalizedExtension()
        {
        }

        public LocalizedExtension( string key )
        {
            Key = key;
        }

        [ConstructorArgument( "key" )]
        public string Key { get; set; }

        /// <summary>
        /// Binds the property of an element built in code to the text of the key, as {Localized Key}
        /// does; returns the element.
        /// </summary>
        public static T Bind<T>( T target, DependencyProperty property, string key )
            where T : DependencyObject
        {
            var binding = LantavoCultureSource.CreateBinding();
            binding.Converter = new LocalizedExtension( key );
            BindingOperations.SetBinding( target, property, binding );
            return target;
        }

        public override object ProvideValue( IServiceProvider serviceProvider )
        {
            var target = serviceProvider?.GetService( typeof( IProvideValueTarget ) ) as IProvideValueTarget;

            // A binding where WPF can take one (dependency properties, also in templates, and
            // style setters); plain properties get the text of the moment.
            if( target?.TargetProperty is DependencyProperty || target?.TargetObject is SetterBase )
            {
                var binding = LantavoCultureSource.CreateBinding();
                binding.Converter = this;
                return binding.ProvideValue( serviceProvider );
            }

            return LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey( Key );
        }

        object IValueConverter.Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            return ( value as CultureInfo ?? LantavoLocalization.CurrentCulture.Culture ).GetLocalizedStringForKey( Key );
        }

        object IValueConverter.ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            return Binding.DoNothing;
        }
    }

    /// <summary>
    /// A binding to Path of the data context that is evaluated again when the culture changes.
    /// A plain list is then handed over as a new copy, so the items are shown again.
    /// </summary>
    [MarkupExtensionReturnType( typeof( object ) )]
    public class LantavoLocalizedBindingExtension : MarkupExtension, IMultiValueConverter
    {
        public LantavoLocalizedBindingExtension()
        {
        }

        public LantavoLocalizedBindingExtension( string path )
        {
            Path = path;
        }

        [ConstructorArgument( "path" )]
        public string Path { get; set; }

        public override object ProvideValue( IServiceProvider serviceProvider )
        {
            var multiBinding = new MultiBinding { Converter = this };
            multiBinding.Bindings.Add( new Binding( Path ) );
            multiBinding.Bindings.Add( LantavoCultureSource.CreateBinding() );
            return multiBinding.ProvideValue( serviceProvider );
        }

        object IMultiValueConverter.Convert( object[] values, Type targetType, object parameter, CultureInfo culture )
        {
            var value = values[0];

            return value is IEnumerable list && value is not string && value is not INotifyCollectionChanged
                ? list.Cast<object>().ToList()
                : value;
        }

        object[] IMultiValueConverter.ConvertBack( object value, Type[] targetTypes, object parameter, CultureInfo culture )
        {
            return new[] { value, Binding.DoNothing };
        }
    }

    /// <summary>
    /// KeyValuePair → its key; back: the key → a pair of that key (with the default value) when
    /// the source is a KeyValuePair, else the key itself.
    /// </summary>
    public class KeyValuePairToKeyConverter : IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            return IsKeyValuePair( value?.GetType() ) ? value.GetType().GetProperty( "Key" ).GetValue( value ) : value;
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            if( !IsKeyValuePair( targetType ) || value is null )
            {
                return value;
            }

            var valueType = targetType.GetGenericArguments()[1];
            return Activator.CreateInstance( targetType, value, valueType.IsValueType ? Activator.CreateInstance( valueType ) : null );
        }

        private static bool IsKeyValuePair( Type type )
        {
            return type is not null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof( KeyValuePair<,> );
        }
    }
}
