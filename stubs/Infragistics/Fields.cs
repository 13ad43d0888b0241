// Stands in for the field layouts of the third-party data grid: the columns and their settings.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Infragistics.Windows.Editors;

namespace Infragistics.Windows.DataPresenter
{
    public enum BindingType
    {
        UseNameBinding,
        UseAlternateBinding,
        Unbound
    }

    public enum CellClickAction
    {
        EnterEditModeIfAllowed
    }

    public enum SelectionType
    {
        Single,
        Extended
    }

    public enum RecordSelectorLocation
    {
        None
    }

    /// <summary>
    /// Settings of fields; a field's own settings win over those of its grid.
    /// </summary>
    public class FieldSettings
    {
        public bool? AllowEdit { get; set; }
        public CellClickAction CellClickAction { get; set; }
        public Style LabelPresenterStyle { get; set; }
        public Style CellValuePresenterStyle { get; set; }
        public Style EditorStyle { get; set; }
    }

    /// <summary>
    /// Settings of the grid's layouts. The grid never generates fields and has no record selectors.
    /// </summary>
    public class FieldLayoutSettings
    {
        public bool AutoGenerateFields { get; set; }
        public SelectionType SelectionTypeRecord { get; set; }
        public RecordSelectorLocation RecordSelectorLocation { get; set; }
    }

    /// <summary>
    /// The fields (columns) of the records, in order.
    /// </summary>
    [ContentProperty( nameof( Fields ) )]
    public class FieldLayout
    {
        public Collection<Field> Fields { get; } = new Collection<Field>();

        internal DataPresenterBase DataPresenter { get; set; }
    }

    /// <summary>
    /// The position of a field among its layout's columns.
    /// </summary>
    public class CellPosition
    {
        internal CellPosition( int column )
        {
            Column = column;
        }

        public int Column { get; }
    }

    /// <summary>
    /// A column: Name is the data item's property path it shows, unless BindingType asks for
    /// the path of AlternateBinding, or is Unbound. Its cells show the value as text.
    /// </summary>
    public class Field : DependencyObject
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register( nameof( Label ), typeof( object ), typeof( Field ) );

        public string Name { get; set; }

        public object Label
        {
            get => GetValue( LabelProperty );
            set => SetValue( LabelProperty, value );
        }

        public GridLength Width { get; set; } = new GridLength( 1, GridUnitType.Star );
        public FieldSettings Settings { get; set; }
        public BindingType BindingType { get; set; }
        public BindingBase AlternateBinding { get; set; }

        internal FieldLayout Owner { get; set; }

        private FieldSettings GridSettings => Owner?.DataPresenter?.FieldSettings;

        public bool AllowEditResolved => Settings?.AllowEdit ?? GridSettings?.AllowEdit ?? true;

        public Visibility VisibilityResolved => Visibility.Visible;

        public CellPosition OverallCellPosition => Owner == null ? null : new CellPosition( Owner.Fields.IndexOf( this ) );

        internal Style LabelPresenterStyle => Settings?.LabelPresenterStyle ?? GridSettings?.LabelPresenterStyle;
        internal Style CellValuePresenterStyle => Settings?.CellValuePresenterStyle ?? GridSettings?.CellValuePresenterStyle;
        internal virtual Style EditorStyleResolved => Settings?.EditorStyle ?? GridSettings?.EditorStyle;

        /// <summary>
        /// A binding, relative to the record, to the value of this field; two-way only where the
        /// field is editable and the item's property writable. Null for a field without a path.
        /// </summary>
        internal Binding CreateBinding( object dataItem )
        {
            var path = BindingType == BindingType.UseAlternateBinding && AlternateBinding is Binding alternate ? alternate.Path.Path : Name;
            if( string.IsNullOrEmpty( path ) || BindingType == BindingType.Unbound )
                return null;
            var writable = AllowEditResolved && IsWritable( dataItem, path );
            return new Binding( "DataItem." + path ) { Mode = writable ? BindingMode.TwoWay : BindingMode.OneWay };
        }

        private static bool IsWritable( object item, string path )
        {
            var names = path.Split( '.' );
            for( var i = 0; i < names.Length - 1 && item != null; i++ )
                item = item.GetType().GetProperty( names[i] )?.GetValue( item );
            return item?.GetType().GetProperty( names[names.Length - 1] )?.CanWrite == true;
        }

        /// <summary>
        /// The element a cell of this field shows; its data context is the record.
        /// </summary>
        internal virtual FrameworkElement CreateEditor( DataRecord record )
        {
            var editor = new XamTextEditor();
            var style = EditorStyleResolved;
            if( style != null && style.TargetType.IsInstanceOfType( editor ) )
                editor.Style = style;
            var binding = CreateBinding( record.DataItem );
            if( binding != null )
                editor.SetBinding( ValueEditor.ValueProperty, binding );
            return editor;
        }
    }

    /// <summary>
    /// A field edited as text; its own EditorStyle wins over the settings.
    /// </summary>
    public class TextField : Field
    {
        public Style EditorStyle { get; set; }

        internal override Style EditorStyleResolved => EditorStyle ?? base.EditorStyleResolved;
    }

    /// <summary>
    /// A field whose cells show the record through DisplayTemplate, and EditTemplate while editing.
    /// The templates get the Cell as data context.
    /// </summary>
    public class TemplateField : Field
    {
        public DataTemplate DisplayTemplate { get; set; }
        public DataTemplate EditTemplate { get; set; }
    }

    /// <summary>
    /// A field of choices; shown and edited as text, as the grid knows no list of choices for it.
    /// </summary>
    public class ComboBoxField : Field
    {
    }

    /// <summary>
    /// A field shown as a check box, enabled where the field is editable.
    /// </summary>
    public class CheckBoxField : Field
    {
        internal override FrameworkElement CreateEditor( DataRecord record )
        {
            var checkBox = new CheckBox { IsEnabled = AllowEditResolved, HorizontalAlignment = HorizontalAlignment.Center };
            var binding = CreateBinding( record.DataItem );
            if( binding != null )
                checkBox.SetBinding( CheckBox.IsCheckedProperty, binding );
            return checkBox;
        }
    }
}
