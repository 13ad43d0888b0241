/*
 * Code-behind for the users management view: it puts a newly added grid record into edit mode,
 * blocks renaming of users who disallow it, and handles a roles popup containing a list box. The
 * constructor hooks the record collection of the first XamDataGrid found, and
 * Records_CollectionChanged picks the first editable visible cell of a new record and starts
 * editing it. Popup handlers keep the open popup in _currentPopUp so that leaving the control
 * closes it, and a popup for a user who may not change roles closes as soon as it opens.
 */
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewHelpers;
using De.Lantavo.Client.XamlTools.Views;
using De.Lantavo.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.SqlTypes;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;

namespace De.Lantavo.TrackSystem.Views
{
    public partial class LantavoUsersManagementView
    {
        /// <summary>
        /// Set in Popup_Opened and cleared in Popup_Closed; null means no popup is open.
        /// </summary>
        private Popup _currentPopUp = null;

        public LantavoUsersManagementView()
            : base()
        {
            this.InitializeComponent();
            // Only the first grid found is hooked; without a grid, new records are not put into
            // edit mode automatically.
            var grid = this.GetDescendants<XamDataGrid>(false).FirstOrDefault();
            if (grid != null)
            {
                grid.Records.CollectionChanged += Records_CollectionChanged;
            }
        }

        /// <summary>
        /// Walks up from the clicked element to its Popup, then down to the list box inside; a null
        /// result makes the callers do nothing.
        /// </summary>
        private static LantavoObservableListBox GetPopupListBoxFromSender(object sender)
        {
            if (!(sender is FrameworkElement senderFrameworkElement))
            {
                return null;
            }
            var popUp = senderFrameworkElement.GetAncestor<Popup>(true);
            if (popUp == null)
            {
                return null;
            }
            // The lambda passed here calls TraceThisCannotHappen with a message about more than
            // one list box in the popup.
            return popUp.GetDescendants<LantavoObservableListBox>(false).SingleOrFirstOrDefault(x => LantavoTracer.TraceThisCannotHappen("More than one {1} within {0}.", nameof(Popup), nameof(LantavoObservableListBox)));
        }

        private static void StartEditMode(IList collection)
        {
            var dataRecord = collection?.OfType<DataRecord>().SingleOnlyOrDefault();
            // Only a record whose data item is a new editor entry is edited; existing records are
            // left alone.
            if (dataRecord?.DataItem is ILantavoEditorEntry entry && entry.IsNew)
            {
                // Among editable visible cells the lowest column wins; cells with no position sort
                // last through int.MaxValue.
                var cell = dataRecord.Cells.Where(c => c.Field.AllowEditResolved && c.Field.VisibilityResolved == Visibility.Visible).OrderBy(c => c.Field.OverallCellPosition?.Column ?? int.MaxValue).FirstOrDefault();
                if (cell != null)
                {
                    cell.IsActive = true;
                    cell.DataPresenter?.ExecuteCommand(DataPresenterCommands.StartEditMode);
                }
            }
        }

        private void Records_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Reset:
                    // On Reset there are no NewItems, so the whole records collection (the sender)
                    // is examined instead.
                    StartEditMode(sender as IList);
                    break;
                case NotifyCollectionChangedAction.Add:
                    StartEditMode(e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    /* it is task of the XamDataGrid to set IsActive to some selectable cell */
                    break;
            }
        }

        private void SelectAllButton_Click(object sender, RoutedEventArgs e)
        {
            GetPopupListBoxFromSender(sender)?.SelectAllItems();
        }

        private void SelectNoneButton_Click(object sender, RoutedEventArgs e)
        {
            GetPopupListBoxFromSender(sender)?.SelectNoItems();
        }

        private void DisplayNameEditor_EditModeStarting(object sender, EditModeStartingEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            // Editing of the name cell is cancelled only when the user resolves and its
            // AllowRename is false; if the chain from sender to user fails, editing proceeds.
            var lantavoUser = (((sender as ValueEditor)?.DataContext as DataRecord)?.DataItem as LantavoUserEditorEntry)?.Item;
            if (lantavoUser != null && !lantavoUser.AllowRename)
            {
                e.Cancel = true;
            }
        }

        private void Popup_Opened(object sender, EventArgs e)
        {
            if (sender is Popup popUp)
            {
                _currentPopUp = popUp;
                // A user who may change roles gets focus on the selected item's container, else on
                // the first item's; any other case, including an unresolved user, closes the popup
                // at once.
                var lantavoUser = (popUp?.DataContext as LantavoUserEditorEntry)?.Item;
                if (lantavoUser != null && lantavoUser.AllowChangeRoles)
                {
                    var listBox = GetPopupListBoxFromSender(sender);
                    var firstItemContainer = listBox?.ItemContainerGenerator.ContainerFromIndex(0) as UIElement;
                    var containerToFocus = listBox?.ItemContainerGenerator.ContainerFromItem(listBox.SelectedItem) as UIElement ?? firstItemContainer;
                    if (containerToFocus == null)
                    {
                        // When no item container has been generated yet, nothing is focused and
                        // the popup stays open.
                        return;
                    }
                    containerToFocus.Focus();
                    return;
                }
                popUp.IsOpen = false;
            }
        }

        private void Popup_Closed(object sender, EventArgs e)
        {
            _currentPopUp = null;
        }

        private void Popup_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is Popup popUp)
            {
                // The popup closes as soon as the mouse leaves it.
                popUp.IsOpen = false;
            }
        }

        private void LantavoControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the whole control also closes the popup that is currently open.
            if (_currentPopUp != null)
            {
                _currentPopUp.IsOpen = false;
            }
        }
    }
}
