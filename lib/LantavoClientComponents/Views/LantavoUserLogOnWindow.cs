using System.Windows;
using System.Windows.Data;
using De.Lantavo.Client.XamlTools.Views;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Client.Common.Views
{
    /// <summary>
    /// The log-on window: a LantavoLogOnControl over the LogOn of the
    /// LantavoUserLogOnWindowViewModel that the application resource "Locator" offers as
    /// UserLogOnWindowViewModel. It closes when the log-on succeeds.
    /// </summary>
    public class LantavoUserLogOnWindow : LantavoWindow
    {
        public LantavoUserLogOnWindow()
        {
            Title = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey( "_Control_LogOn" );
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            SetBinding( DataContextProperty, LantavoLocatorBinding.Create( "UserLogOnWindowViewModel" ) );

            var logOnControl = new LantavoLogOnControl();
            logOnControl.SetBinding( DataContextProperty, new Binding( "LogOn" ) );
            Content = logOnControl;
        }
    }

    /// <summary>
    /// Bindings to a view model of the locator held by the application resource "Locator".
    /// </summary>
    internal static class LantavoLocatorBinding
    {
        public const string LocatorResourceKey = "Locator";

        public static Binding Create( string path )
        {
            return new Binding( path ) { Source = Application.Current?.TryFindResource( LocatorResourceKey ) };
        }
    }
}
