using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using De.Lantavo.Common.Localization;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Query and update tools for collections. The updating tools change an observable collection
    /// in place (remove, insert, move), so bound views keep the items that stay.
    /// </summary>
    public static class LantavoCollectionExtensions
    {
        public static void ClearAndAdd<T>( this ICollection<T> target, IEnumerable<T> source )
        {
            T[] items = source.ToArray();
            target.Clear();
            foreach( T item in items )
            {
                target.Add( item );
            }
        }

        /// <summary>
        /// True when both hold equal items in the same order (or both are null).
        /// </summary>
        public static bool ContentEquals<T>( this IEnumerable<T> first, IEnumerable<T> second, IEqualityComparer<T> comparer )
        {
            return ContentEquals( first, second, comparer, ( a, b ) => true );
        }

        /// <summary>
        /// True when both hold, position by position, items that match and whose content is equal.
        /// </summary>
        public static bool ContentEquals<T>( this IEnumerable<T> first, IEnumerable<T> second, IEqualityComparer<T> match, Func<T, T, bool> contentEquals )
        {
            if( first == null || second == null )
            {
                return first == null && second == null;
            }
            T[] a = first.ToArray();
            T[] b = second.ToArray();
            return a.Length == b.Length && a.Zip( b, ( x, y ) => match.Equals( x, y ) && contentEquals( x, y ) ).All( e => e );
        }

        public static bool IsNullOrEmpty<T>( this IEnumerable<T> source )
        {
            return source == null || !source.Any();
        }

        /// <summary>
        /// True when there is at least one item and all items fulfil the predicate.
        /// </summary>
        public static bool AnyAndAll<T>( this IEnumerable<T> source, Func<T, bool> predicate )
        {
            bool any = false;
            foreach( T item in source )
            {
                if( !predicate( item ) )
                {
                    return false;
                }
                any = true;
            }
            return any;
        }

        /// <summary>
        /// The only item; default when there is none or more than one.
        /// </summary>
        public static T SingleOnlyOrDefault<T>( this IEnumerable<T> source )
        {
            using( IEnumerator<T> enumerator = source.GetEnumerator() )
            {
                if( !enumerator.MoveNext() )
                {
                    return default( T );
                }
                T first = enumerator.Current;
                return enumerator.MoveNext() ? default( T ) : first;
            }
        }

        public static T SingleOnlyOrDefault<T>( this IEnumerable<T> source, Func<T, bool> predicate )
        {
            return source.Where( predicate ).SingleOnlyOrDefault();
        }

        /// <summary>
        /// The first item (default when none); with more than one, onMoreThanOne gets all items first.
        /// </summary>
        public static T SingleOrFirstOrDefault<T>( this IEnumerable<T> source, Action<IReadOnlyList<T>> onMoreThanOne )
        {
            List<T> items = source.ToList();
            if( items.Count > 1 )
            {
                onMoreThanOne?.Invoke( items );
            }
            return items.FirstOrDefault();
        }

        /// <summary>
        /// Makes the collection hold the items of source: vanished items are removed, new ones added.
        /// With keepSourceOrder the result has the order of source; without, kept items stay where
        /// they are and new items are appended (for callers that reorder afterwards).
        /// </summary>
        public static void ReplaceCollection<T>( this ObservableCollection<T> collection, IEnumerable<T> source, bool keepSourceOrder = true )
        {
            List<T> items = source.ToList();
            if( keepSourceOrder )
            {
                SyncTo( collection, items, EqualityComparer<T>.Default, null );
                return;
            }
            RemoveMissing( collection, items, EqualityComparer<T>.Default );
            foreach( T item in items.Where( i => !collection.Contains( i ) ) )
            {
                collection.Add( item );
            }
        }

        /// <summary>
        /// Sorts the collection by the key (the item's text when no key is given) in the current
        /// localization culture, by moves only; equal keys keep their order.
        /// </summary>
        public static void ReorderCollection<T>( this ObservableCollection<T> collection, Func<T, string> key = null, bool ignoreCase = true, bool descending = false )
        {
            key = key ?? ( item => item?.ToString() );
            StringComparer comparer = StringComparer.Create( LantavoLocalization.CurrentCulture.Culture, ignoreCase );
            List<T> sorted = ( descending ? collection.OrderByDescending( key, comparer ) : collection.OrderBy( key, comparer ) ).ToList();
            SyncTo( collection, sorted, EqualityComparer<T>.Default, null );
        }

        /// <summary>
        /// Makes the collection follow source in content and order: an item that matches a source
        /// item stays and is updated through update(to, from); unmatched source items are inserted,
        /// items without a match in source are removed.
        /// </summary>
        public static void UpdateFrom<T>( this ObservableCollection<T> collection, IEnumerable<T> source, IEqualityComparer<T> match, Action<T, T> update )
        {
            SyncTo( collection, source.ToList(), match, update );
        }

        /// <summary>
        /// Makes the collection hold the items of source, sorted by CompareWith (stable).
        /// </summary>
        public static void UpdateSortedCollectionFrom<T>( this ObservableCollection<T> collection, IEnumerable<T> source )
            where T : ILantavoCompareWith<T>
        {
            List<T> sorted = source.OrderBy( x => x, Comparer<T>.Create( ( a, b ) => a.CompareWith( b ) ) ).ToList();
            SyncTo( collection, sorted, EqualityComparer<T>.Default, null );
        }

        private static void RemoveMissing<T>( ObservableCollection<T> collection, IList<T> target, IEqualityComparer<T> match )
        {
            for( int i = collection.Count - 1; i >= 0; i-- )
            {
                if( !target.Contains( collection[i], match ) )
                {
                    collection.RemoveAt( i );
                }
            }
        }

        private static void SyncTo<T>( ObservableCollection<T> collection, IList<T> target, IEqualityComparer<T> match, Action<T, T> update )
        {
            RemoveMissing( collection, target, match );
            for( int i = 0; i < target.Count; i++ )
            {
                int index = i;
                while( index < collection.Count && !match.Equals( collection[index], target[i] ) )
                {
                    index++;
                }
                if( index == collection.Count )
                {
                    collection.Insert( i, target[i] );
                    continue;
                }
                update?.Invoke( collection[index], target[i] );
                if( index != i )
                {
                    collection.Move( index, i );
                }
            }
            while( collection.Count > target.Count )
            {
                collection.RemoveAt( collection.Count - 1 );
            }
        }
    }
}
