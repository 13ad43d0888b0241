// Stands in for the third-party data grid: the items of DataSource as rows of cells, one cell per
// field of the first field layout, under a row of field labels.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Infragistics.Windows.DataPresenter
{
    /// <summary>
    /// Commands that ExecuteCommand carries out.
    /// </summary>
    public static class DataPresenterCommands
    {
        public static readonly RoutedCommand StartEditMode = new RoutedCommand( nameof( StartEditMode ), typeof( DataPresenterCommands ) );
    }

    /// <summary>
    /// Keeps Records in step with DataSource (an Add of items adds records, any other change
    /// rebuilds them) and shows each record as a row, selected when the record is active.
    /// SelectedDataItems holds the data items of the selected rows, both ways.
    /// </summary>
    public class DataPresenterBase : ContentControl
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register( nameof( DataSource ), typeof( IEnumerable ), typeof( DataPresenterBase ),
            new PropertyMetadata( null, ( d, e ) => ( (DataPresenterBase)d ).OnDataSourceChanged( e.OldValue as INotifyCollectionChanged ) ) );
        public static readonly DependencyProperty SelectedDataItemsProperty = DependencyProperty.Register( nameof( SelectedDataItems ), typeof( IEnumerable ), typeof( DataPresenterBase ),
            new FrameworkPropertyMetadata( null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ( d, e ) => ( (DataPresenterBase)d ).SelectRows() ) );

        private readonly Grid _labels = new Grid();
        private readonly ListBox _rows = new ListBox { HorizontalContentAlignment = HorizontalAlignment.Stretch };
        private bool _selecting;

        public DataPresenterBase()
        {
            ScrollViewer.SetHorizontalScrollBarVisibility( _rows, ScrollBarVisibility.Disabled );
            _rows.SelectionChanged += ( s, e ) =>
            {
                if( e.AddedItems.Count > 0 && e.AddedItems[e.AddedItems.Count - 1] is FrameworkElement row )
                    SetActiveRecord( (Record)row.DataContext );
                if( _selecting )
                    return;
                _selecting = true;
                SelectedDataItems = _rows.SelectedItems.OfType<FrameworkElement>().Select( r => ( (DataRecord)r.DataContext ).DataItem ).ToArray();
                _selecting = false;
            };
            var panel = new DockPanel();
            DockPanel.SetDock( _labels, Dock.Top );
            panel.Children.Add( _labels );
            panel.Children.Add( _rows );
            Content = panel;
            Records.CollectionChanged += Records_CollectionChanged;
        }

        public IEnumerable DataSource
        {
            get => (IEnumerable)GetValue( DataSourceProperty );
            set => SetValue( DataSourceProperty, value );
        }

        public IEnumerable SelectedDataItems
        {
            get => (IEnumerable)GetValue( SelectedDataItemsProperty );
            set => SetValue( SelectedDataItemsProperty, value );
        }

        public ObservableCollection<FieldLayout> FieldLayouts { get; } = new ObservableCollection<FieldLayout>();
        public FieldSettings FieldSettings { get; set; }
        public FieldLayoutSettings FieldLayoutSettings { get; set; }

        /// <summary>
        /// When set, the active record's item becomes the current item of DataSource's default view.
        /// </summary>
        public bool IsSynchronizedWithCurrentItem { get; set; }

        public RecordCollection Records { get; } = new RecordCollection();
        public Record ActiveRecord { get; private set; }
        internal Cell ActiveCell { get; private set; }

        /// <summary>
        /// StartEditMode puts the active cell into edit mode; returns whether the command was carried out.
        /// </summary>
        public bool ExecuteCommand( RoutedCommand command )
        {
            var presenter = ActiveCell?.Presenter;
            if( command != DataPresenterCommands.StartEditMode || presenter == null )
                return false;
            presenter.StartEditMode();
            return true;
        }

        internal void SetActiveCell( Cell cell )
        {
            if( cell == ActiveCell )
                return;
            ActiveCell?.Presenter?.EndEditMode();
            ActiveCell = cell;
            if( cell != null )
                SetActiveRecord( cell.Record );
        }

        internal void SetActiveRecord( Record record )
        {
            if( record == ActiveRecord )
                return;
            ActiveRecord = record;
            if( ActiveCell != null && ActiveCell.Record != record )
                SetActiveCell( null );
            var row = _rows.Items.OfType<FrameworkElement>().FirstOrDefault( r => r.DataContext == record );
            if( row != null && !_rows.SelectedItems.Contains( row ) )
                _rows.SelectedItem = row;
            if( IsSynchronizedWithCurrentItem && record is DataRecord dataRecord && DataSource != null )
                CollectionViewSource.GetDefaultView( DataSource )?.MoveCurrentTo( dataRecord.DataItem );
        }

        protected override void OnInitialized( System.EventArgs e )
        {
            base.OnInitialized( e );
            _rows.SelectionMode = FieldLayoutSettings?.SelectionTypeRecord == SelectionType.Extended ? SelectionMode.Extended : SelectionMode.Single;
            Rebuild();
        }

        /// <summary>
        /// Selects the rows of SelectedDataItems (the first of them in single selection).
        /// </summary>
        private void SelectRows()
        {
            if( _selecting )
                return;
            _selecting = true;
            var items = SelectedDataItems?.Cast<object>().ToList() ?? new List<object>();
            var rows = _rows.Items.OfType<FrameworkElement>().Where( r => items.Contains( ( (DataRecord)r.DataContext ).DataItem ) ).ToList();
            if( _rows.SelectionMode == SelectionMode.Single )
                _rows.SelectedItem = rows.FirstOrDefault();
            else
            {
                _rows.UnselectAll();
                rows.ForEach( r => _rows.SelectedItems.Add( r ) );
            }
            _selecting = false;
        }

        private Field[] Fields => FieldLayouts.FirstOrDefault()?.Fields.ToArray() ?? new Field[0];

        private void OnDataSourceChanged( INotifyCollectionChanged oldSource )
        {
            if( oldSource != null )
                oldSource.CollectionChanged -= DataSource_CollectionChanged;
            if( DataSource is INotifyCollectionChanged newSource )
                newSource.CollectionChanged += DataSource_CollectionChanged;
            if( IsInitialized )
                ReplaceRecords();
        }

        private void DataSource_CollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
        {
            if( !IsInitialized )
                return;
            if( e.Action != NotifyCollectionChangedAction.Add || e.NewStartingIndex < 0 )
            {
                ReplaceRecords();
                return;
            }
            var index = e.NewStartingIndex;
            var fields = Fields;
            foreach( var item in e.NewItems )
                Records.Insert( index++, new DataRecord( this, item, fields ) );
        }

        /// <summary>
        /// Shows the labels of the fields and builds the records anew.
        /// </summary>
        private void Rebuild()
        {
            _labels.Children.Clear();
            _labels.ColumnDefinitions.Clear();
            foreach( var layout in FieldLayouts )
            {
                layout.DataPresenter = this;
                foreach( var field in layout.Fields )
                    field.Owner = layout;
            }
            var fields = Fields;
            for( var column = 0; column < fields.Length; column++ )
            {
                _labels.ColumnDefinitions.Add( new ColumnDefinition { Width = fields[column].Width } );
                var label = new LabelPresenter( fields[column] );
                Grid.SetColumn( label, column );
                _labels.Children.Add( label );
            }
            ReplaceRecords();
        }

        private void ReplaceRecords()
        {
            SetActiveRecord( null );
            var fields = Fields;
            Records.ReplaceAll( DataSource?.Cast<object>().Select( item => new DataRecord( this, item, fields ) ).ToList() ?? Enumerable.Empty<Record>() );
        }

        /// <summary>
        /// Keeps the rows in step with the records before others hear of the change.
        /// </summary>
        private void Records_CollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
        {
            if( e.Action == NotifyCollectionChangedAction.Add )
            {
                var index = e.NewStartingIndex;
                foreach( DataRecord record in e.NewItems )
                    _rows.Items.Insert( index++, CreateRow( record ) );
                return;
            }
            _rows.Items.Clear();
            foreach( DataRecord record in Records )
                _rows.Items.Add( CreateRow( record ) );
        }

        private static FrameworkElement CreateRow( DataRecord record )
        {
            var row = new Grid { DataContext = record };
            for( var column = 0; column < record.Cells.Count; column++ )
            {
                row.ColumnDefinitions.Add( new ColumnDefinition { Width = record.Cells[column].Field.Width } );
                var presenter = new CellValuePresenter( record.Cells[column] );
                Grid.SetColumn( presenter, column );
                row.Children.Add( presenter );
            }
            return row;
        }
    }

    /// <summary>
    /// The data grid.
    /// </summary>
    public class XamDataGrid : DataPresenterBase
    {
    }

    /// <summary>
    /// The label of a field above its column, styled by the field's LabelPresenterStyle.
    /// </summary>
    public class LabelPresenter : ContentControl
    {
        internal LabelPresenter( Field field )
        {
            SetBinding( ContentProperty, new Binding( nameof( Field.Label ) ) { Source = field } );
            if( field.LabelPresenterStyle != null )
                Style = field.LabelPresenterStyle;
        }
    }

    /// <summary>
    /// Shows a cell, styled by the field's CellValuePresenterStyle; its data context is the record.
    /// A template field's template gets the Cell as content; other fields show their editor.
    /// A click activates the cell and starts edit mode if the field is editable.
    /// </summary>
    public class CellValuePresenter : ContentControl
    {
        internal CellValuePresenter( Cell cell )
        {
            Cell = cell;
            cell.Presenter = this;
            if( cell.Field.CellValuePresenterStyle != null )
                Style = cell.Field.CellValuePresenterStyle;
            ShowDisplay();
        }

        public Cell Cell { get; }
        public DataRecord Record => Cell.Record;
        public Field Field => Cell.Field;

        private bool IsInEditMode { get; set; }

        internal void StartEditMode()
        {
            if( IsInEditMode || !Field.AllowEditResolved )
                return;
            if( Field is TemplateField templateField && templateField.EditTemplate != null )
            {
                ContentTemplate = templateField.EditTemplate;
                Content = Cell;
                IsInEditMode = true;
            }
            else if( Content is Editors.ValueEditor editor )
            {
                IsInEditMode = editor.StartEditMode();
            }
        }

        internal void EndEditMode()
        {
            if( !IsInEditMode )
                return;
            IsInEditMode = false;
            if( Content is Editors.ValueEditor editor )
                editor.EndEditMode();
            else
                ShowDisplay();
        }

        /// <summary>
        /// A click with Ctrl or Shift only extends the selection.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown( MouseButtonEventArgs e )
        {
            base.OnPreviewMouseLeftButtonDown( e );
            if( Keyboard.Modifiers != ModifierKeys.None )
                return;
            Cell.IsActive = true;
            StartEditMode();
        }

        private void ShowDisplay()
        {
            var template = ( Field as TemplateField )?.DisplayTemplate;
            ContentTemplate = template;
            Content = template != null ? Cell : Field.CreateEditor( Record );
        }
    }
}
