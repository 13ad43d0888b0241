using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace De.Lantavo.Client.XamlTools.ViewHelpers
{
    /// <summary>
    /// A list box that selects all or no items on request and sizes itself by lines: at least
    /// MinLineCount lines high, at most VisibleLineCount lines before it scrolls. With a
    /// SelectedItemsSource its selection and that list are kept in step.
    /// </summary>
    public class LantavoObservableListBox : ListBox
    {
        public static readonly DependencyProperty SetIsFocusedWhenKeyboardFocusWithinChangedProperty =
            DependencyProperty.Register( nameof( SetIsFocusedWhenKeyboardFocusWithinChanged ), typeof( bool ), typeof( LantavoObservableListBox ) );

        public static readonly DependencyProperty MinLineCountProperty =
            DependencyProperty.Register( nameof( MinLineCount ), typeof( int ), typeof( LantavoObservableListBox ), new FrameworkPropertyMetadata( 0, FrameworkPropertyMetadataOptions.AffectsMeasure ) );

        public static readonly DependencyProperty VisibleLineCountProperty =
            DependencyProperty.Register( nameof( VisibleLineCount ), typeof( int ), typeof( LantavoObservableListBox ), new FrameworkPropertyMetadata( 0, FrameworkPropertyMetadataOptions.AffectsMeasure ) );

        public static readonly DependencyProperty SelectedItemsSourceProperty =
            DependencyProperty.Register( nameof( SelectedItemsSource ), typeof( IList ), typeof( LantavoObservableListBox ), new PropertyMetadata( null, ( d, e ) => ( (LantavoObservableListBox)d ).OnSelectedItemsSourceChanged( e.OldValue, e.NewValue ) ) );

        private bool _selectingFromSource;

        /// <summary>
        /// The list of the selected items: the items whose SelectedValuePath value equals that of an
        /// element are selected; selecting an item adds it, unselecting removes the equal elements.
        /// </summary>
        public IList SelectedItemsSource
        {
            get => (IList)GetValue( SelectedItemsSourceProperty );
            set => SetValue( SelectedItemsSourceProperty, value );
        }

        /// <summary>
        /// When set, the list box takes the focus as soon as the keyboard focus enters it
        /// anywhere but on one of its items.
        /// </summary>
        public bool SetIsFocusedWhenKeyboardFocusWithinChanged
        {
            get => (bool)GetValue( SetIsFocusedWhenKeyboardFocusWithinChangedProperty );
            set => SetValue( SetIsFocusedWhenKeyboardFocusWithinChangedProperty, value );
        }

        public int MinLineCount
        {
            get => (int)GetValue( MinLineCountProperty );
            set => SetValue( MinLineCountProperty, value );
        }

        public int VisibleLineCount
        {
            get => (int)GetValue( VisibleLineCountProperty );
            set => SetValue( VisibleLineCountProperty, value );
        }

        /// <summary>
        /// Selects every item; a single-selection list box selects its first item.
        /// </summary>
        public void SelectAllItems()
        {
            if( SelectionMode == SelectionMode.Single )
            {
                SelectedIndex = Items.Count > 0 ? 0 : -1;
            }
            else
            {
                SelectAll();
            }
        }

        public void SelectNoItems()
        {
            UnselectAll();
        }

        protected override void OnSelectionChanged( SelectionChangedEventArgs e )
        {
            base.OnSelectionChanged( e );

            var source = SelectedItemsSource;
            if( _selectingFromSource || source == null )
            {
                return;
            }

            _selectingFromSource = true;
            foreach( var item in e.RemovedItems )
            {
                foreach( var element in source.Cast<object>().Where( x => IsSameValue( x, item ) ).ToList() )
                {
                    source.Remove( element );
                }
            }
            foreach( var item in e.AddedItems )
            {
                if( !source.Cast<object>().Any( x => IsSameValue( x, item ) ) )
                {
                    source.Add( item );
                }
            }
            _selectingFromSource = false;
        }

        /// <summary>
        /// Items that leave the list are unselected without leaving SelectedItemsSource.
        /// </summary>
        protected override void OnItemsChanged( NotifyCollectionChangedEventArgs e )
        {
            var selectingFromSource = _selectingFromSource;
            _selectingFromSource = true;
            base.OnItemsChanged( e );
            _selectingFromSource = selectingFromSource;
            SelectFromSource();
        }

        protected override void OnIsKeyboardFocusWithinChanged( DependencyPropertyChangedEventArgs e )
        {
            base.OnIsKeyboardFocusWithinChanged( e );

            if( SetIsFocusedWhenKeyboardFocusWithinChanged && (bool)e.NewValue && !IsKeyboardFocused && Keyboard.FocusedElement is not ListBoxItem )
            {
                Focus();
            }
        }

        private void OnSelectedItemsSourceChanged( object oldSource, object newSource )
        {
            if( oldSource is INotifyCollectionChanged oldList )
            {
                oldList.CollectionChanged -= SelectedItemsSource_CollectionChanged;
            }
            if( newSource is INotifyCollectionChanged newList )
            {
                newList.CollectionChanged += SelectedItemsSource_CollectionChanged;
            }
            SelectFromSource();
        }

        private void SelectedItemsSource_CollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
        {
            SelectFromSource();
        }

        /// <summary>
        /// Selects the items that SelectedItemsSource holds and no others.
        /// </summary>
        private void SelectFromSource()
        {
            var source = SelectedItemsSource;
            if( _selectingFromSource || source == null || SelectionMode == SelectionMode.Single )
            {
                return;
            }

            _selectingFromSource = true;
            SetSelectedItems( Items.Cast<object>().Where( item => source.Cast<object>().Any( x => IsSameValue( x, item ) ) ).ToList() );
            _selectingFromSource = false;
        }

        /// <summary>
        /// Compares the values of the property SelectedValuePath names, or the objects themselves
        /// without a path.
        /// </summary>
        private bool IsSameValue( object a, object b )
        {
            return string.IsNullOrEmpty( SelectedValuePath )
                ? Equals( a, b )
                : Equals( a?.GetType().GetProperty( SelectedValuePath )?.GetValue( a ), b?.GetType().GetProperty( SelectedValuePath )?.GetValue( b ) );
        }

        protected override Size MeasureOverride( Size constraint )
        {
            var size = base.MeasureOverride( constraint );

            if( Items.Count > 0 && ItemContainerGenerator.ContainerFromIndex( 0 ) is FrameworkElement first && first.DesiredSize.Height > 0 )
            {
                var lineHeight = first.DesiredSize.Height;
                var frame = BorderThickness.Top + BorderThickness.Bottom + Padding.Top + Padding.Bottom;
                var minHeight = MinLineCount > 0 ? MinLineCount * lineHeight + frame : 0;
                var maxHeight = VisibleLineCount > 0 ? VisibleLineCount * lineHeight + frame : double.PositiveInfinity;

                if( MinHeight != minHeight || MaxHeight != maxHeight )
                {
                    MinHeight = minHeight;
                    MaxHeight = maxHeight;
                }
            }

            return size;
        }
    }
}
