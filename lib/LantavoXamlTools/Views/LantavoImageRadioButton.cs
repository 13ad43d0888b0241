using System.Windows;
using System.Windows.Controls;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// A radio button that shows the image of ImageUri left of its content.
    /// </summary>
    public class LantavoImageRadioButton : RadioButton
    {
        public static readonly DependencyProperty ImageUriProperty =
            DependencyProperty.Register( nameof( ImageUri ), typeof( string ), typeof( LantavoImageRadioButton ), new PropertyMetadata( null, ( d, e ) => LantavoImageContent.SetImage( d, (string)e.NewValue ) ) );

        public LantavoImageRadioButton()
        {
            ContentTemplate = LantavoImageContent.Template;
        }

        public string ImageUri
        {
            get => (string)GetValue( ImageUriProperty );
            set => SetValue( ImageUriProperty, value );
        }
    }
}
