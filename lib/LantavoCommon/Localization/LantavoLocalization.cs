using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading;

namespace De.Lantavo.Common.Localization
{
    public enum LantavoLocalizationPurpose
    {
        Display
    }

    public enum LantavoLocalizationContext
    {
        None
    }

    /// <summary>
    /// A culture the program offers texts in.
    /// </summary>
    public class LantavoCultureItem
    {
        internal LantavoCultureItem( string name )
        {
            Culture = CultureInfo.GetCultureInfo( name );
        }

        public CultureInfo Culture { get; }
    }

    /// <summary>
    /// The current culture of the texts: English (default) or German.
    /// </summary>
    public static class LantavoLocalization
    {
        private static readonly LantavoCultureItem English = new LantavoCultureItem( "en-US" );
        private static readonly LantavoCultureItem German = new LantavoCultureItem( "de-DE" );
        private static readonly Dictionary<string, Dictionary<string, string>> Tables = new Dictionary<string, Dictionary<string, string>>
        {
            { "en", LoadTable( "Strings.en.txt" ) },
            { "de", LoadTable( "Strings.de.txt" ) }
        };

        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        public static LantavoCultureItem CurrentCulture { get; private set; } = English;

        internal static bool TraceMissingKeys { get; set; }

        /// <summary>
        /// Switches to German for "de" and its regional names, else to English, and sets the
        /// thread's UI culture. StaticPropertyChanged("CurrentCulture") is raised when the culture
        /// changes, or always when force is set. Returns whether the culture changed.
        /// </summary>
        public static bool SetCurrentCulture( string cultureName, bool force )
        {
            string language = ( cultureName ?? string.Empty ).Split( '-' )[0];
            LantavoCultureItem item = string.Equals( language, "de", StringComparison.OrdinalIgnoreCase ) ? German : English;
            bool changed = item != CurrentCulture;
            CurrentCulture = item;
            Thread.CurrentThread.CurrentUICulture = item.Culture;
            if( changed || force )
            {
                StaticPropertyChanged?.Invoke( null, new PropertyChangedEventArgs( nameof( CurrentCulture ) ) );
            }
            return changed;
        }

        internal static bool TryGetString( CultureInfo culture, string key, out string value )
        {
            value = null;
            return key != null
                && ( Tables.TryGetValue( culture.TwoLetterISOLanguageName, out Dictionary<string, string> table ) ? table : Tables["en"] ).TryGetValue( key, out value );
        }

        private static Dictionary<string, string> LoadTable( string name )
        {
            var table = new Dictionary<string, string>();
            using( var reader = new StreamReader( typeof( LantavoLocalization ).Assembly.GetManifestResourceStream( name ) ) )
            {
                string line;
                while( ( line = reader.ReadLine() ) != null )
                {
                    int separator = line.IndexOf( '=' );
                    if( separator > 0 && !line.StartsWith( "#" ) )
                    {
                        table[line.Substring( 0, separator )] = line.Substring( separator + 1 ).Replace( "\\n", "\n" );
                    }
                }
            }
            return table;
        }
    }

    /// <summary>
    /// Setup of the localization.
    /// </summary>
    public static class LantavoLocalizationTools
    {
        /// <summary>
        /// Lets the localization report missing keys through LantavoTracer.
        /// </summary>
        public static void DefineTracing()
        {
            LantavoLocalization.TraceMissingKeys = true;
        }
    }

    /// <summary>
    /// Text lookups in a culture; a missing key yields the key itself.
    /// </summary>
    public static class LantavoLocalizationExtensions
    {
        public static string GetLocalizedStringForKey( this CultureInfo culture, string key )
        {
            if( LantavoLocalization.TryGetString( culture, key, out string value ) )
            {
                return value;
            }
            if( LantavoLocalization.TraceMissingKeys )
            {
                LantavoTracer.TraceWarning( "Missing localization key '{0}' for culture '{1}'.", key, culture.Name );
            }
            return key;
        }

        public static string GetLocalizedStringForFormatKey( this CultureInfo culture, string key, params object[] args )
        {
            return LantavoTracer.Format( culture, culture.GetLocalizedStringForKey( key ), args );
        }

        /// <summary>
        /// The localized text when the key is given and known, else the display name.
        /// </summary>
        public static string GetLocalizedStringOrDisplayName( this CultureInfo culture, string localizationKey, string displayName )
        {
            return LantavoLocalization.TryGetString( culture, localizationKey, out string value ) ? value : displayName;
        }

        /// <summary>
        /// Looks up "EnumTypeName.Value".
        /// </summary>
        public static string GetLocalizedStringForEnum( this CultureInfo culture, Enum value, LantavoLocalizationPurpose purpose, LantavoLocalizationContext context )
        {
            return culture.GetLocalizedStringForKey( value.GetType().Name + "." + value );
        }
    }
}
