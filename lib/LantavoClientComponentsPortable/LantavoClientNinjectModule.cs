using System;
using System.Collections.Generic;
using System.Linq;

using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using LantavoClientComponentsPortable.Controllers;
using Ninject;
using Ninject.Modules;
using Ninject.Syntax;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Binds the controller services a client asks for to their implementations, each in
    /// singleton scope, then lets the client add its own bindings. Services without an
    /// implementation here (e.g. wake-on-LAN, power management) stay unbound.
    /// </summary>
    public class LantavoClientNinjectModule<TSetting> : NinjectModule
        where TSetting : LantavoWpfClientSettingBase, new()
    {
        private static readonly Dictionary<Type, Type> Implementations = new Dictionary<Type, Type>
        {
            [typeof( ILantavoClientSettingController<TSetting> )] = typeof( LantavoClientSettingController<TSetting> ),
            [typeof( ILantavoConnectionController )] = typeof( LantavoConnectionController<TSetting> ),
            [typeof( ILantavoUserAccountingController )] = typeof( LantavoUserAccountingController ),
            [typeof( ILantavoSettingController )] = typeof( LantavoKacSettingController )
        };

        private readonly Action<IBindingRoot> _decorateBindingRootAction;
        private readonly Type[] _services;

        /// <summary>
        /// The flag and the storage key select nothing in this client; they are taken as given.
        /// </summary>
        public LantavoClientNinjectModule( bool isAdministrationClient, LantavoAccountingStorageKey storageKey,
            Action<IBindingRoot> decorateBindingRootAction, params Type[] services )
        {
            _decorateBindingRootAction = decorateBindingRootAction;
            _services = services;
        }

        public override void Load()
        {
            foreach( var service in _services.Where( Implementations.ContainsKey ) )
            {
                Bind( service ).To( Implementations[service] ).InSingletonScope();
            }
            _decorateBindingRootAction?.Invoke( this );
        }
    }

    /// <summary>
    /// Starts the controllers of a kernel built from LantavoClientNinjectModule.
    /// </summary>
    public static class LantavoClientNinjectModule
    {
        /// <summary>
        /// Creates the client setting, connection, user accounting and setting controllers in this
        /// order (so each one is there before a session loads data) and logs on to the active
        /// connection's server.
        /// </summary>
        public static void InitializeControllers<TSetting>( IKernel kernel )
            where TSetting : LantavoWpfClientSettingBase, new()
        {
            kernel.Get<ILantavoClientSettingController<TSetting>>();
            var connectionController = (LantavoConnectionController)kernel.Get<ILantavoConnectionController>();
            kernel.Get<ILantavoUserAccountingController>();
            kernel.Get<ILantavoSettingController>();
            connectionController.LogOnAsync().WaitNot( nameof( InitializeControllers ) );
        }
    }
}
