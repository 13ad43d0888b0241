/*
 * Tests of the collection, query and task helpers on plain in-memory collections, with no server
 * or reader. The small Item type gives a key for equality through ByKey and a rank for ordering.
 * Record captures the change actions a collection raises, so tests can check which kinds of
 * notification an update used, besides the resulting order and contents.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using De.Lantavo.Common;
using Xunit;

namespace De.Lantavo.TrackSystem.Tests
{
    public class CommonToolsTests
    {
        /// <summary>
        /// Compares by Rank only, so items with equal Rank are ties for sorting; Key plays no part
        /// in the order.
        /// </summary>
        private class Item : ILantavoCompareWith<Item>
        {
            public Item( string key, int rank = 0 ) { Key = key; Rank = rank; }
            public string Key { get; }
            public int Rank { get; set; }
            public int CompareWith( Item other ) => Rank.CompareTo( other.Rank );
        }

        /// <summary>
        /// Matches items by Key alone, so a source item "c" with another Rank counts as the same
        /// item as the collection's "c".
        /// </summary>
        private static readonly IEqualityComparer<Item> ByKey = new LantavoTransformationComparer<Item, string>( i => i.Key );

        private static List<NotifyCollectionChangedAction> Record<T>( ObservableCollection<T> collection )
        {
            var actions = new List<NotifyCollectionChangedAction>();
            // The handler is attached before the operation under test, so every action it raises
            // is collected in order.
            collection.CollectionChanged += ( s, e ) => actions.Add( e.Action );
            return actions;
        }

        [Fact]
        public void UpdateFrom_KeepsAndUpdatesMatchedItems_InSourceOrder()
        {
            Item a = new Item( "a", 1 ), b = new Item( "b" ), c = new Item( "c", 3 );
            var collection = new ObservableCollection<Item> { a, b, c };
            var actions = Record( collection );
            Item d = new Item( "d" );

            // b has no match in the source and goes; c and a are matched by key and kept as the
            // same objects, the update action copies the new Rank into them; d is new and is
            // added.
            collection.UpdateFrom( new[] { new Item( "c", 30 ), new Item( "a", 10 ), d }, ByKey, ( to, from ) => to.Rank = from.Rank );

            Assert.Equal( new[] { c, a, d }, collection );
            Assert.Equal( new[] { 30, 10 }, new[] { c.Rank, a.Rank } );
            // No Reset means the update was made of single changes, not one rebuild of the list.
            Assert.DoesNotContain( NotifyCollectionChangedAction.Reset, actions );
        }

        [Fact]
        public void UpdateSortedCollectionFrom_TakesSourceItems_SortedStably()
        {
            Item old = new Item( "old", 2 ), kept = new Item( "kept", 5 );
            var collection = new ObservableCollection<Item> { old, kept };
            Item first = new Item( "first", 1 ), tieA = new Item( "tieA", 3 ), tieB = new Item( "tieB", 3 );

            // old is not in the source and drops out; by Rank the result is first (1), tieA (3),
            // tieB (3), kept (5), with the two rank 3 items in their source order.
            collection.UpdateSortedCollectionFrom( new[] { kept, tieA, first, tieB } );

            Assert.Equal( new[] { first, tieA, tieB, kept }, collection );
        }

        [Fact]
        public void ReorderCollection_SortsByKeyWithMovesOnly()
        {
            var names = new ObservableCollection<string> { "b", "C", "a" };
            var actions = Record( names );
            // The default order puts "C" after "b", so case does not decide it here.
            names.ReorderCollection();
            Assert.Equal( new[] { "a", "b", "C" }, names );
            Assert.All( actions, a => Assert.Equal( NotifyCollectionChangedAction.Move, a ) );

            var items = new ObservableCollection<Item> { new Item( "x" ), new Item( "y" ) };
            // With this key selector and these two flags the order comes out descending by Key, y
            // before x.
            items.ReorderCollection( i => i.Key, false, true );
            Assert.Equal( new[] { "y", "x" }, items.Select( i => i.Key ) );
        }

        [Fact]
        public void ReplaceCollection_InSourceOrderOrAppendingNewItems()
        {
            var ordered = new ObservableCollection<string> { "a", "b", "c" };
            ordered.ReplaceCollection( new[] { "c", "d", "a" } );
            Assert.Equal( new[] { "c", "d", "a" }, ordered );

            var appended = new ObservableCollection<string> { "a", "b", "c" };
            var actions = Record( appended );
            // With false the existing order is kept: b is removed, a and c stay in place, and d is
            // appended after them, all without a Move.
            appended.ReplaceCollection( new[] { "c", "d", "a" }, false );
            Assert.Equal( new[] { "a", "c", "d" }, appended );
            Assert.DoesNotContain( NotifyCollectionChangedAction.Move, actions );
        }

        [Fact]
        public void Queries_SingleOnlyOrDefaultAndAnyAndAll()
        {
            // Two or more matches give null rather than an exception; AnyAndAll is false on an
            // empty sequence and true only when there is an item and every item matches.
            Assert.Null( new[] { "a", "b" }.SingleOnlyOrDefault() );
            Assert.Equal( "a", new[] { "a" }.SingleOnlyOrDefault() );
            Assert.Null( new[] { "ab", "ac", "b" }.SingleOnlyOrDefault( s => s.StartsWith( "a" ) ) );
            Assert.Equal( "b", new[] { "ab", "ac", "b" }.SingleOnlyOrDefault( s => s == "b" ) );
            Assert.False( Array.Empty<int>().AnyAndAll( i => true ) );
            Assert.False( new[] { 1, 2 }.AnyAndAll( i => i == 1 ) );
            Assert.True( new[] { 1, 1 }.AnyAndAll( i => i == 1 ) );
        }

        [Fact]
        public async Task TrySetResultAfterTimeout_SetsResultOnlyWhenNotCompleted()
        {
            var pending = new TaskCompletionSource<bool>();
            // Nothing completes the source, so after 20 ms the helper sets false and the awaited
            // result is false.
            Assert.False( await pending.TrySetResultAfterTimeout( false, 20 ) );

            var completed = new TaskCompletionSource<bool>();
            // The test sets true long before the 60 s timeout, so the awaited result is that true.
            Task<bool> task = completed.TrySetResultAfterTimeout( false, 60000 );
            completed.SetResult( true );
            Assert.True( await task );
        }
    }
}
