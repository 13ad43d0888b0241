/*
 * A button whose dependency properties serve bindings. ConnectRequest holds any object, and this
 * class only stores it. LeftMargin rewrites only the left part of Margin. Each new State value is
 * turned into a tool tip text, localized by the culture current at that moment.
 */
using System.Windows;
using System.Windows.Controls;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// The button that starts a connection test of the setting in ConnectRequest; LeftMargin is
    /// its distance to the left neighbour. State is the test result, shown as the tool tip.
    /// </summary>
    public class LantavoConnectionTestButton : Button
    {
        /// <summary>
        /// Typed as object, so a request of any type can be bound here.
        /// </summary>
        public static readonly DependencyProperty ConnectRequestProperty =
            DependencyProperty.Register( nameof( ConnectRequest ), typeof( object ), typeof( LantavoConnectionTestButton ) );

        public static readonly DependencyProperty LeftMarginProperty =
            DependencyProperty.Register( nameof( LeftMargin ), typeof( double ), typeof( LantavoConnectionTestButton ), new PropertyMetadata( 0.0, OnLeftMarginChanged ) );

        /// <summary>
        /// Unknown is the default and raises no change callback. The tool tip is therefore set only
        /// once State takes another value.
        /// </summary>
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register( nameof( State ), typeof( LantavoConnectionTestState ), typeof( LantavoConnectionTestButton ), new PropertyMetadata( LantavoConnectionTestState.Unknown,
                ( d, e ) => ( (LantavoConnectionTestButton)d ).ToolTip = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForEnum( (LantavoConnectionTestState)e.NewValue, LantavoLocalizationPurpose.Display, LantavoLocalizationContext.None ) ) );

        public object ConnectRequest
        {
            get => GetValue( ConnectRequestProperty );
            set => SetValue( ConnectRequestProperty, value );
        }

        public double LeftMargin
        {
            get => (double)GetValue( LeftMarginProperty );
            set => SetValue( LeftMarginProperty, value );
        }

        public LantavoConnectionTestState State
        {
            get => (LantavoConnectionTestState)GetValue( StateProperty );
            set => SetValue( StateProperty, value );
        }

        /// <summary>
        /// Top, right and bottom are copied from the current Margin: Margin 2,4,6,8 with LeftMargin
        /// 10 becomes 10,4,6,8. A Margin set in full later replaces the left value as well.
        /// </summary>
        private static void OnLeftMarginChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            var button = (LantavoConnectionTestButton)d;
            var margin = button.Margin;
            button.Margin = new Thickness( (double)e.NewValue, margin.Top, margin.Right, margin.Bottom );
        }
    }
}
