using System.Windows;
using System.Windows.Controls.Primitives;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// A toggle button with an image (ImageDisabledUri while disabled, if given, else
    /// ImageNormalUri) and a tool tip that follows the checked state.
    /// </summary>
    public class LantavoImageToggleButton : ToggleButton
    {
        public static readonly DependencyProperty ImageNormalUriProperty =
            DependencyProperty.Register( nameof( ImageNormalUri ), typeof( string ), typeof( LantavoImageToggleButton ), new PropertyMetadata( null, Update ) );

        public static readonly DependencyProperty ImageDisabledUriProperty =
            DependencyProperty.Register( nameof( ImageDisabledUri ), typeof( string ), typeof( LantavoImageToggleButton ), new PropertyMetadata( null, Update ) );

        public static readonly DependencyProperty CheckedToolTipProperty =
            DependencyProperty.Register( nameof( CheckedToolTip ), typeof( object ), typeof( LantavoImageToggleButton ), new PropertyMetadata( null, Update ) );

        public static readonly DependencyProperty UncheckedToolTipProperty =
            DependencyProperty.Register( nameof( UncheckedToolTip ), typeof( object ), typeof( LantavoImageToggleButton ), new PropertyMetadata( null, Update ) );

        public LantavoImageToggleButton()
        {
            ContentTemplate = LantavoImageContent.Template;
            IsEnabledChanged += ( s, e ) => Update( this, e );
        }

        public string ImageNormalUri
        {
            get => (string)GetValue( ImageNormalUriProperty );
            set => SetValue( ImageNormalUriProperty, value );
        }

        public string ImageDisabledUri
        {
            get => (string)GetValue( ImageDisabledUriProperty );
            set => SetValue( ImageDisabledUriProperty, value );
        }

        public object CheckedToolTip
        {
            get => GetValue( CheckedToolTipProperty );
            set => SetValue( CheckedToolTipProperty, value );
        }

        public object UncheckedToolTip
        {
            get => GetValue( UncheckedToolTipProperty );
            set => SetValue( UncheckedToolTipProperty, value );
        }

        protected override void OnChecked( RoutedEventArgs e )
        {
            base.OnChecked( e );
            Update( this, default );
        }

        protected override void OnUnchecked( RoutedEventArgs e )
        {
            base.OnUnchecked( e );
            Update( this, default );
        }

        private static void Update( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            var button = (LantavoImageToggleButton)d;
            var uri = !button.IsEnabled && !string.IsNullOrEmpty( button.ImageDisabledUri ) ? button.ImageDisabledUri : button.ImageNormalUri;

            LantavoImageContent.SetImage( button, uri );
            button.ToolTip = button.IsChecked == true ? button.CheckedToolTip : button.UncheckedToolTip;
        }
    }
}
