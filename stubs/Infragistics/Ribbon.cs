// Stands in for the third-party ribbon: a tab control whose first tab holds the application menu.
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

namespace Infragistics.Windows.Ribbon
{
    /// <summary>
    /// The ribbon: its Tabs are the items of a tab control; the application menu comes first.
    /// </summary>
    public class XamRibbon : TabControl
    {
        private ApplicationMenu2010 _applicationMenu2010;

        public ItemCollection Tabs => Items;

        public ApplicationMenu2010 ApplicationMenu2010
        {
            get => _applicationMenu2010;
            set
            {
                _applicationMenu2010 = value;
                Items.Insert( 0, new TabItem { Header = "File", Content = value } );
            }
        }

        /// <summary>
        /// Opens on the first ribbon tab rather than on the application menu.
        /// </summary>
        protected override void OnInitialized( System.EventArgs e )
        {
            base.OnInitialized( e );
            if( _applicationMenu2010 != null && Items.Count > 1 )
                SelectedIndex = 1;
        }

        protected override void OnItemsChanged( NotifyCollectionChangedEventArgs e )
        {
            base.OnItemsChanged( e );
            foreach( var tab in e.NewItems?.OfType<UIElement>() ?? Enumerable.Empty<UIElement>() )
                tab.IsVisibleChanged += ( s, a ) => SelectVisibleTab();
        }

        /// <summary>
        /// A ribbon selects a visible tab: when none is selected or the selected one collapses, the
        /// first visible ribbon tab.
        /// </summary>
        private void SelectVisibleTab()
        {
            if( SelectedItem is UIElement { Visibility: Visibility.Visible } )
                return;
            SelectedItem = Items.OfType<RibbonTabItem>().FirstOrDefault( t => t.Visibility == Visibility.Visible );
        }
    }

    /// <summary>
    /// The application menu: its items are tabs down the left side.
    /// </summary>
    public class ApplicationMenu2010 : TabControl
    {
        public ApplicationMenu2010()
        {
            TabStripPlacement = Dock.Left;
        }
    }

    /// <summary>
    /// An application menu entry; its Content is shown when it is chosen, and a click raises Click.
    /// </summary>
    public class ApplicationMenu2010Item : TabItem
    {
        public static readonly RoutedEvent ClickEvent = ButtonBase.ClickEvent.AddOwner( typeof( ApplicationMenu2010Item ) );

        public event RoutedEventHandler Click
        {
            add => AddHandler( ClickEvent, value );
            remove => RemoveHandler( ClickEvent, value );
        }

        protected override void OnMouseLeftButtonUp( MouseButtonEventArgs e )
        {
            base.OnMouseLeftButtonUp( e );
            RaiseEvent( new RoutedEventArgs( ClickEvent, this ) );
        }
    }

    /// <summary>
    /// A ribbon tab: its Groups stand side by side.
    /// </summary>
    [ContentProperty( nameof( Groups ) )]
    public class RibbonTabItem : TabItem
    {
        public RibbonTabItem()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            Groups = panel.Children;
            Content = panel;
        }

        public UIElementCollection Groups { get; }
    }

    /// <summary>
    /// A group of ribbon tools with its Caption as header.
    /// </summary>
    public class RibbonGroup : GroupBox
    {
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register( nameof( Caption ), typeof( object ), typeof( RibbonGroup ),
            new PropertyMetadata( null, ( d, e ) => ( (RibbonGroup)d ).Header = e.NewValue ) );

        public object Caption
        {
            get => GetValue( CaptionProperty );
            set => SetValue( CaptionProperty, value );
        }
    }

    /// <summary>
    /// A ribbon button showing its Caption.
    /// </summary>
    public class ButtonTool : Button
    {
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register( nameof( Caption ), typeof( object ), typeof( ButtonTool ),
            new PropertyMetadata( null, ( d, e ) => ( (ButtonTool)d ).Content = e.NewValue ) );

        public object Caption
        {
            get => GetValue( CaptionProperty );
            set => SetValue( CaptionProperty, value );
        }
    }
}
