using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Server;
using LantavoClientComponentsPortable.Controllers;
using Ninject;
using Xunit;

namespace De.Lantavo.TrackSystem.Tests
{
    /// <summary>
    /// The controller operations the program's jobs use, against the server stand-in.
    /// </summary>
    [Collection( "Controllers" )]
    public class ControllerTests : IAsyncLifetime
    {
        private readonly LantavoTestServer _server = new LantavoTestServer();

        public Task InitializeAsync() => _server.InitializeAsync();

        public Task DisposeAsync() => _server.DisposeAsync();

        private async Task<ILantavoUserAccountingController> AdministratorAsync()
        {
            return ( await _server.ConnectAsync( true ) ).Get<ILantavoUserAccountingController>();
        }

        private static LantavoCredential Credential( string identifier, string password )
        {
            return new LantavoCredential { Identifier = identifier, Password = password };
        }

        [Fact]
        public async Task LogOn_ToActiveConnectionsServer_RaisesLogOnSuccessful()
        {
            var kernel = LantavoTestServer.CreateKernel();
            var connection = kernel.Get<ILantavoConnectionController>();
            var loggedOn = new TaskCompletionSource<bool>();
            connection.LogOnSuccessful += ( s, e ) => loggedOn.TrySetResult( connection.IsLoggedOn );

            _server.Activate( kernel );

            Assert.True( await loggedOn.Task.WaitAsync( TimeSpan.FromSeconds( 10 ) ) );
            Assert.Equal( "_ServerStatus_Connected", connection.ServerStatusTextTuple.Item1 );
        }

        [Fact]
        public async Task Authenticate_WithRightPassword_ClaimsFollowTheRolesFeatures()
        {
            var controller = ( await _server.ConnectAsync( false ) ).Get<ILantavoUserAccountingController>();

            Assert.True( await controller.TryAuthenticateUserAsync( Credential( "guest", "guest" ) ) );

            var userRole = controller.AvailableRoles.Single( x => x.DisplayName == "User" );
            Assert.Equal( userRole.Features.Select( x => x.Key ).OrderBy( x => x ), controller.Authentication.Claims.OrderBy( x => x ) );
            Assert.Equal( "Guest", controller.Authentication.User.DisplayName );
            Assert.True( controller.ConnectionFinalizationTask.IsCompleted );
        }

        [Fact]
        public async Task SaveOrDeleteUsers_AnswersPerItem_ReloadsAndKeepsThePassword()
        {
            var controller = await AdministratorAsync();
            var reloads = 0;
            controller.VisibleUsersUpdatedSuccessfully += ( s, e ) => reloads++;
            var alice = new LantavoUser { Id = -1, DisplayName = "Alice", Password = "pw", IsActive = true };
            alice.Roles.Add( controller.AvailableRoles.Single( x => x.DisplayName == "User" ) );

            Assert.Equal( new[] { (-1, true) }, await controller.SaveOrDeleteUsersAsync( new[] { alice }, null ) );
            var saved = controller.VisibleUsers.Single( x => x.DisplayName == "Alice" );
            Assert.Equal( "User", saved.Roles.Single().DisplayName );
            Assert.Equal( 1, reloads );
            var other = ( await _server.ConnectAsync( false ) ).Get<ILantavoUserAccountingController>();
            Assert.True( await other.TryAuthenticateUserAsync( Credential( "Alice", "pw" ) ) );

            Assert.Equal( new[] { (saved.Id, true) }, await controller.SaveOrDeleteUsersAsync( null, new[] { saved } ) );
            Assert.DoesNotContain( controller.VisibleUsers, x => x.DisplayName == "Alice" );
        }

        [Fact]
        public async Task SaveOrDeleteRoles_AnswersPerItem_BuiltInRoleKeepsItsName()
        {
            var controller = await AdministratorAsync();
            var role = new LantavoRole { Id = -1, DisplayName = "Accountant", IsActive = true };
            role.Features.Add( controller.AvailableFeatures.Single( x => x.Key == "Accounting" ) );
            var administrator = new LantavoRole();
            administrator.CopyContentFrom( controller.AvailableRoles.Single( x => x.Id == 1 ), LantavoFullPartialMode.Full );
            administrator.DisplayName = "Boss";

            Assert.Equal( new[] { (-1, true), (1, false) }, await controller.SaveOrDeleteRolesAsync( new[] { role, administrator }, null ) );

            var saved = controller.AvailableRoles.Single( x => x.DisplayName == "Accountant" );
            Assert.Equal( "Accounting", saved.Features.Single().Key );
            Assert.Contains( controller.AvailableRoles, x => x.DisplayName == "Administrator" );
            Assert.Equal( new[] { (saved.Id, true) }, await controller.SaveOrDeleteRolesAsync( null, new[] { saved } ) );
            Assert.DoesNotContain( saved, controller.AvailableRoles );
        }

        [Fact]
        public async Task SaveOrDeleteAccountingItems_AnswersPerItem_AndReloadsTheField()
        {
            var controller = await AdministratorAsync();
            var field = controller.AccountingFields.Single( x => x.TagId == 1 );
            var reloads = 0;
            field.ItemsUpdatedSuccessfully += ( s, e ) => reloads++;

            var results = await controller.SaveOrDeleteAccountingItemsAsync( new[] { new LantavoAccountingItem { Id = -1, DisplayName = "4000 Service", IsActive = true } }, null, 1 );

            Assert.Equal( new[] { (-1, true) }, results );
            var saved = field.Items.Single( x => x.DisplayName == "4000 Service" );
            Assert.Equal( 1, reloads );
            Assert.Equal( new[] { (saved.Id, true) }, await controller.SaveOrDeleteAccountingItemsAsync( null, new[] { saved }, 1 ) );
            Assert.DoesNotContain( saved, field.Items );
        }

        [Fact]
        public async Task UpdateSetting_RenamesAndRestrictsOnlyTheGivenFields()
        {
            var controller = await AdministratorAsync();
            var field = controller.AccountingFields.Single( x => x.TagId == 2 );

            Assert.True( await controller.UpdateSettingAsync( new LantavoUserAccountingSetting
            {
                EnforceSecuredPrint = true,
                FieldNames = { [2] = "Order" },
                FieldRestriction = { [2] = LantavoAccountingFieldRestriction.Mandatory }
            } ) );

            Assert.Same( field, controller.AccountingFields.Single( x => x.TagId == 2 ) );
            Assert.Equal( ("Order", LantavoAccountingFieldRestriction.Mandatory), (field.DisplayName, field.Restriction) );
            Assert.Equal( "Cost centre", controller.AccountingFields.Single( x => x.TagId == 1 ).DisplayName );
            Assert.True( controller.EnforceSecuredPrint );
        }

        [Fact]
        public async Task UpdateSetting_DomainValuesAndValidMappings_ReplaceTheServers()
        {
            var controller = await AdministratorAsync();
            var updated = 0;
            controller.DomainSettingsUpdated += ( s, e ) => updated++;
            var setting = new LantavoUserAccountingSetting
            {
                DomainServerName = "dc.example.test",
                DomainPassword = "secret",
                DomainSslUsage = LantavoSslUsage.Mandatory,
                DomainAttributeToPropertyDictionaryIsValid = true,
                DomainGroupToRoleDictionaryIsValid = true
            };
            setting.DomainAttributeToPropertyDictionary["employeeID"] = nameof( LantavoDomainUserProperties.CardNumber );
            setting.DomainGroupToRoleDictionary["Domain Users"] = "User";

            Assert.True( await controller.UpdateSettingAsync( setting ) );
            Assert.True( await controller.UpdateSettingAsync( new LantavoUserAccountingSetting { DomainContainer = "ou=staff" } ) );

            Assert.Equal( ("dc.example.test", "ou=staff", LantavoSslUsage.Mandatory), (controller.DomainServerName, controller.DomainContainer, controller.DomainSslUsage.Value) );
            Assert.Null( controller.DomainPassword );
            Assert.Equal( "employeeID", controller.DomainAttributeToPropertyDictionary.Single().Key );
            Assert.Equal( "User", controller.DomainGroupToRoleDictionary.Single( x => x.Key == "Domain Users" ).Value );
            Assert.Single( controller.DomainGroupToRoleDictionary );
            Assert.Equal( 2, updated );
        }

        [Fact]
        public async Task UpdateCardReaderSetting_ReloadsIntoTheSameInstance()
        {
            var settingController = ( await _server.ConnectAsync( true ) ).Get<ILantavoSettingController>();
            var cardReader = settingController.Setting.CardReaderSetting;
            Assert.Equal( 15, cardReader.CardBlockEndIndex );

            Assert.True( await settingController.UpdateCardReaderSettingAsync( new LantavoCardReaderSetting
            {
                CardType = LantavoCardType.MifareClassic1k,
                CardSector = 2,
                CardKeyMode = LantavoCardKeyMode.KeyA
            }, LantavoCardReaderSettingMergeMode.Full ) );

            Assert.Same( cardReader, settingController.Setting.CardReaderSetting );
            Assert.Equal( (LantavoCardType.MifareClassic1k, 2, LantavoCardKeyMode.KeyA), (cardReader.CardType, cardReader.CardSector, cardReader.CardKeyMode.Value) );
        }

        [Fact]
        public async Task ClientSetting_SurvivesBackupAndANewController()
        {
            var controller = ( await _server.ConnectAsync( false ) ).Get<ILantavoClientSettingController<LantavoTestClientSetting>>();
            controller.ClientSetting.CultureName = "de-DE";

            controller.BackupClientSetting();

            var loaded = new LantavoClientSettingController<LantavoTestClientSetting>().ClientSetting;
            Assert.Equal( "de-DE", loaded.CultureName );
            Assert.Equal( _server.Host, loaded.ActiveConnectionSetting.ServerHost );
        }

        [Fact]
        public void StandaloneEntry_FollowsTheServersMutex()
        {
            var setting = new LantavoTestClientSetting();
            Assert.True( Mutex.TryOpenExisting( LantavoServer.StandaloneMutexName, out var mutex ) );
            mutex.Dispose();

            setting.PrepareLocalOfflineConnection( "<Standalone>", true );
            Assert.Equal( LantavoWpfClientSettingBase.LocalOfflineServerHost, setting.ActiveConnectionSetting.ServerHost );

            setting.PrepareLocalOfflineConnection( "<Standalone>", null );
            Assert.Null( setting.ActiveConnectionSetting );
            Assert.Empty( setting.ConnectionSettings );
        }

        [Fact]
        public void FeatureManager_EnablesPartsOnlyWhileTheirFeaturesAreClaimed()
        {
            var manager = new LantavoFeatureManager();
            var part = new UserAdminPart();

            manager.Register<ILantavoFeaturePart>( part );
            Assert.False( part.IsFeatureEnabled );

            manager.ApplyFeatures( new LantavoClaimSet( "Activated", LantavoFeatures.UserAdmin ) );
            Assert.True( part.IsFeatureEnabled );

            manager.ApplyFeatures( new LantavoClaimSet() );
            Assert.False( part.IsFeatureEnabled );
        }

        [LantavoFeaturePart( LantavoFeatures.UserAdmin )]
        private sealed class UserAdminPart : ILantavoFeaturePart
        {
            public bool IsFeatureEnabled { get; set; } = true;
        }
    }
}
