/*
 * Starts editing a newly added grid row: the constructor watches the first XamDataGrid's records,
 * and the handler passes added or reset items to StartEditMode, which activates the leftmost
 * editable visible cell.
 */
using De.Lantavo.Client.Common.Views;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Common;
using Infragistics.Windows.DataPresenter;
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using De.Lantavo.Client.XamlTools.Views;

namespace De.Lantavo.TrackSystem.Views
{
    public partial class LantavoAccountingItemsManagementView
	{
		public LantavoAccountingItemsManagementView()
		{
			InitializeComponent();

			// Only the first grid found after InitializeComponent is watched, and without a grid
			// no handler is attached.
			var xamDataGrid = this.GetDescendants<XamDataGrid>().FirstOrDefault();

			if (xamDataGrid != null)
			{
				xamDataGrid.Records.CollectionChanged += Records_CollectionChanged;
			}
		}

        private static void StartEditMode(IList collection)
		{
			var dataRecord = collection?.OfType<DataRecord>().SingleOnlyOrDefault();

			// Only entries still marked IsNew start editing, so loading existing rows leaves them
			// untouched.
			if (dataRecord?.DataItem is ILantavoEditorEntry itemAsEditorEntry && itemAsEditorEntry.IsNew)
			{
				// Fields without a cell position sort last via int.MaxValue, so columns 2, 0 and
				// none give column 0.
				var cell = dataRecord.Cells
					.Where(c => c.Field.AllowEditResolved && c.Field.VisibilityResolved == Visibility.Visible)
					.OrderBy(c => c.Field.OverallCellPosition?.Column ?? int.MaxValue)
					.FirstOrDefault();

				if (cell != null)
				{
					cell.IsActive = true;
					cell.DataPresenter?.ExecuteCommand(DataPresenterCommands.StartEditMode);
				}
			}
		}

		private void Records_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action) {
				case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
					// A Reset carries no NewItems, so the sender's whole record collection is
					// inspected instead.
					StartEditMode(sender as IList);
					break;
				case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
					StartEditMode(e.NewItems);
					break;
				default:
					break;
			}
		}
	}
}
