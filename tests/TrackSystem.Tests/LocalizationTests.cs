/*
 * Tests how the shared localization layer handles missing resource keys, how a culture key picked
 * in a view maps back to its display pair, and when changing the process-wide culture raises a
 * change notification. xUnit disposes each test's instance afterwards, so every test ends with the
 * culture set back to "en".
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using Xunit;

namespace De.Lantavo.TrackSystem.Tests
{
    /// <summary>
    /// Switches the global culture; other tests that depend on it join this collection.
    /// </summary>
    [Collection( "Localization" )]
    public class LocalizationTests : IDisposable
    {
        /// <summary>
        /// Read fresh on each use, so it always reflects the most recent SetCurrentCulture call.
        /// </summary>
        private static CultureInfo Culture => LantavoLocalization.CurrentCulture.Culture;

        public void Dispose()
        {
            // Passing false resets to English without forcing a notification when the culture is
            // already English.
            LantavoLocalization.SetCurrentCulture( "en", false );
        }

        [Fact]
        public void MissingKeys_YieldKeyOrDisplayName()
        {
            Assert.Equal( "No.Such.Key", Culture.GetLocalizedStringForKey( "No.Such.Key" ) );
            // A key found in the resources wins over the given display name: under English,
            // "_EditorString_Roles" resolves to "Roles".
            Assert.Equal( "Roles", Culture.GetLocalizedStringOrDisplayName( "_EditorString_Roles", "Shown" ) );
            Assert.Equal( "Shown", Culture.GetLocalizedStringOrDisplayName( "No.Such.Key", "Shown" ) );
            // A null key falls back to the display name instead of failing.
            Assert.Equal( "Shown", Culture.GetLocalizedStringOrDisplayName( null, "Shown" ) );
        }

        [Fact]
        public void SelectedCulture_SwitchesByTheKeyTheViewHandsBack()
        {
            var preference = new LantavoCulturePreference();
            // Only the key is set, as a view hands it back; the getter must fill in the culture's
            // display name.
            preference.SelectedCulture = new KeyValuePair<string, string>( "de-DE", null );
            Assert.Equal( new KeyValuePair<string, string>( "de-DE", "Deutsch" ), preference.SelectedCulture );
        }

        [Fact]
        public void SetCurrentCulture_RaisesOnChangeOrWhenForced()
        {
            var raised = new List<string>();
            EventHandler<System.ComponentModel.PropertyChangedEventArgs> handler = ( s, e ) => raised.Add( e.PropertyName );
            // Starting from English makes the first switch below a real change.
            LantavoLocalization.SetCurrentCulture( "en", false );
            LantavoLocalization.StaticPropertyChanged += handler;
            try
            {
                // True means the culture changed; "de-AT" ends up with language "de".
                Assert.True( LantavoLocalization.SetCurrentCulture( "de-AT", false ) );
                Assert.Equal( "de", Culture.TwoLetterISOLanguageName );
                // "de" has the same language as the current culture, so this counts as no change,
                // returns false and raises nothing; hence only one event so far.
                Assert.False( LantavoLocalization.SetCurrentCulture( "de", false ) );
                Assert.Single( raised );
                // Forcing raises the notification even though nothing changed.
                LantavoLocalization.SetCurrentCulture( "de", true );
                // An unknown name still reports a change, because it falls back to English.
                Assert.True( LantavoLocalization.SetCurrentCulture( "xx-unknown", false ) );
                Assert.Equal( "en", Culture.TwoLetterISOLanguageName );
                // Three events in total: the switch to "de-AT", the forced call and the fallback.
                Assert.Equal( new[] { "CurrentCulture", "CurrentCulture", "CurrentCulture" }, raised );
            }
            finally
            {
                // The event is static and would outlive the test if the handler stayed attached.
                LantavoLocalization.StaticPropertyChanged -= handler;
            }
        }
    }
}
