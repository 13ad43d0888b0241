// Stands in for the third-party value editors: a text editor that is read-only until edit mode starts.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using Infragistics.Windows.Editors.Events;

namespace Infragistics.Windows.Editors
{
    /// <summary>
    /// An editor of Value; StartEditMode raises EditModeStarting, whose handlers may cancel it.
    /// </summary>
    public class ValueEditor : ContentControl
    {
        public static readonly RoutedEvent EditModeStartingEvent = EventManager.RegisterRoutedEvent( nameof( EditModeStarting ), RoutingStrategy.Bubble,
            typeof( EventHandler<EditModeStartingEventArgs> ), typeof( ValueEditor ) );

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register( nameof( Value ), typeof( object ), typeof( ValueEditor ),
            new FrameworkPropertyMetadata( null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault ) );

        public event EventHandler<EditModeStartingEventArgs> EditModeStarting
        {
            add => AddHandler( EditModeStartingEvent, value );
            remove => RemoveHandler( EditModeStartingEvent, value );
        }

        public object Value
        {
            get => GetValue( ValueProperty );
            set => SetValue( ValueProperty, value );
        }

        public bool IsInEditMode { get; private set; }

        /// <summary>
        /// Returns whether the editor is in edit mode afterwards.
        /// </summary>
        public bool StartEditMode()
        {
            var e = new EditModeStartingEventArgs( EditModeStartingEvent, this );
            RaiseEvent( e );
            if( !e.Cancel )
            {
                IsInEditMode = true;
                OnEditModeChanged();
            }
            return IsInEditMode;
        }

        public void EndEditMode()
        {
            IsInEditMode = false;
            OnEditModeChanged();
        }

        protected virtual void OnEditModeChanged()
        {
        }
    }

    /// <summary>
    /// Edits Value as text in a text box, which takes the focus when edit mode starts.
    /// </summary>
    public class XamTextEditor : ValueEditor
    {
        public static readonly DependencyProperty TextWrappingProperty = TextBox.TextWrappingProperty.AddOwner( typeof( XamTextEditor ) );

        private readonly TextBox _textBox = new TextBox { IsReadOnly = true, BorderThickness = new Thickness( 0 ), Background = Brushes.Transparent };

        public XamTextEditor()
        {
            _textBox.SetBinding( TextBox.TextProperty, new Binding( nameof( Value ) ) { Source = this, Mode = BindingMode.TwoWay } );
            _textBox.SetBinding( TextBox.TextWrappingProperty, new Binding( nameof( TextWrapping ) ) { Source = this } );
            Content = _textBox;
        }

        public TextWrapping TextWrapping
        {
            get => (TextWrapping)GetValue( TextWrappingProperty );
            set => SetValue( TextWrappingProperty, value );
        }

        protected override void OnEditModeChanged()
        {
            _textBox.IsReadOnly = !IsInEditMode;
            if( IsInEditMode )
                Dispatcher.BeginInvoke( DispatcherPriority.Input, new Action( () => _textBox.Focus() ) );
        }
    }
}

namespace Infragistics.Windows.Editors.Events
{
    /// <summary>
    /// Raised before an editor enters edit mode; setting Cancel keeps it out.
    /// </summary>
    public class EditModeStartingEventArgs : RoutedEventArgs
    {
        public EditModeStartingEventArgs( RoutedEvent routedEvent, object source )
            : base( routedEvent, source )
        {
        }

        public bool Cancel { get; set; }
    }
}
