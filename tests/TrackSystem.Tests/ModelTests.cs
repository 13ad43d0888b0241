/*
 * Pins down the copy, compare and sort rules of the model types. Full mode copies and compares
 * identity fields such as Id and IsLocal, while Partial mode ignores them. Nested role and feature
 * lists compare by Id or key regardless of order. A change to a nested list raises PropertyChanged
 * on the owning object. CompareWith orders by name ignoring case and then by Id. UpdateItems
 * merges new data into item instances that already exist.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;

using Xunit;

namespace De.Lantavo.TrackSystem.Tests
{
    /// <summary>
    /// The copy, compare and sort rules that edit tracking and sorted lists rest on.
    /// </summary>
    public class ModelTests
    {
        /// <summary>
        /// Each call makes a new instance, so tests can build distinct objects that share an Id.
        /// </summary>
        private static LantavoRole Role( int id, params string[] featureKeys )
        {
            var role = new LantavoRole { Id = id, DisplayName = "R" + id };
            foreach ( var key in featureKeys )
                role.Features.Add( new LantavoFeature { Key = key } );
            return role;
        }

        /// <summary>
        /// Sets a field of every kind and one role, so a copy can be checked field by field.
        /// </summary>
        private static LantavoUser User()
        {
            var user = new LantavoUser { Id = 4, DisplayName = "Anna", Sid = "S-1", IsLocal = true, Password = "pw", Email = "a@b" };
            user.Roles.Add( Role( 1 ) );
            return user;
        }

        [Fact]
        public void FullCopyTakesIdentityAndPartialCompareIgnoresIt()
        {
            var original = User();
            var copy = new LantavoUser();
            copy.CopyContentFrom( original, LantavoFullPartialMode.Full );
            Assert.True( copy.ContentEquals( original, LantavoFullPartialMode.Full ) );
            Assert.Equal( "S-1", copy.Sid );
            // A full copy gets its own Roles collection, so edits to the copy's list leave the
            // original untouched.
            Assert.NotSame( original.Roles, copy.Roles );

            // Only the identity fields Id and IsLocal differ now, so Partial still compares equal
            // and Full does not.
            copy.Id = 99;
            copy.IsLocal = false;
            Assert.True( copy.ContentEquals( original, LantavoFullPartialMode.Partial ) );
            Assert.False( copy.ContentEquals( original, LantavoFullPartialMode.Full ) );

            var partial = new LantavoUser();
            partial.CopyContentFrom( original, LantavoFullPartialMode.Partial );
            // A Partial copy leaves Id at its default of 0 but still takes content such as Email.
            Assert.Equal( 0, partial.Id );
            Assert.Equal( "a@b", partial.Email );
        }

        [Fact]
        public void NestedListChangesAreDetectedByIdentityAndRaisePropertyChanged()
        {
            var original = User();
            var copy = new LantavoUser();
            copy.CopyContentFrom( original, LantavoFullPartialMode.Full );
            var changed = new List<string>();
            copy.PropertyChanged += ( s, e ) => changed.Add( e.PropertyName );

            // Another instance with the same Id counts as the same role.
            copy.Roles.Clear();
            copy.Roles.Add( Role( 1 ) );
            Assert.True( copy.ContentEquals( original, LantavoFullPartialMode.Partial ) );
            copy.Roles.Add( Role( 2 ) );
            // Adding to the nested list raises PropertyChanged on the user itself, named Roles, so
            // edit tracking notices changes inside lists.
            Assert.Contains( nameof( LantavoUser.Roles ), changed );
            Assert.False( copy.ContentEquals( original, LantavoFullPartialMode.Partial ) );

            var role = Role( 1, "Activated", "Accounting" );
            var roleCopy = Role( 1, "Accounting", "Activated" );
            // The same feature keys in a different order compare equal.
            Assert.True( roleCopy.ContentEquals( role, LantavoFullPartialMode.Partial ) );
            roleCopy.Features.Clear();
            Assert.False( roleCopy.ContentEquals( role, LantavoFullPartialMode.Partial ) );
        }

        [Fact]
        public void CompareWithOrdersByNameIgnoringCaseThenById()
        {
            var previous = CultureInfo.CurrentCulture;
            // The invariant culture keeps the case-insensitive name comparison independent of the
            // machine's culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var items = new[] { Role( 3 ), Role( 1 ), Role( 2 ) };
                items[0].DisplayName = "beta";
                items[1].DisplayName = "Beta";
                items[2].DisplayName = "alpha";
                var sorted = items.ToList();
                sorted.Sort( ( a, b ) => a.CompareWith( b ) );
                // "alpha" (Id 2) comes first; "Beta" and "beta" tie when case is ignored, so Id
                // decides: 1 before 3, giving 2, 1, 3.
                Assert.Equal( new[] { 2, 1, 3 }, sorted.Select( x => x.Id ) );
            }
            finally
            {
                CultureInfo.CurrentCulture = previous;
            }
        }

        [Fact]
        public void PairsWithoutValueOrRoleCompareEqualToTheirLikes()
        {
            var keyOnly = new LantavoObservableKeyValuePair<string, string>( "k" );
            // Two pairs with the same key and no value compare equal.
            Assert.Equal( 0, keyOnly.CompareTo( new LantavoObservableKeyValuePair<string, string>( "k" ) ) );
            // A pair without a value sorts before one with the same key and value "v".
            Assert.True( keyOnly < new LantavoObservableKeyValuePair<string, string>( "k", "v" ) );

            Assert.Equal( new LantavoUiGroupRolePair { GroupName = "G" }, new LantavoUiGroupRolePair { GroupName = "G" } );
            // Two empty pairs compare equal, and an empty group name sorts before "G".
            Assert.Equal( 0, new LantavoUiGroupRolePair().CompareWith( new LantavoUiGroupRolePair() ) );
            Assert.True( new LantavoUiGroupRolePair().CompareWith( new LantavoUiGroupRolePair { GroupName = "G" } ) < 0 );
        }

        [Fact]
        public void OnlyNullIsAnInvalidPassword()
        {
            var item = new LantavoAccountingItem();
            Assert.False( item.IsValidPassword( null ) );
            // Only null is rejected; an empty password counts as valid.
            Assert.True( item.IsValidPassword( string.Empty ) );
        }

        [Fact]
        public void UpdateItemsKeepsKnownInstancesAndRaisesBothEvents()
        {
            var container = new LantavoAccountingFieldContainer();
            // The first load holds Ids 1 and 2; the instance for Id 1 is kept to check identity
            // later.
            container.UpdateItems( new[] { new LantavoAccountingItem { Id = 1, DisplayName = "A" }, new LantavoAccountingItem { Id = 2 } } );
            var known = container.Items[0];
            var raised = new List<string>();
            container.ItemsUpdatedSuccessfully += ( s, e ) => raised.Add( "Items" );
            container.ActiveItemsUpdatedSuccessfully += ( s, e ) => raised.Add( "Active" );

            // This update changes Id 1, drops Id 2 and adds Id 3.
            container.UpdateItems( new[] { new LantavoAccountingItem { Id = 1, DisplayName = "B", IsActive = true }, new LantavoAccountingItem { Id = 3 } } );

            Assert.Equal( new[] { 1, 3 }, container.Items.Select( x => x.Id ) );
            // The existing instance for Id 1 stays in the list and takes the new DisplayName, so
            // bindings to it remain valid.
            Assert.Same( known, container.Items[0] );
            Assert.Equal( "B", known.DisplayName );
            // ActiveItems follows IsActive after the update, so it holds only the item that just
            // became active.
            Assert.Same( known, container.ActiveItems.Single() );
            // The Items event is raised before the Active event.
            Assert.Equal( new[] { "Items", "Active" }, raised );
        }
    }
}
