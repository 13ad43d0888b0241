using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

using CallerMemberName = System.Runtime.CompilerServices.CallerMemberNameAttribute;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Base of the model classes: raises PropertyChanged when a property value changes.
    /// </summary>
    public abstract class LantavoModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged( [CallerMemberName] string propertyName = null )
        {
            PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged, but only when the value differs.
        /// </summary>
        protected void SetField<T>( ref T field, T value, [CallerMemberName] string propertyName = null )
        {
            if( EqualityComparer<T>.Default.Equals( field, value ) )
                return;
            field = value;
            OnPropertyChanged( propertyName );
        }

        /// <summary>
        /// Stores a collection and moves the change handler to it, so adding or removing an element
        /// raises PropertyChanged for the collection property too.
        /// </summary>
        protected void SetCollection<T>( ref ObservableCollection<T> field, ObservableCollection<T> value,
            NotifyCollectionChangedEventHandler handler, [CallerMemberName] string propertyName = null )
        {
            if( ReferenceEquals( field, value ) )
                return;
            if( field != null )
                field.CollectionChanged -= handler;
            field = value;
            if( field != null )
                field.CollectionChanged += handler;
            OnPropertyChanged( propertyName );
        }

        /// <summary>
        /// True when both lists hold the same keys, in any order.
        /// </summary>
        protected static bool SameKeys<T, TKey>( ICollection<T> a, ICollection<T> b, Func<T, TKey> key )
        {
            return a.Count == b.Count
                && !a.Select( key ).Except( b.Select( key ) ).Any();
        }

        /// <summary>
        /// Replaces the target's elements with the source's unless both already hold the same keys,
        /// so an unchanged list raises no change events.
        /// </summary>
        protected static void CopyElements<T, TKey>( ObservableCollection<T> target, ICollection<T> source, Func<T, TKey> key )
        {
            if( !SameKeys( target, source, key ) )
                target.ClearAndAdd( source );
        }
    }
}
