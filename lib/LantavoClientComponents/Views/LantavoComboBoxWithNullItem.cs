using System.Collections;
using System.Windows.Controls;
using System.Windows.Data;

namespace De.Lantavo.Client.Common.Views
{
    /// <summary>
    /// A combo box whose list starts with an empty entry; choosing it selects null. The bound
    /// ItemsSource stays bound.
    /// </summary>
    public class LantavoComboBoxWithNullItem : ComboBox
    {
        private readonly ComboBoxItem _nullItem = new ComboBoxItem { Content = string.Empty };

        protected override void OnItemsSourceChanged( IEnumerable oldValue, IEnumerable newValue )
        {
            base.OnItemsSourceChanged( oldValue, newValue );

            if( newValue != null && newValue is not CompositeCollection )
            {
                SetCurrentValue( ItemsSourceProperty, new CompositeCollection { _nullItem, new CollectionContainer { Collection = newValue } } );
            }
        }

        protected override void OnSelectionChanged( SelectionChangedEventArgs e )
        {
            if( SelectedItem == _nullItem )
            {
                SetCurrentValue( SelectedItemProperty, null );
                return;
            }

            base.OnSelectionChanged( e );
        }
    }
}
