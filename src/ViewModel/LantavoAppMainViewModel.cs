/*
 * Main window view model that closes the window without further work when asked through the
 * messenger: every string message, whatever its content, queues RequestCloseWithoutWork on the
 * dispatcher.
 */
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common;
using Ninject;
using System;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;


namespace De.Lantavo.TrackSystem.ViewModel
{
    public class LantavoAppMainViewModel : LantavoWindowViewModel
    {
        #region constructor

        public LantavoAppMainViewModel()
            : base(true)
        {
            WeakReferenceMessenger.Default.Register<string>(this, (r, m) =>
            {
                RequestCloseWithoutWorkMessageHandler();
            });
        }

        /// <summary>
        /// Queues the close at normal priority on the dispatcher; a failure to queue is traced
        /// rather than thrown back to the sender.
        /// </summary>
        private void RequestCloseWithoutWorkMessageHandler()
        {
            try
            {
                LantavoDispatcherHelper.RunNormalPriorityAsync(RequestCloseWithoutWork);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        public override void Cleanup()
        {
            // Unregisters before base cleanup, so a late message no longer triggers a close.
            WeakReferenceMessenger.Default.Unregister<string>(this);
            
            base.Cleanup();
        }
        #endregion
    }
}
