using System.Threading.Tasks;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using Ninject;
using Xunit;

namespace De.Lantavo.TrackSystem.Tests
{
    /// <summary>
    /// The jobs share the program's one locator (its kernel is static), so they run alone, in one
    /// collection, against one server stand-in.
    /// </summary>
    [CollectionDefinition( "Jobs", DisableParallelization = true )]
    public class LantavoJobCollection : ICollectionFixture<LantavoJobFixture>
    {
    }

    /// <summary>
    /// Starts pcscd and the server stand-in on 127.0.0.1 with a free port, initializes the locator
    /// as App does, points the active connection at the server and logs on as the seeded
    /// Administrator.
    /// </summary>
    public sealed class LantavoJobFixture : IAsyncLifetime
    {
        private readonly LantavoTestServer _server = new LantavoTestServer();

        public CardReaderFixture CardReader { get; private set; }

        public IKernel Kernel => LantavoTrackViewModelLocator.Kernel;

        public ILantavoUserAccountingController UserAccountingController => Kernel.Get<ILantavoUserAccountingController>();

        public LantavoTrackClientSetting ClientSetting => Kernel.Get<ILantavoClientSettingController<LantavoTrackClientSetting>>().ClientSetting;

        public async Task InitializeAsync()
        {
            CardReader = new CardReaderFixture();
            await _server.InitializeAsync();
            LantavoTrackViewModelLocator.Initialize();
            ClientSetting.ConnectionSettings.Add( new LantavoClientConnectionSetting { DisplayName = "Test", ServerHost = _server.Host } );
            ClientSetting.SetActiveConnectionSetting( "Test" );
            await LantavoTestServer.LogOnAdministratorAsync( Kernel );
        }

        public Task RestartServerAsync() => _server.RestartAsync();

        public async Task DisposeAsync()
        {
            await _server.DisposeAsync();
            CardReader.Dispose();
        }
    }
}
