using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

using De.Lantavo.Common.Localization;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// The user's preferences shown in the preferences view.
    /// </summary>
    public class LantavoPreferences
    {
        public LantavoCulturePreference Culture { get; } = new LantavoCulturePreference();
    }

    /// <summary>
    /// The culture of the texts: the cultures offered (name → the language's own name, so the list
    /// stays the same in every culture) and the selected one, which follows LantavoLocalization.
    /// </summary>
    public class LantavoCulturePreference : INotifyPropertyChanged
    {
        private static readonly IList<KeyValuePair<string, string>> Cultures = new[] { "en-US", "de-DE" }
            .Select( n => new KeyValuePair<string, string>( n, CultureInfo.GetCultureInfo( n ).GetLocalizedStringForKey( "_LanguageName" ) ) ).ToList();

        public LantavoCulturePreference()
        {
            LantavoLocalization.StaticPropertyChanged += ( s, e ) => PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( nameof( SelectedCulture ) ) );
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IList<KeyValuePair<string, string>> AvailableCultures => Cultures;

        /// <summary>
        /// Setting it switches the culture by the key alone (the view hands back a pair of the key
        /// only), without forcing a notification.
        /// </summary>
        public KeyValuePair<string, string> SelectedCulture
        {
            get => AvailableCultures.First( c => c.Key == LantavoLocalization.CurrentCulture.Culture.Name );
            set
            {
                if( value.Key != null )
                {
                    LantavoLocalization.SetCurrentCulture( value.Key, false );
                }
            }
        }
    }
}
