/*
 * Exercises the shared users view model from the locator and the user accounting controller from
 * its Ninject kernel, end to end: creating, saving, toggling, resetting, validating, deleting, and
 * CSV export and import of users. Both objects are static and shared by every test, so each test
 * makes its names unique and deletes what it saved. Until polls a condition and Raised awaits the
 * next event; they are the only way the tests learn that asynchronous commands have finished.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.TrackSystem.ViewModel;
using Ninject;
using Xunit;

namespace De.Lantavo.TrackSystem.Tests
{
    /// <summary>
    /// The users jobs through the users and user import view models of the locator.
    /// </summary>
    [Collection( "Jobs" )]
    public class UsersJobTests
    {
        /// <summary>
        /// Same instance on every access, so editor entries left dirty by one test are seen by the
        /// next.
        /// </summary>
        private static LantavoUsersViewModel Vm => LantavoTrackViewModelLocator.UsersViewModelStatic;

        private static ILantavoUserAccountingController Controller => LantavoTrackViewModelLocator.Kernel.Get<ILantavoUserAccountingController>();

        /// <summary>
        /// Waits up to 15 s until the condition holds; a list changed meanwhile counts as not yet.
        /// The wait resumes on no context, so it may also be waited for blocking.
        /// </summary>
        internal static async Task Until( Func<bool> condition )
        {
            // 150 tries with a 100 ms pause gives the 15 s limit.
            for ( var i = 0; i < 150; i++ )
            {
                try
                {
                    // A list changed while LINQ enumerates it throws InvalidOperationException; it
                    // is swallowed and the condition is retried.
                    if ( condition() )
                    {
                        return;
                    }
                }
                catch ( InvalidOperationException )
                {
                }
                await Task.Delay( 100 ).ConfigureAwait( false );
            }
            Assert.Fail( "The condition did not hold within 15 s." );
        }

        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so names from other runs never
        /// collide.
        /// </summary>
        private static string Unique( string prefix ) => prefix + Guid.NewGuid().ToString( "N" );

        /// <summary>
        /// Reads the controller's list, not the editor, so null means the user is not stored.
        /// </summary>
        private static LantavoUser Stored( string name ) => Controller.VisibleUsers.FirstOrDefault( u => u.DisplayName == name );

        private static LantavoRole Role( string name ) => Controller.AvailableRoles.First( r => r.DisplayName == name );

        private static LantavoUserEditorEntry NewEntry( string name, params string[] roles )
        {
            // The command appends a new entry; the last new one is taken as the one just made.
            Vm.CreateNewEntryCommand.Execute( null );
            var entry = Vm.EditorEntries.Last( e => e.IsNew );
            entry.Item.DisplayName = name;
            entry.Item.Password = "secret";
            foreach ( var role in roles )
            {
                // First throws if the view model offers no role of that name.
                entry.Item.Roles.Add( Vm.AvailableRoles.First( r => r.DisplayName == role ) );
            }
            return entry;
        }

        private static async Task<LantavoUserEditorEntry> Saved( string name )
        {
            // Requiring that no new entry remains makes sure the save converted every pending
            // entry, not just this one.
            await Until( () => Vm.EditorEntries.Any( e => !e.IsNew && e.Item.DisplayName == name ) && !Vm.EditorEntries.Any( e => e.IsNew ) );
            return Vm.EditorEntries.Single( e => e.Item.DisplayName == name );
        }

        private static async Task Delete( params LantavoUserEditorEntry[] entries )
        {
            var names = entries.Select( e => e.Item.DisplayName ).ToArray();
            // The delete command acts on the selection, so it must be set first.
            Vm.BindableSelectedEntries = entries;
            Vm.DeleteEntriesCommand.Execute( null );
            // Waits for both the controller and the editor, since they update separately.
            await Until( () => names.All( n => Stored( n ) == null && Vm.EditorEntries.All( e => e.Item.DisplayName != n ) ) );
        }

        /// <summary>
        /// Completes when the event is next raised, within 15 s.
        /// </summary>
        internal static Task Raised( Action<EventHandler> add, Action<EventHandler> remove )
        {
            // Continuations run asynchronously, so the awaiting test never runs inside the code
            // that raised the event.
            var raised = new TaskCompletionSource( TaskCreationOptions.RunContinuationsAsynchronously );
            EventHandler handler = null;
            handler = ( sender, e ) =>
            {
                // Unsubscribes first, so the handler fires once even if the event is raised again.
                remove( handler );
                raised.TrySetResult();
            };
            add( handler );
            // WaitAsync throws TimeoutException if the event is not raised within 15 s.
            return raised.Task.WaitAsync( TimeSpan.FromSeconds( 15 ) );
        }

        private static Task Reloaded() => Raised( h => Controller.VisibleUsersUpdatedSuccessfully += h, h => Controller.VisibleUsersUpdatedSuccessfully -= h );

        [Fact]
        public async Task CreatesUsersSavedActiveOrInactiveTogglesAndDeletesThem()
        {
            string active = Unique( "job-active-" ), inactive = Unique( "job-inactive-" );
            var created = NewEntry( active, "User" );
            Assert.True( created.IsEditable && created.Item.AllowRename && created.Item.AllowChangeRoles );
            Vm.SaveEntriesActivatedCommand.Execute( null );
            var activeEntry = await Saved( active );
            NewEntry( inactive, "User" );
            Vm.SaveEntriesInactivatedCommand.Execute( null );
            var inactiveEntry = await Saved( inactive );
            Assert.True( Stored( active ).IsActive );
            Assert.False( Stored( inactive ).IsActive );
            Assert.Equal( "User", Stored( active ).Roles.Single().DisplayName );

            // Subscribes before the command runs, so a reload finishing quickly is not missed.
            var reloaded = Reloaded();
            Vm.ToggleActivationCommand.Execute( inactiveEntry );
            await reloaded;
            Assert.True( Stored( inactive ).IsActive );

            await Delete( activeEntry, inactiveEntry );
        }

        [Fact]
        public void ResetUndoesEditsAndDiscardingDropsNewEntries()
        {
            // Relies on an Administrator user already existing.
            var entry = Vm.EditorEntries.First( e => e.Item.DisplayName == "Administrator" );
            var lastName = entry.Item.LastName;
            entry.Item.LastName = "Changed";
            var created = NewEntry( Unique( "job-reset-" ), "User" );
            Assert.True( entry.IsEdited );
            // After the reset the new entry stays in the list but is emptied, with no name and no
            // roles.
            Vm.ResetEntriesCommand.Execute( false );
            Assert.Equal( lastName, entry.Item.LastName );
            Assert.False( entry.IsEdited );
            Assert.Equal( ( "", 0 ), ( created.Item.DisplayName, created.Item.Roles.Count ) );
            // Removing the emptied new entry is a separate step from the reset.
            Vm.ResetDirtyIssues();
            Assert.DoesNotContain( created, Vm.EditorEntries );
        }

        [Fact]
        public async Task AnInvalidNewUserBlocksTheWholeSave()
        {
            var name = Unique( "job-valid-" );
            var valid = NewEntry( name, "User" );
            // No name, no roles and no password, giving exactly the three invalid properties
            // asserted below.
            var invalid = NewEntry( "" );
            invalid.Item.Password = null;
            Vm.SaveEntriesActivatedCommand.Execute( null );
            // The busy cursor clearing marks the end of the save attempt.
            await Until( () => !LantavoWaitCurser.IsBusy );
            Assert.False( invalid.IsValid );
            Assert.Equal( new[] { "DisplayName", "Password", "Roles" }, invalid.InvalidProperties );
            Assert.Contains( valid, Vm.EditorEntries );
            // The valid entry was not stored either: one invalid entry stops the whole save.
            Assert.Null( Stored( name ) );
            // Clears both pending entries so later tests start clean.
            Vm.ResetDirtyIssues();
        }

        /// <summary>
        /// Rows are matched to the users by name: append and overwrite save every row and lose no
        /// user, and the Administrator keeps its password.
        /// </summary>
        [Fact]
        public async Task ExportedUsersAreImportedBackWithAppendAndOverwrite()
        {
            var name = Unique( "job-csv-" );
            // Two roles, to check that a list of roles survives the round trip.
            var entry = NewEntry( name, "User", "Administrator" );
            entry.Item.LastName = "Berg";
            entry.Item.Email = "berg@example.org";
            entry.Item.CardNumber = "C1";
            Vm.SaveEntriesInactivatedCommand.Execute( null );
            entry = await Saved( name );
            var path = Path.GetTempFileName();
            Assert.True( LantavoImportExportTools.TryExportToCsv( path, Vm.VisibleItems, null, LantavoImportExportTools.ConvertUserToLine ).Succeeded );
            // Snapshot taken while the new user still exists, so the overwrite below must restore
            // exactly this set.
            var names = Controller.VisibleUsers.Select( u => u.DisplayName ).OrderBy( n => n ).ToList();
            await Delete( entry );

            var import = LantavoImportExportTools.TryImportFromCsv( path, null,
                ( line, first, second ) => LantavoImportExportTools.ConvertUserFromLine( line, first, second, n => Controller.AvailableRoles.FirstOrDefault( r => r.DisplayName == n ) ) );
            File.Delete( path );
            Assert.True( import.Succeeded );
            Assert.False( import.Warning );
            // Passing null for existing users appends; Item2 is the success of each row.
            Assert.All( await Controller.SaveOrDeleteUsersAsync( import.Items, null ), r => Assert.True( r.Item2 ) );
            var user = Stored( name );
            Assert.Equal( ( false, "Berg", "berg@example.org", "C1" ), ( user.IsActive, user.LastName, user.Email, user.CardNumber ) );
            Assert.Equal( new[] { "Administrator", "User" }, user.Roles.Select( r => r.DisplayName ).OrderBy( n => n ) );
            // Passing the current users makes rows overwrite users of the same name; the following
            // check shows no user was lost or doubled.
            Assert.All( await Controller.SaveOrDeleteUsersAsync( import.Items, Controller.VisibleUsers.ToList() ), r => Assert.True( r.Item2 ) );
            Assert.Equal( names, Controller.VisibleUsers.Select( u => u.DisplayName ).OrderBy( n => n ) );
            // The Administrator row was saved again, yet the password still authenticates.
            Assert.True( await Controller.TryAuthenticateUserAsync( new LantavoCredential { Identifier = "Administrator", Password = "admin" } ) );
            await Delete( await Saved( name ) );
        }

        [Fact]
        public void ImportDropsWrongLinesAndWarnsOfUnknownRoles()
        {
            var path = Path.GetTempFileName();
            // After the separator line, the first two rows must be dropped; the last has an empty
            // second field and names one unknown role.
            File.WriteAllLines( path, new[] { "sep=;", ";True", "x;maybe", "good;;Berg;Anna;;;;User,Nobody;pw" } );
            var import = LantavoImportExportTools.TryImportFromCsv( path, null,
                ( line, first, second ) => LantavoImportExportTools.ConvertUserFromLine( line, first, second, n => Controller.AvailableRoles.FirstOrDefault( r => r.DisplayName == n ) ) );
            File.Delete( path );
            var user = Assert.Single( import.Items );
            // The warning comes from the unknown role, not from the dropped rows.
            Assert.True( import.Warning );
            // An empty activity field yields an active user here.
            Assert.Equal( ( "good", true, "Berg", "pw" ), ( user.DisplayName, user.IsActive, user.LastName, user.Password ) );
            // The unknown role is left out and the known one kept.
            Assert.Equal( "User", user.Roles.Single().DisplayName );
        }

        /// <summary>
        /// The locator's message handler also opens the WPF import window, which can't load here;
        /// the users are handed on as it does.
        /// </summary>
        [Fact]
        public async Task UserImportSavesOnlyTheUsersMarkedActive()
        {
            LantavoUser chosen = new LantavoUser { DisplayName = Unique( "job-import-" ) }, other = new LantavoUser { DisplayName = Unique( "job-skip-" ) };
            chosen.Roles.Add( Role( "User" ) );
            other.Roles.Add( Role( "User" ) );
            var vm = LantavoTrackViewModelLocator.UserImportViewModelStatic;
            // Replaces whatever an earlier use of the shared view model left in the list.
            vm.Users.ClearAndAdd( new[] { chosen, other } );
            // Marked after adding; only marked users are saved, and the command is enabled once
            // one is marked.
            chosen.IsActive = true;
            Assert.True( vm.SaveUsersCommandEnabled );
            vm.SaveUsersCommand.Execute( null );
            await Until( () => Stored( chosen.DisplayName ) != null );
            // The unmarked user was not saved.
            Assert.Null( Stored( other.DisplayName ) );
            await Delete( await Saved( chosen.DisplayName ) );
        }
    }
}
