/*
 * Drives the TrackSystem view models from the static locator against the fixture's running test
 * server, through controllers resolved from the kernel. The tests check that commands reach the
 * accounting, setting and connection controllers and that view model state follows the result. The
 * view models, culture, active connection, logon and server are shared across tests, so each test
 * restores what it changes in finally blocks. Most tests finish by logging on as administrator
 * again through LantavoTestServer. Awaiting Until with a condition covers effects that arrive only
 * after a command has returned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using De.Lantavo.TrackSystem.ViewModel;
using LantavoClientComponentsPortable.Controllers;
using Ninject;
using Xunit;
using static De.Lantavo.TrackSystem.Tests.UsersJobTests;

namespace De.Lantavo.TrackSystem.Tests
{
    /// <summary>
    /// xUnit injects the fixture shared by the "Jobs" collection, so server, kernel and client
    /// setting persist across these tests, and tests in the collection never run in parallel.
    /// </summary>
    [Collection( "Jobs" )]
    public class ProgramJobTests
    {
        private readonly LantavoJobFixture _fixture;

        public ProgramJobTests( LantavoJobFixture fixture )
        {
            _fixture = fixture;
        }

        /// <summary>
        /// The accounting controller whose state the view models read and the asserts inspect.
        /// </summary>
        private ILantavoUserAccountingController Accounting => _fixture.UserAccountingController;

        [Fact]
        public async Task DomainSetting_SaveReachesController_CheckOpensLdapPort()
        {
            // The locator returns a shared static instance, so edits made here stay visible to
            // other tests until ResetEntryCommand runs in the finally block.
            var vm = LantavoTrackViewModelLocator.DomainSettingViewModelStatic;
            var item = vm.EditorEntry.Item;
            try
            {
                item.DomainServerName = "127.0.0.1";
                item.DomainContainer = "OU=Jobs,DC=example,DC=com";
                item.DomainUserName = "binder";
                item.DomainPassword = "secret";
                item.DomainUseSsl = true;
                item.DomainCardNumberFieldName = "employeeNumber";
                vm.SaveEntryCommand.Execute( null );
                // The save command is already disabled when Execute returns, before the controller
                // has been updated.
                Assert.False( vm.SaveEntryCommandEnabled );
                // The controller is updated asynchronously; the card number field maps the typed
                // attribute name to the CardNumber property.
                await Until( () => Accounting.DomainAttributeToPropertyDictionary.TryGetValue( "employeeNumber", out var p ) && p == "CardNumber" );
                // A true DomainUseSsl is stored as Mandatory.
                Assert.Equal( ("127.0.0.1", "OU=Jobs,DC=example,DC=com", "binder", (LantavoSslUsage?)LantavoSslUsage.Mandatory),
                    (Accounting.DomainServerName, Accounting.DomainContainer, Accounting.DomainUserName, Accounting.DomainSslUsage) );
                // The mapping also holds mail to Email, which this edit does not set.
                Assert.Equal( "Email", Accounting.DomainAttributeToPropertyDictionary["mail"] );
                // the own save clears the typed password, which disables the check until it is typed again
                await Until( () => item.DomainPassword == null && !vm.CheckDomainConnectionCommandEnabled );

                // SSL: port 636, where nothing listens
                item.DomainPassword = "secret";
                // Typing the password again enables the check.
                Assert.True( vm.CheckDomainConnectionCommandEnabled );
                vm.CheckDomainConnectionCommand.Execute( null );
                // The check ends in IsError because nothing answers on the SSL port.
                await Until( () => vm.CheckDomainConnectionCommandStatus == LantavoConnectionTestState.IsError );

                // Listens on the plain LDAP port on loopback so the check without SSL can succeed;
                // if binding fails, the listener is set to null and the success check is skipped.
                var listener = new TcpListener( IPAddress.Loopback, 389 );
                try
                {
                    listener.Start();
                }
                catch ( SocketException )
                {
                    listener = null;
                }
                try
                {
                    item.DomainUseSsl = false;
                    // Changing DomainUseSsl resets the check status to Unknown, so a result from
                    // the old settings is not shown.
                    Assert.Equal( LantavoConnectionTestState.Unknown, vm.CheckDomainConnectionCommandStatus );
                    if ( listener != null )
                    {
                        vm.CheckDomainConnectionCommand.Execute( null );
                        await Until( () => vm.CheckDomainConnectionCommandStatus == LantavoConnectionTestState.IsOk );
                    }
                }
                finally
                {
                    listener?.Stop();
                }

                // an empty card field drops the mapping; SSL off is stored as Off
                item.DomainCardNumberFieldName = string.Empty;
                vm.SaveEntryCommand.Execute( null );
                await Until( () => !Accounting.DomainAttributeToPropertyDictionary.Values.Contains( "CardNumber" ) );
                Assert.Equal( LantavoSslUsage.Off, Accounting.DomainSslUsage );
                // After the save is applied, the entry no longer counts as edited.
                Assert.False( vm.EditorEntry.IsEdited );
            }
            finally
            {
                // Runs even when an assert fails, so the shared view model does not carry edits
                // into other tests.
                vm.ResetEntryCommand.Execute( null );
            }
        }

        [Fact]
        public void JoinLeaveDomain_StartSends_ApplyStateFollowsServer()
        {
            var vm = LantavoTrackViewModelLocator.DomainSettingViewModelStatic;
            var settings = _fixture.Kernel.Get<ILantavoSettingController>();
            var seen = new List<LantavoIdleProgressState>();
            var recipient = new object();
            // Records the start command's status at the moment the join/leave message is
            // delivered.
            WeakReferenceMessenger.Default.Register<LantavoJoiningAndLeavingDomainSettingMessageObject>( recipient, ( r, m ) => seen.Add( vm.JoiningAndLeavingDomainStartCommandStatus ) );
            try
            {
                vm.JoiningAndLeavingDomainStartCommand.Execute( null );
                // The message is delivered during Execute while the status is IsBusy, and the
                // status is back to CanStart once Execute returns.
                Assert.Equal( new[] { LantavoIdleProgressState.IsBusy }, seen );
                Assert.Equal( LantavoIdleProgressState.CanStart, vm.JoiningAndLeavingDomainStartCommandStatus );
                Assert.Equal( LantavoConnectionTestState.Unknown, vm.JoiningAndLeavingDomainApplyCommandStatus );
            }
            finally
            {
                // Removes the handler so it cannot record messages sent by later tests.
                WeakReferenceMessenger.Default.UnregisterAll( recipient );
                vm.ResetEntryCommand.Execute( null );
            }

            // joining needs name, user and password; leaving needs no name
            vm.DomainControlUserName = "joiner";
            vm.DomainControlUserPassword = "pw";
            // A name made only of whitespace counts as missing.
            vm.DomainName = " ";
            Assert.False( vm.JoiningAndLeavingDomainApplyCommandEnabled );
            vm.DomainName = "jobs.example";
            Assert.True( vm.JoiningAndLeavingDomainApplyCommandEnabled );

            // At this point the user has a name but no password, so the join below must be
            // refused.
            var user = LantavoSecureUserSetting.Create();
            user.UserName = vm.DomainControlUserName;
            Assert.False( settings.JoinDomainOrWorkgroup( vm.DomainName, user ) );
            // a refused join keeps the typed name
            Assert.Equal( ("jobs.example", false), (vm.DomainName, vm.DomainJoined) );
            user.SetPassword( vm.DomainControlUserPassword );
            var left = false;
            try
            {
                Assert.True( settings.JoinDomainOrWorkgroup( vm.DomainName, user ) );
                Assert.True( vm.DomainJoined );
                // Once the domain is joined, the domain name field is disabled.
                Assert.False( vm.DomainNameIsEnabled );
                vm.DomainName = null;
                // While joined, apply means leave, so it stays enabled with no name.
                Assert.True( vm.JoiningAndLeavingDomainApplyCommandEnabled );
            }
            finally
            {
                // Always leaves the domain so later tests start unjoined; the result is checked
                // after the finally block.
                left = settings.UnjoinDomainOrWorkgroup( user );
            }
            Assert.True( left );
            Assert.False( vm.DomainJoined );
            Assert.True( vm.DomainNameIsEnabled );
        }

        [Fact]
        public async Task ServerStatus_FollowsConnection_AndLanguage()
        {
            var vm = LantavoTrackViewModelLocator.ServerStatusViewModelStatic;
            var connection = _fixture.Kernel.Get<ILantavoConnectionController>();
            // Item2[1] of the tuple holds the server version that the status text embeds, with
            // "Test" as the connection name.
            var version = connection.ServerStatusTextTuple.Item2[1];
            Assert.True( vm.IsLoggedOn );
            Assert.Equal( $"Connected to Test (server version {version})", vm.ServerStatusText );

            var changed = 0;
            // Counts only ServerStatusText notifications.
            vm.PropertyChanged += ( s, e ) => changed += e.PropertyName == nameof( vm.ServerStatusText ) ? 1 : 0;
            var rolesVm = LantavoTrackViewModelLocator.UsersViewModelStatic;
            var name = "CJob" + Guid.NewGuid().ToString( "N" );
            // The Guid makes the role name unique across runs, and the "CJob" prefix sorts it
            // before "User" in English.
            await Accounting.SaveOrDeleteRolesAsync( new[] { new LantavoRole { DisplayName = name, IsActive = true } }, null );
            // Index of the new role minus index of "User" in AvailableRoles; a negative value
            // means the new role comes first.
            Func<int> delta = () => rolesVm.AvailableRoles.IndexOf( rolesVm.AvailableRoles.Single( x => x.DisplayName == name ) )
                - rolesVm.AvailableRoles.IndexOf( rolesVm.AvailableRoles.Single( x => x.DisplayName == "User" ) );
            try
            {
                Assert.True( delta() < 0 );
                LantavoLocalization.SetCurrentCulture( "de-DE", false );
                Assert.Equal( $"Verbunden mit Test (Serverversion {version})", vm.ServerStatusText );
                // The language switch raises exactly one ServerStatusText notification.
                Assert.Equal( 1, changed );
                // "User" reads "Benutzer" now and moves before the new role
                Assert.True( delta() > 0 );
            }
            finally
            {
                // Restores English and deletes the test role, even when an assert failed.
                LantavoLocalization.SetCurrentCulture( "en-US", false );
                await Accounting.SaveOrDeleteRolesAsync( null, Accounting.AvailableRoles.Where( x => x.DisplayName == name ).ToList() );
            }

            // a server that doesn't answer: logged off with a failure text, then back
            var setting = _fixture.ClientSetting;
            // Port 1 on loopback has no server; the name suffix keeps the setting unique.
            setting.ConnectionSettings.Add( new LantavoClientConnectionSetting { DisplayName = "Dead" + name, ServerHost = "127.0.0.1:1" } );
            try
            {
                // Activating the setting reconnects, and the failure text shows both the name and
                // the host.
                setting.SetActiveConnectionSetting( "Dead" + name );
                await Until( () => vm.ServerStatusText == $"No connection to Dead{name} (127.0.0.1:1)" );
                Assert.False( vm.IsLoggedOn );
                // The failed connection clears the authentication.
                Assert.Null( Accounting.Authentication );
            }
            finally
            {
                setting.SetActiveConnectionSetting( "Test" );
                // Switching back alone does not log on again, so the administrator logon is
                // restored explicitly.
                await LantavoTestServer.LogOnAdministratorAsync( _fixture.Kernel );
            }
            Assert.True( vm.IsLoggedOn );
        }

        [Fact]
        public async Task LogOn_FeaturesFollowClaims()
        {
            var logOn = LantavoTrackViewModelLocator.LogOnViewModelStatic;
            var domain = LantavoTrackViewModelLocator.DomainSettingViewModelStatic;
            var status = LantavoTrackViewModelLocator.ServerStatusViewModelStatic;
            try
            {
                logOn.UserName = "Guest";
                logOn.Password = "wrong";
                await logOn.LogOnCommand.ExecuteAsync( null );
                Assert.True( logOn.LogOnFailed );
                // A failed logon keeps the previous Administrator authentication in place.
                Assert.Equal( "Administrator", Accounting.Authentication.User.DisplayName );

                logOn.Password = "guest";
                await logOn.LogOnCommand.ExecuteAsync( null );
                Assert.False( logOn.LogOnFailed );
                // A successful logon clears the typed password.
                Assert.Null( logOn.Password );
                // Guest's claims leave the domain setting feature disabled and server status
                // enabled.
                Assert.False( domain.IsFeatureEnabled );
                Assert.True( status.IsFeatureEnabled );
            }
            finally
            {
                logOn.UserName = "Administrator";
                logOn.Password = "admin";
                // Logs on as administrator again so later tests see all features.
                await logOn.LogOnCommand.ExecuteAsync( null );
            }
            Assert.True( domain.IsFeatureEnabled );
        }

        [Fact]
        public async Task AfterTheServerRestartsTheNextCallAsksForTheLogOnWindow()
        {
            // Precondition: an active session exists before the restart.
            Assert.True( LantavoTrackViewModelLocator.LogOnViewModelStatic.IsLoggedOn );
            var recipient = new object();
            var asked = 0;
            // Counts authentication messages, which ask for the logon window.
            WeakReferenceMessenger.Default.Register<LantavoAuthenticationMessageObject>( recipient, ( r, m ) => asked++ );
            try
            {
                await _fixture.RestartServerAsync();
                // After the restart the call fails with HttpRequestException, and exactly one
                // authentication message is sent.
                await Assert.ThrowsAsync<HttpRequestException>( () => Accounting.CheckDomainConnectionAsync( new LantavoDomainSetting() ) );
                Assert.Equal( 1, asked );
            }
            finally
            {
                WeakReferenceMessenger.Default.UnregisterAll( recipient );
                await LantavoTestServer.LogOnAdministratorAsync( _fixture.Kernel );
            }
        }

        [Fact]
        public async Task ConnectionSetting_AddAndEdit_AreStored()
        {
            var vm = LantavoTrackViewModelLocator.ClientConnectionSettingControlViewModelStatic;
            var setting = _fixture.ClientSetting;
            var name = "Job" + Guid.NewGuid().ToString( "N" );
            // A null original means a new connection setting is being added.
            vm.SetOriginalConnectionSetting( null );
            vm.DisplayName = "Test";
            vm.ServerHost = "127.0.0.1:2";
            // "Test" is already taken by the fixture's active connection, so save stays disabled
            // until the name is unique.
            Assert.False( vm.SaveCommand.CanExecute( null ) );
            vm.DisplayName = name;
            vm.SaveCommand.Execute( null );
            var added = setting.ConnectionSettings.Single( x => x.DisplayName == name );

            // With an original set, saving writes the changes into that same instance.
            vm.SetOriginalConnectionSetting( added );
            vm.DisplayName = name + "b";
            vm.ServerHost = "127.0.0.1:3";
            vm.SaveCommand.Execute( null );
            Assert.Equal( (name + "b", "127.0.0.1:3"), (added.DisplayName, added.ServerHost) );
            // A new controller reads the stored setting, which shows the edit was persisted and
            // not only held in memory.
            var stored = new LantavoClientSettingController<LantavoTrackClientSetting>().ClientSetting;
            Assert.Contains( stored.ConnectionSettings, x => x.DisplayName == name + "b" && x.ServerHost == "127.0.0.1:3" );

            // editing the active one keeps it active and logs on again
            var test = setting.ActiveConnectionSetting;
            vm.SetOriginalConnectionSetting( test );
            try
            {
                vm.SaveCommand.Execute( null );
                Assert.Same( test, setting.ActiveConnectionSetting );
            }
            finally
            {
                // Restores the administrator logon whatever the save did to the session.
                await LantavoTestServer.LogOnAdministratorAsync( _fixture.Kernel );
            }
        }

        [Fact]
        public async Task SilentImport_ParsesFilesAndSavesAsApp()
        {
            // The unique id keeps imported names from clashing with earlier runs.
            var id = Guid.NewGuid().ToString( "N" );
            // The trailing "/" lets file names be appended directly.
            var dir = Directory.CreateTempSubdirectory().FullName + "/";
            File.WriteAllText( dir + "r", $"JobRole{id},true,User administration;CAD client\n" );
            // "sep=;" switches this file to ';' between fields, while the roles field still lists
            // "User" and "NoSuchRole" separated by ','.
            File.WriteAllText( dir + "u", $"sep=;\nJobUser{id};true;Doe;Jo;jo@example.com;42;;User,NoSuchRole;pw\n" );
            // a blank first line, where lists are separated by ';', leaves ',' in force
            File.WriteAllText( dir + "a", $"\nJobItem{id},false,\n" );

            // Feature names are resolved by display name; a name that is not found yields null.
            var roles = LantavoImportExportTools.TryImportFromCsv<LantavoRole>( dir + "r", null, ( line, first, second ) =>
                LantavoImportExportTools.ConvertRoleFromLine( line, first, second, n => Accounting.AvailableFeatures.FirstOrDefault( x => x.DisplayName == n ) ) );
            var users = LantavoImportExportTools.TryImportFromCsv<LantavoUser>( dir + "u", null, ( line, first, second ) =>
                LantavoImportExportTools.ConvertUserFromLine( line, first, second, n => Accounting.AvailableRoles.FirstOrDefault( x => x.DisplayName == n ) ) );
            var culture = CultureInfo.CurrentCulture;
            // The culture is switched only for the item import and restored right after, so the
            // other imports and later code run under the original culture.
            CultureInfo.CurrentCulture = new CultureInfo( "de-DE" );
            var items = LantavoImportExportTools.TryImportFromCsv<LantavoAccountingItem>( dir + "a", null, LantavoImportExportTools.ConvertAccountingItemFromLine );
            CultureInfo.CurrentCulture = culture;
            Assert.True( roles.Succeeded && users.Succeeded && items.Succeeded );
            // The unknown role "NoSuchRole" produces a warning, but the import still succeeds.
            Assert.True( users.Warning );

            await Accounting.SaveOrDeleteRolesAsync( roles.Items, null );
            await Accounting.SaveOrDeleteUsersAsync( users.Items, null );
            var role = Accounting.AvailableRoles.Single( x => x.DisplayName == "JobRole" + id );
            // Features imported by display name are stored by key; both keys are sorted before
            // comparing.
            Assert.Equal( new[] { "CadClient", "UserAdmin" }, role.Features.Select( x => x.Key ).OrderBy( x => x ) );
            var user = Accounting.VisibleUsers.Single( x => x.DisplayName == "JobUser" + id );
            // Only "User" resolved, so the user ends up with a single role.
            Assert.Equal( ("Doe", "42", "User"), (user.LastName, user.CardNumber, user.Roles.Single().DisplayName) );

            // overwrite: the field keeps only the imported items; then the old ones come back
            var field = Accounting.AccountingFields.Single( x => x.TagId == 1 );
            // The old items are copied without Id so they can be saved as new items after the
            // originals are deleted.
            var old = field.Items.Select( x => new LantavoAccountingItem { DisplayName = x.DisplayName, IsActive = x.IsActive } ).ToList();
            // Saving the imported items while deleting every current one replaces the field's
            // contents.
            await Accounting.SaveOrDeleteAccountingItemsAsync( items.Items, field.Items.ToList(), field.TagId );
            try
            {
                Assert.Equal( new[] { ("JobItem" + id, false) }, field.Items.Select( x => (x.DisplayName, x.IsActive) ) );
            }
            finally
            {
                // Puts the old items back and deletes the imported ones, even when the assert
                // fails.
                await Accounting.SaveOrDeleteAccountingItemsAsync( old, field.Items.ToList(), field.TagId );
            }
            // The restored names come back in their original order.
            Assert.Equal( old.Select( x => x.DisplayName ), field.Items.Select( x => x.DisplayName ) );
        }
    }
}
