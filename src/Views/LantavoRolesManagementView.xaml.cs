/*
 * Adds view behavior to the roles grid and its filter popups. When the grid gains a record, or is
 * reset, and that record is a new editor entry, the first visible editable cell becomes active and
 * enters edit mode. Display-name edits are cancelled for roles that do not allow renaming. The
 * popup that is open is kept in one field from Opened to Closed, so that leaving the popup or the
 * whole control closes it. Buttons inside a popup find their list box by walking up to the popup
 * and back down.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewHelpers;
using De.Lantavo.Client.XamlTools.Views;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;

namespace De.Lantavo.TrackSystem.Views
{
    /// <summary>
    /// Interaction logic for LantavoRolesManagementView.xaml
    /// </summary>
    public partial class LantavoRolesManagementView
    {
        #region Construction

        public LantavoRolesManagementView()
        {
            InitializeComponent();

            // The grid can only be found after InitializeComponent has built the visual content.
            // If no grid is found, nothing subscribes and new records never enter edit mode
            // automatically.
            var dataGrid = this.GetDescendants<XamDataGrid>().FirstOrDefault();
            if (dataGrid != null)
            {
                dataGrid.Records.CollectionChanged += Records_CollectionChanged;
            }
        }

        #endregion

        #region Resources

        /// <summary>
        /// Set by Popup_Opened and cleared by Popup_Closed; it is null while no popup is open.
        /// </summary>
        private Popup _currentPopUp;

        #endregion

        #region Event Handling

        /// <summary>
        /// Returns null when the sender is not a FrameworkElement or is not inside a Popup, so
        /// callers must use null-conditional access.
        /// </summary>
        private static LantavoObservableListBox GetPopupListBoxFromSender(object sender)
        {
            if (!(sender is FrameworkElement frameworkElement))
            {
                return null;
            }

            var popup = frameworkElement.GetAncestor<Popup>();
            if (popup == null)
            {
                return null;
            }

            var listBoxes = popup.GetDescendants<LantavoObservableListBox>();
            return listBoxes.SingleOrFirstOrDefault(x => LantavoTracer.TraceThisCannotHappen("More than one {1} within {0}.", "Popup", "LantavoObservableListBox"));
        }

        /// <summary>
        /// Acts only on a collection that yields one DataRecord whose item is a new editor entry;
        /// existing records keep their normal display.
        /// </summary>
        private static void StartEditMode(IList collection)
        {
            if (collection != null)
            {
                var dataRecord = collection.OfType<DataRecord>().SingleOnlyOrDefault();
                var editorEntry = dataRecord?.DataItem as ILantavoEditorEntry;

                if (editorEntry != null && editorEntry.IsNew)
                {
                    // Takes editable, visible cells and orders them by column. A cell without a
                    // position sorts as int.MaxValue, so with editable cells at columns 2 and 0
                    // plus one unplaced cell, column 0 is chosen.
                    var firstCell = dataRecord.Cells.Where(c => c.Field.AllowEditResolved && c.Field.VisibilityResolved == Visibility.Visible)
                                              .OrderBy(c => c.Field.OverallCellPosition?.Column ?? int.MaxValue).FirstOrDefault();
                    if (firstCell != null)
                    {
                        // The cell is made active first so that the StartEditMode command applies
                        // to this cell.
                        firstCell.IsActive = true;
                        firstCell.DataPresenter?.ExecuteCommand(DataPresenterCommands.StartEditMode);
                    }
                }
            }
        }

        #region EventHandler

        /// <summary>
        /// Remove, Replace and Move are ignored; only added or reloaded records can start editing.
        /// </summary>
        private void Records_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    StartEditMode(e.NewItems);
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // A Reset carries no NewItems, so the whole record collection is passed
                    // instead.
                    StartEditMode(sender as IList);
                    break;
            }
        }

        /// <summary>
        /// Stores the popup so that LantavoControl_MouseLeave can close it later.
        /// </summary>
        private void Popup_Opened(object sender, EventArgs e)
        {
            _currentPopUp = sender as Popup;

            var listBox = GetPopupListBoxFromSender(sender);
            var fixedItem = listBox?.ItemContainerGenerator.ContainerFromIndex(0) as UIElement;
            // The selected item's container gets focus; with no selection, or no generated
            // container, focus falls back to the first item. If neither container exists, nothing
            // is focused.
            var itemToBeFocused = listBox?.ItemContainerGenerator.ContainerFromItem(listBox.SelectedItem) as UIElement
                               ?? fixedItem;

            itemToBeFocused?.Focus();
        }

        private void SelectAllButton_Click(object sender, RoutedEventArgs e)
        {
            var listBox = GetPopupListBoxFromSender(sender);
            listBox?.SelectAllItems();
        }

        private void SelectNoneButton_Click(object sender, RoutedEventArgs e)
        {
            var listBox = GetPopupListBoxFromSender(sender);
            listBox?.SelectNoItems();
        }

        private void RoleMappingButton_Click(object sender, RoutedEventArgs e)
        {
            LantavoWindowSingleton<LantavoLdapRoleMappingWindow>.CreateOrActivateOwnedByMainWindow();
        }

        private void DisplayNameEditor_EditModeStarting(object sender, EditModeStartingEventArgs e)
        {
            if (e == null)
                return;

            // If any cast in this chain fails, role stays null and the edit goes ahead without any
            // check.
            var containingRecord = (sender as ValueEditor)?.DataContext as DataRecord;
            var roleEditorEntry = containingRecord?.DataItem as LantavoRoleEditorEntry;
            var role = roleEditorEntry?.Item;
            if (role != null)
            {
                if (role.AllowRename != (string.IsNullOrWhiteSpace(role.LocalizationKey)))
                {
                    // This should never happen because the role should only have a LocalizationKey iff AllowRename==false.
                    LantavoTracer.TraceThisCannotHappen("Role '{0}' has AllowRename='{1}' but LocalizationKey='{2}'.", role.DisplayName, role.AllowRename, role.LocalizationKey);
                }

                if (!role.AllowRename)
                {
                    // No editing for fixed roles allowed.
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Leaving the popup closes it, and Popup_Closed then clears the stored reference.
        /// </summary>
        private void Popup_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is Popup popUp)
                popUp.IsOpen = false;
        }

        /// <summary>
        /// Closes the tracked popup when the pointer leaves the whole view, even if it never
        /// entered the popup.
        /// </summary>
        private void LantavoControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_currentPopUp != null)
                _currentPopUp.IsOpen = false;
        }

        /// <summary>
        /// Clearing the field keeps LantavoControl_MouseLeave from acting on a popup that is
        /// already closed.
        /// </summary>
        private void Popup_Closed(object sender, EventArgs e)
        {
            _currentPopUp = null;
        }

        #endregion

        #endregion
    }
}
