/*
 * Exercises the role, accounting item and directory group editors end to end. Each test drives a
 * view model through its commands, waits with Until or Raised for the server round trip, then
 * checks both the controller's lists and the editor entries. All tests use the fixture's shared,
 * logged-on kernel, so the role and group view models are the static ones that other tests touch
 * too, while accounting item view models are made per test and cleared and disposed in finally.
 * Names get a random suffix so that entries from other tests are not matched, and the group test
 * puts the mapping it changes back.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using Xunit;
using static De.Lantavo.TrackSystem.Tests.UsersJobTests;

namespace De.Lantavo.TrackSystem.Tests
{
    /// <summary>
    /// The list editors (roles, accounting items, directory group mapping) through the view models
    /// as the locator creates them, against the server stand-in.
    /// </summary>
    [Collection( "Jobs" )]
    public class ListsJobTests
    {
        private readonly ILantavoUserAccountingController _controller;

        public ListsJobTests( LantavoJobFixture fixture )
        {
            _controller = fixture.UserAccountingController;
        }

        /// <summary>
        /// Appends a space and the first six hex digits of a new Guid to the prefix.
        /// </summary>
        private static string UniqueName( string prefix ) => prefix + " " + Guid.NewGuid().ToString( "N" ).Substring( 0, 6 );

        [Fact]
        public async Task RolesJob_CreateWithFeatures_ChangeFeatures_Delete()
        {
            var vm = LantavoTrackViewModelLocator.RolesViewModelStatic;
            // The list leaves the service technician out; only reassignable, active features are offered.
            Assert.Contains( vm.EditorEntries, e => e.Item.DisplayName == "Administrator" );
            Assert.DoesNotContain( vm.EditorEntries, e => e.Item.DisplayName == "ServiceTechnician" );
            // The offered features are exactly the controller's reassignable, active ones; both
            // sides are compared as sorted keys, so their order does not matter.
            Assert.Equal( _controller.AvailableFeatures.Where( f => f.IsReassignable && f.IsActive ).Select( f => f.Key ).OrderBy( k => k ),
                vm.AvailableFeatures.Select( f => f.Key ).OrderBy( k => k ) );
            Assert.DoesNotContain( vm.AvailableFeatures, f => f.Key == "Activated" );

            var name = UniqueName( "Lists role" );
            vm.CreateNewEntryCommand.Execute( null );
            var entry = vm.EditorEntries.Last( e => e.IsNew );
            // A new role starts with every offered feature and "Activated".
            Assert.Equal( vm.AvailableFeatures.Count + 1, entry.Item.Features.Count );
            Assert.True( entry.Item.AllowRename );
            entry.Item.DisplayName = name;
            // The command takes the role item, not the editor entry.
            vm.DeselectAllFeaturesCommand.Execute( entry.Item );
            // Select and deselect all leave the features that are not offered.
            Assert.Equal( new[] { "Activated" }, entry.Item.Features.Select( f => f.Key ) );
            entry.Item.Features.Add( vm.AvailableFeatures.Single( f => f.Key == "CadClient" ) );
            vm.SaveEntriesActivatedCommand.Execute( null );
            // Saving runs against the server; the role counts as saved once an entry that is no
            // longer new carries its name.
            await Until( () => vm.EditorEntries.Any( e => !e.IsNew && e.Item.DisplayName == name ) );
            var role = _controller.AvailableRoles.Single( r => r.DisplayName == name );
            Assert.True( role.IsActive );
            // Intersecting with the offered keys leaves Activated out, so CadClient must be the
            // only offered feature the server stored.
            Assert.Equal( new[] { "CadClient" }, role.Features.Select( f => f.Key ).Intersect( vm.AvailableFeatures.Select( f => f.Key ) ) );

            var saved = vm.EditorEntries.Single( e => e.Item.DisplayName == name );
            // Selecting all marks the saved entry edited and keeps Activated, which is not among
            // the offered features.
            vm.SelectAllFeaturesCommand.Execute( saved.Item );
            Assert.True( saved.IsEdited );
            Assert.Contains( saved.Item.Features, f => f.Key == "Activated" );
            vm.SaveEntriesActivatedCommand.Execute( null );
            // Done once the server's copy of the role holds every offered feature.
            await Until( () => vm.AvailableFeatures.All( f => _controller.AvailableRoles.Single( r => r.DisplayName == name ).Features.Any( x => x.Key == f.Key ) ) );

            // The entry is looked up again after the save before it is selected for deletion.
            saved = vm.EditorEntries.Single( e => e.Item.DisplayName == name );
            vm.BindableSelectedEntries = new[] { saved };
            vm.DeleteEntriesCommand.Execute( null );
            // The delete is complete only when both the controller and the editor list no longer
            // have the name.
            await Until( () => _controller.AvailableRoles.All( r => r.DisplayName != name ) && vm.EditorEntries.All( e => e.Item.DisplayName != name ) );
        }

        [Fact]
        public async Task Roles_EmptyNameBlocksTheSave_RefusedRenameIsUndoneByReset()
        {
            var vm = LantavoTrackViewModelLocator.RolesViewModelStatic;
            vm.CreateNewEntryCommand.Execute( null );
            var entry = vm.EditorEntries.Last( e => e.IsNew );
            var count = _controller.AvailableRoles.Count;
            // An empty name blocks the save in the editor: the entry turns invalid on DisplayName,
            // stays listed, and the server's role count does not change.
            vm.SaveEntriesActivatedCommand.Execute( null );
            Assert.False( entry.IsValid );
            Assert.Contains( "DisplayName", entry.InvalidProperties );
            Assert.True( entry.HasAnyInvalidItemProperties() );
            Assert.Contains( entry, vm.EditorEntries );
            // The reset drops the unsaved new entry from the list.
            vm.ResetDirtyIssues();
            Assert.DoesNotContain( entry, vm.EditorEntries );
            Assert.Equal( count, _controller.AvailableRoles.Count );

            // The seeded "User" role may not be renamed: the server refuses, the list keeps the name.
            var user = vm.EditorEntries.Single( e => e.Item.DisplayName == "User" );
            Assert.False( user.Original.AllowRename );
            var name = UniqueName( "Renamed" );
            user.Item.DisplayName = name;
            // Raised is set up before the save so that the roles reload following the refused
            // rename cannot be missed.
            var reloaded = Raised( h => _controller.AvailableRolesUpdatedSuccessfully += h, h => _controller.AvailableRolesUpdatedSuccessfully -= h );
            vm.SaveEntriesActivatedCommand.Execute( null );
            await reloaded;
            Assert.Contains( _controller.AvailableRoles, r => r.DisplayName == "User" );
            Assert.DoesNotContain( _controller.AvailableRoles, r => r.DisplayName == name );
            // The refused name stays in the editor as an edit until the reset below undoes it.
            Assert.True( user.IsEdited );

            // Selecting updates the reset-for-selected state; whatever set the selection, a change
            // of it is handled once.
            vm.BindableSelectedEntries = new[] { user };
            Assert.True( vm.ResetEntriesForSelectedEnabled );
            var handled = 0;
            // Counts only BindableSelectedEntries notifications; other properties add zero.
            PropertyChangedEventHandler counter = ( s, e ) => handled += e.PropertyName == nameof( vm.BindableSelectedEntries ) ? 1 : 0;
            vm.PropertyChanged += counter;
            // Removing straight from SelectedEntries raises BindableSelectedEntries exactly once.
            vm.SelectedEntries.Remove( user );
            Assert.Equal( 1, handled );
            // The counter is zeroed after clearing the selection, so only the Add below is
            // counted.
            vm.SelectNoneCommand.Execute( null );
            handled = 0;
            vm.SelectedEntries.Add( user );
            vm.PropertyChanged -= counter;
            Assert.Equal( 1, handled );
            // The reset gives the entry back the server's name "User" and clears its edited state.
            vm.ResetEntriesCommand.Execute( false );
            Assert.Equal( "User", user.Item.DisplayName );
            Assert.False( user.IsEdited );
        }

        [Fact]
        public async Task AccountingItemsJob_Create_SetPassword_DeactivateLastActive_Delete()
        {
            var container = _controller.AccountingFields.Single( f => f.TagId == 1 );
            // Made for field 1 for this test only; finally clears it from the locator and disposes
            // it even when an assertion fails.
            var vm = LantavoTrackViewModelLocator.CreateAccountingItemsViewModel( container );
            try
            {
                var name = UniqueName( "Lists item" );
                vm.CreateNewEntryCommand.Execute( null );
                var entry = vm.EditorEntries.Single( e => e.IsNew );
                entry.Item.DisplayName = name;
                vm.SaveEntriesActivatedCommand.Execute( null );
                await Until( () => vm.EditorEntries.Any( e => !e.IsNew && e.Item.DisplayName == name ) );
                Assert.True( container.Items.Single( x => x.DisplayName == name ).IsActive );

                // What the set-password dialog does: set the item's password; once saved it is
                // not kept in the editor.
                var saved = vm.EditorEntries.Single( e => e.Item.DisplayName == name );
                // PasswordSet stays null until a password is entered in the editor, then turns
                // true.
                Assert.Null( saved.PasswordSet );
                saved.Item.Password = "secret";
                Assert.True( saved.PasswordSet );
                Assert.True( saved.IsEdited );
                vm.SaveEntriesActivatedCommand.Execute( null );
                // The edited state clears once the server has the save; after that the password is
                // kept neither in the item nor in the flag.
                await Until( () => !saved.IsEdited );
                Assert.Null( saved.Item.Password );
                Assert.Null( saved.PasswordSet );

                // The others are inactive in the editor only, so this is the last active entry; the
                // field's restriction (Optional) needs no active items, so nobody is asked.
                foreach ( var other in vm.EditorEntries.Where( e => e != saved ) )
                    other.Item.IsActive = false;
                // The toggle changes the listed item at once; the reload tells that the server has it.
                var updated = Raised( h => container.ItemsUpdatedSuccessfully += h, h => container.ItemsUpdatedSuccessfully -= h );
                vm.ToggleActivationCommand.Execute( saved );
                await updated;
                Assert.False( container.Items.Single( x => x.DisplayName == name ).IsActive );
                // The other entries were deactivated in the editor only; the reset takes those
                // edits back.
                vm.ResetDirtyIssues();
                Assert.DoesNotContain( vm.EditorEntries, e => e.IsEdited );

                vm.BindableSelectedEntries = vm.EditorEntries.Where( e => e.Item.DisplayName == name ).ToArray();
                vm.DeleteEntriesCommand.Execute( null );
                // The delete is complete only when neither the field's items nor the editor list
                // have the name.
                await Until( () => container.Items.All( x => x.DisplayName != name ) && vm.EditorEntries.All( e => e.Item.DisplayName != name ) );
            }
            finally
            {
                LantavoTrackViewModelLocator.ClearAccountingItemsViewModel( vm );
                vm.Dispose();
            }
        }

        [Fact]
        public void AccountingItems_NewItemWithoutPasswordIsNotSaved()
        {
            var container = _controller.AccountingFields.Single( f => f.TagId == 2 );
            var vm = LantavoTrackViewModelLocator.CreateAccountingItemsViewModel( container );
            try
            {
                vm.CreateNewEntryCommand.Execute( null );
                var entry = vm.EditorEntries.Single( e => e.IsNew );
                entry.Item.DisplayName = UniqueName( "No password" );
                // With the password null, Password is the only thing that makes the new entry
                // invalid.
                entry.Item.Password = null;
                vm.SaveEntriesActivatedCommand.Execute( null );
                // The refused save leaves Password as the sole invalid property, the entry listed,
                // and the field without such an item.
                Assert.Equal( new[] { "Password" }, entry.InvalidProperties );
                Assert.Contains( entry, vm.EditorEntries );
                Assert.DoesNotContain( container.Items, x => x.DisplayName == entry.Item.DisplayName );
            }
            finally
            {
                LantavoTrackViewModelLocator.ClearAccountingItemsViewModel( vm );
                vm.Dispose();
            }
        }

        [Fact]
        public async Task GroupsJob_AssignARoleToAGroup_SaveKeepsTheOtherGroupsEvenWithAHiddenRole()
        {
            var vm = LantavoTrackViewModelLocator.GroupsViewModelStatic;
            // The pairs resolve the roles that were loaded before the list was built.
            Assert.Same( vm.AvailableRoles.Single( r => r.DisplayName == "Administrator" ), vm.EditorEntries.Single( e => e.Item.GroupName == "Domain Admins" ).Item.Role );
            // A copy of the current mapping, so finally can put it back for the other tests on the
            // shared server.
            var original = _controller.DomainGroupToRoleDictionary.ToDictionary( x => x.Key, x => x.Value );
            // Another administrator maps a group to the role that the list doesn't offer.
            var hidden = new LantavoUserAccountingSetting { DomainGroupToRoleDictionary = { ["Domain Users"] = "ServiceTechnician" }, DomainGroupToRoleDictionaryIsValid = true };
            Assert.True( await _controller.UpdateSettingAsync( hidden ) );
            try
            {
                Assert.DoesNotContain( vm.AvailableRoles, r => r.DisplayName == "ServiceTechnician" );
                // A group mapped to a role the list does not offer still resolves that role's name
                // once the update reaches the editor.
                await Until( () => vm.EditorEntries.Single( e => e.Item.GroupName == "Domain Users" ).Item.ResolveRoleName() == "ServiceTechnician" );
                var entry = vm.EditorEntries.Single( e => e.Item.GroupName == "Print Operators" );
                entry.Item.Role = vm.AvailableRoles.Single( r => r.DisplayName == "User" );
                // Saving is allowed although one entry points at a role the list does not offer.
                Assert.True( vm.SaveEntriesCommandEnabled );
                vm.SaveEntriesCommand.Execute( null );
                await Until( () => _controller.DomainGroupToRoleDictionary.TryGetValue( "Print Operators", out var role ) && role == "User" );
                // The hidden mapping of the other group survives this save.
                Assert.Equal( "ServiceTechnician", _controller.DomainGroupToRoleDictionary["Domain Users"] );
                Assert.False( vm.EditorEntries.Single( e => e.Item.GroupName == "Print Operators" ).IsEdited );
            }
            finally
            {
                // Runs whether or not the assertions passed, so the tests after this one see the
                // mapping as it was.
                await _controller.UpdateSettingAsync( new LantavoUserAccountingSetting { DomainGroupToRoleDictionary = original, DomainGroupToRoleDictionaryIsValid = true } );
            }
        }
    }
}
