// Stands in for the records and cells of the third-party data grid.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Infragistics.Windows.DataPresenter
{
    /// <summary>
    /// A row of the grid; setting IsActive makes it the grid's active record.
    /// </summary>
    public abstract class Record
    {
        internal Record( DataPresenterBase dataPresenter )
        {
            DataPresenter = dataPresenter;
        }

        public DataPresenterBase DataPresenter { get; }

        public bool IsActive
        {
            get => DataPresenter.ActiveRecord == this;
            set
            {
                if( value != IsActive )
                    DataPresenter.SetActiveRecord( value ? this : null );
            }
        }
    }

    /// <summary>
    /// The record of one data item, with a cell per field of the layout.
    /// </summary>
    public class DataRecord : Record
    {
        internal DataRecord( DataPresenterBase dataPresenter, object dataItem, IEnumerable<Field> fields )
            : base( dataPresenter )
        {
            DataItem = dataItem;
            Cells = fields.Select( f => new Cell( this, f ) ).ToList();
        }

        public object DataItem { get; }

        public IReadOnlyList<Cell> Cells { get; }
    }

    /// <summary>
    /// The value of one field in one record; setting IsActive makes it the grid's active cell.
    /// </summary>
    public class Cell
    {
        internal Cell( DataRecord record, Field field )
        {
            Record = record;
            Field = field;
        }

        public DataRecord Record { get; }

        public object DataItem => Record.DataItem;

        public Field Field { get; }

        public DataPresenterBase DataPresenter => Record.DataPresenter;

        public bool IsActive
        {
            get => DataPresenter.ActiveCell == this;
            set
            {
                if( value != IsActive )
                    DataPresenter.SetActiveCell( value ? this : null );
            }
        }

        internal CellValuePresenter Presenter { get; set; }
    }

    /// <summary>
    /// The grid's records; a rebuild is reported as one Reset.
    /// </summary>
    public class RecordCollection : ObservableCollection<Record>
    {
        internal void ReplaceAll( IEnumerable<Record> records )
        {
            Items.Clear();
            foreach( var record in records )
                Items.Add( record );
            OnPropertyChanged( new PropertyChangedEventArgs( nameof( Count ) ) );
            OnPropertyChanged( new PropertyChangedEventArgs( "Item[]" ) );
            OnCollectionChanged( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
        }
    }
}
