using System;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using LantavoClientComponentsPortable.Controllers;
using Ninject;
using Xunit;

namespace De.Lantavo.TrackSystem.Tests
{
    /// <summary>
    /// What no job test can reach: the log-on event App waits on, and the accounting setting
    /// update, whose view model needs the WPF dispatcher.
    /// </summary>
    [Collection( "Controllers" )]
    public class ControllerTests : IAsyncLifetime
    {
        private readonly LantavoTestServer _server = new LantavoTestServer();

        public Task InitializeAsync() => _server.InitializeAsync();

        public Task DisposeAsync() => _server.DisposeAsync();

        /// <summary>
        /// A fresh kernel logged on as the seeded Administrator; only its accounting controller is
        /// used.
        /// </summary>
        private async Task<ILantavoUserAccountingController> AdministratorAsync()
        {
            return ( await _server.ConnectAsync() ).Get<ILantavoUserAccountingController>();
        }

        [Fact]
        public async Task LogOn_ToActiveConnectionsServer_RaisesLogOnSuccessful()
        {
            var kernel = LantavoTestServer.CreateKernel();
            var connection = kernel.Get<ILantavoConnectionController>();
            var loggedOn = new TaskCompletionSource<bool>();
            // Subscribed before Activate so an event raised right after the connection is set
            // cannot be missed; it records IsLoggedOn at that moment.
            connection.LogOnSuccessful += ( s, e ) => loggedOn.TrySetResult( connection.IsLoggedOn );

            _server.Activate( kernel );

            // WaitAsync fails the test after 10 seconds instead of hanging when the event never
            // comes.
            Assert.True( await loggedOn.Task.WaitAsync( TimeSpan.FromSeconds( 10 ) ) );
            Assert.Equal( "_ServerStatus_Connected", connection.ServerStatusTextTuple.Item1 );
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

            // The same reference shows the update changed the existing field object rather than
            // replacing it; field 1, absent from the setting, keeps its name "Cost centre".
            Assert.Same( field, controller.AccountingFields.Single( x => x.TagId == 2 ) );
            Assert.Equal( ("Order", LantavoAccountingFieldRestriction.Mandatory), (field.DisplayName, field.Restriction) );
            Assert.Equal( "Cost centre", controller.AccountingFields.Single( x => x.TagId == 1 ).DisplayName );
            Assert.True( controller.EnforceSecuredPrint );
        }
    }
}
