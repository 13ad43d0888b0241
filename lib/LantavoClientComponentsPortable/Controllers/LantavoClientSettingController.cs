/*
 * Keeps one TSetting in a file under a special folder: it is read once on construction and written
 * back only when BackupClientSetting is called, both through GetPath.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;

using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;

namespace LantavoClientComponentsPortable.Controllers
{
    /// <summary>
    /// Loads the client setting from the file its GetExternalInitializationData names (a new
    /// setting when there is none or it can't be read) and stores it there again.
    /// </summary>
    public class LantavoClientSettingController<TSetting> : ILantavoClientSettingController<TSetting>
        where TSetting : LantavoWpfClientSettingBase, new()
    {
        private static readonly DataContractSerializer Serializer = new DataContractSerializer( typeof( TSetting ) );

        public LantavoClientSettingController()
        {
            // This must come first because GetPath asks the setting itself for the folder and file
            // names, so the new instance supplies the path.
            ClientSetting = new TSetting();
            var path = GetPath();
            if( !File.Exists( path ) )
            {
                return;
            }
            try
            {
                using var stream = File.OpenRead( path );
                ClientSetting = (TSetting)Serializer.ReadObject( stream );
            }
            catch( Exception ex ) when( ex is IOException || ex is SerializationException || ex is UnauthorizedAccessException )
            {
                // Only I/O, serialization and access errors are caught, and the fresh default
                // stays in place. Any other exception leaves the constructor.
                LantavoTracer.TraceException( ex, "Client setting '{0}' not loaded.", path );
            }
        }

        public TSetting ClientSetting { get; }

        public Task ConstructorFinalizationTask => Task.CompletedTask;

        public Task ConnectionFinalizationTask => Task.CompletedTask;

        public void BackupClientSetting()
        {
            var path = GetPath();
            // File.Create needs the folder to exist, so it is created first. An existing folder is
            // left as is.
            Directory.CreateDirectory( Path.GetDirectoryName( path ) );
            using var stream = File.Create( path );
            Serializer.WriteObject( stream, ClientSetting );
        }

        private string GetPath()
        {
            var data = ClientSetting.GetExternalInitializationData();
            return Path.Combine( Environment.GetFolderPath( data.Folder, Environment.SpecialFolderOption.Create ), data.FolderName, data.FileName );
        }
    }
}
