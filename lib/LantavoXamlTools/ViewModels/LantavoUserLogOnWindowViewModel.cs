/*
 * Wraps one log-on view model in a topmost window (base true sets TopMost). A successful log-on
 * calls RequestClose, which the window's CheckDirtyIssues can still refuse. Cleanup detaches that
 * handler and cleans up the log-on before the window's own messenger registration.
 */
using System;

using De.Lantavo.Client.Common.Controllers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// The log-on window: holds a log-on and closes when it succeeds.
    /// </summary>
    public class LantavoUserLogOnWindowViewModel : LantavoWindowViewModel
    {
        public LantavoUserLogOnWindowViewModel( ILantavoUserAccountingController userAccountingController )
            : base( true )
        {
            LogOn = new LantavoLogOnViewModel( userAccountingController );
            LogOn.LogOnSucceeded += LogOn_LogOnSucceeded;
        }

        public LantavoLogOnViewModel LogOn { get; }

        public override void Cleanup()
        {
            LogOn.LogOnSucceeded -= LogOn_LogOnSucceeded;
            // Unhooks the log-on from the controller events and from the dirty-issues messenger.
            LogOn.Cleanup();
            base.Cleanup();
        }

        private void LogOn_LogOnSucceeded( object sender, EventArgs e )
        {
            RequestClose();
        }
    }
}
