using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Server;
using LantavoClientComponentsPortable.Controllers;
using Microsoft.AspNetCore.Builder;
using Ninject;
using Xunit;

namespace De.Lantavo.TrackSystem.Tests
{
    /// <summary>
    /// Client setting of the tests; stored under XDG_CONFIG_HOME like the program's.
    /// </summary>
    [DataContract]
    public class LantavoTestClientSetting : LantavoWpfClientSettingBase
    {
        public override LantavoClientSettingStaticData GetExternalInitializationData()
        {
            return new LantavoClientSettingStaticData( LantavoClientTypes.Ts4, Environment.SpecialFolder.ApplicationData, "LantavoTests", "Client.dat", false, null,
                c => c.ClientConnectionType = LantavoClientConnectionType.Local );
        }
    }

    /// <summary>
    /// The tests that set XDG_CONFIG_HOME run alone.
    /// </summary>
    [CollectionDefinition( "Controllers", DisableParallelization = true )]
    public class LantavoControllerCollection
    {
    }

    /// <summary>
    /// The server stand-in, started in-process on 127.0.0.1 with a free port and a fresh
    /// XDG_CONFIG_HOME; builds controllers as the locator does, pointed at the server.
    /// </summary>
    public sealed class LantavoTestServer : IAsyncLifetime
    {
        private WebApplication _app;

        public string Host { get; private set; }

        public async Task InitializeAsync()
        {
            Environment.SetEnvironmentVariable( "XDG_CONFIG_HOME", Directory.CreateTempSubdirectory().FullName );
            _app = LantavoServer.Create( "--urls", "http://127.0.0.1:0" );
            await _app.StartAsync();
            Host = new Uri( _app.Urls.First() ).Authority;
        }

        public async Task DisposeAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }

        /// <summary>
        /// Starts the server anew on the same address: seeded, without sessions.
        /// </summary>
        public async Task RestartAsync()
        {
            await DisposeAsync();
            _app = LantavoServer.Create( "--urls", "http://" + Host );
            await _app.StartAsync();
        }

        public static IKernel CreateKernel()
        {
            var kernel = new StandardKernel( new LantavoClientNinjectModule<LantavoTestClientSetting>( true, LantavoAccountingStorageKey.Default,
                decorateBindingRootAction: r => r.Bind<ILantavoFeatureManager>().To<LantavoFeatureManager>().InSingletonScope(),
                typeof( ILantavoClientSettingController<LantavoTestClientSetting> ), typeof( ILantavoConnectionController ),
                typeof( ILantavoSettingController ), typeof( ILantavoUserAccountingController ) ) );
            kernel.Rebind<ILantavoSettingController>().To<LantavoKacSettingController>().InSingletonScope();
            LantavoClientNinjectModule.InitializeControllers<LantavoTestClientSetting>( kernel );
            return kernel;
        }

        public void Activate( IKernel kernel )
        {
            var setting = kernel.Get<ILantavoClientSettingController<LantavoTestClientSetting>>().ClientSetting;
            setting.ConnectionSettings.Add( new LantavoClientConnectionSetting { DisplayName = "Test", ServerHost = Host } );
            setting.SetActiveConnectionSetting( "Test" );
        }

        /// <summary>
        /// A kernel logged on as the seeded Administrator.
        /// </summary>
        public async Task<IKernel> ConnectAsync()
        {
            var kernel = CreateKernel();
            Activate( kernel );
            await LogOnAdministratorAsync( kernel );
            return kernel;
        }

        /// <summary>
        /// Waits until the kernel's connection reaches the server, then authenticates the seeded
        /// Administrator.
        /// </summary>
        public static async Task LogOnAdministratorAsync( IKernel kernel )
        {
            await UsersJobTests.Until( () => kernel.Get<ILantavoConnectionController>().IsLoggedOn );
            Assert.True( await kernel.Get<ILantavoUserAccountingController>().TryAuthenticateUserAsync( new LantavoCredential { Identifier = "Administrator", Password = "admin" } ) );
        }
    }
}
