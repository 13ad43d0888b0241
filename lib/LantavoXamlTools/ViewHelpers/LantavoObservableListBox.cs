using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace De.Lantavo.Client.XamlTools.ViewHelpers
{
    /// <summary>
    /// A list box that selects all or no items on request and sizes itself by lines: at least
    /// MinLineCount lines high, at most VisibleLineCount lines before it scrolls.
    /// </summary>
    public class LantavoObservableListBox : ListBox
    {
        public static readonly DependencyProperty SetIsFocusedWhenKeyboardFocusWithinChangedProperty =
            DependencyProperty.Register( nameof( SetIsFocusedWhenKeyboardFocusWithinChanged ), typeof( bool ), typeof( LantavoObservableListBox ) );

        public static readonly DependencyProperty MinLineCountProperty =
            DependencyProperty.Register( nameof( MinLineCount ), typeof( int ), typeof( LantavoObservableListBox ), new FrameworkPropertyMetadata( 0, FrameworkPropertyMetadataOptions.AffectsMeasure ) );

        public static readonly DependencyProperty VisibleLineCountProperty =
            DependencyProperty.Register( nameof( VisibleLineCount ), typeof( int ), typeof( LantavoObservableListBox ), new FrameworkPropertyMetadata( 0, FrameworkPropertyMetadataOptions.AffectsMeasure ) );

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

        protected override void OnIsKeyboardFocusWithinChanged( DependencyPropertyChangedEventArgs e )
        {
            base.OnIsKeyboardFocusWithinChanged( e );

            if( SetIsFocusedWhenKeyboardFocusWithinChanged && (bool)e.NewValue && !IsKeyboardFocused && Keyboard.FocusedElement is not ListBoxItem )
            {
                Focus();
            }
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
