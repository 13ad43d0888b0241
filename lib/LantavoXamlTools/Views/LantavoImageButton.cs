using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// A button that shows the image of ImageUri (a pack URI) left of its content.
    /// </summary>
    public class LantavoImageButton : Button
    {
        public static readonly DependencyProperty ImageUriProperty =
            DependencyProperty.Register( nameof( ImageUri ), typeof( string ), typeof( LantavoImageButton ), new PropertyMetadata( null, ( d, e ) => LantavoImageContent.SetImage( d, (string)e.NewValue ) ) );

        public LantavoImageButton()
        {
            ContentTemplate = LantavoImageContent.Template;
        }

        public string ImageUri
        {
            get => (string)GetValue( ImageUriProperty );
            set => SetValue( ImageUriProperty, value );
        }
    }

    /// <summary>
    /// The content template of the image buttons: the image of the button, then the content.
    /// </summary>
    internal static class LantavoImageContent
    {
        /// <summary>
        /// The image shown; set by the buttons from their URIs.
        /// </summary>
        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.RegisterAttached( "Image", typeof( ImageSource ), typeof( LantavoImageContent ) );

        public static readonly DataTemplate Template = CreateTemplate();

        public static void SetImage( DependencyObject button, string uri )
        {
            button.SetValue( ImageProperty, Load( uri ) );
        }

        /// <summary>
        /// The image of a pack URI, or null when the URI is empty or names no image.
        /// </summary>
        public static ImageSource Load( string uri )
        {
            if( string.IsNullOrEmpty( uri ) )
            {
                return null;
            }

            try
            {
                return new BitmapImage( new Uri( uri, UriKind.RelativeOrAbsolute ) );
            }
            catch( Exception )
            {
                return null;
            }
        }

        private static DataTemplate CreateTemplate()
        {
            var panel = new FrameworkElementFactory( typeof( DockPanel ) );

            var image = new FrameworkElementFactory( typeof( Image ) );
            image.SetValue( DockPanel.DockProperty, Dock.Left );
            image.SetValue( Image.StretchProperty, Stretch.Uniform );
            image.SetBinding( Image.SourceProperty, new Binding { Path = new PropertyPath( ImageProperty ), RelativeSource = new RelativeSource( RelativeSourceMode.FindAncestor, typeof( ButtonBase ), 1 ) } );
            panel.AppendChild( image );

            var content = new FrameworkElementFactory( typeof( ContentPresenter ) );
            content.SetValue( ContentPresenter.ContentProperty, new Binding() );
            content.SetValue( FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center );
            panel.AppendChild( content );

            var template = new DataTemplate { VisualTree = panel };
            template.Seal();
            return template;
        }
    }
}
