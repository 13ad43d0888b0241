using System;

using De.Lantavo.Client.Common;
using De.Lantavo.Client.XamlTools.Views;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    /// <summary>
    /// Asks for a log-on; without an accounting item the log-on window opens.
    /// </summary>
    public class LantavoAuthenticationMessageObject
    {
        public LantavoAuthenticationMessageObject( ILantavoAccountingItem accountingItem = null )
        {
            AccountingItem = accountingItem;
        }

        public ILantavoAccountingItem AccountingItem { get; }
    }

    /// <summary>
    /// Sent on the token <see cref="Token"/> before work that would lose unsaved edits; every view
    /// model with dirty issues sets HasDirtyIssues during the send.
    /// </summary>
    public class LantavoCheckDirtyIssuesMessageObject
    {
        public const string Token = "CheckDirtyIssuesMessage";

        public bool HasDirtyIssues { get; set; }
    }

    /// <summary>
    /// Whether a connection setting is to be added or edited.
    /// </summary>
    public enum LantavoConnectionSettingMessageMode
    {
        Add,
        Edit
    }

    /// <summary>
    /// Asks to open the connection setting window; Setting is null for Add and the edited one for
    /// Edit.
    /// </summary>
    public class LantavoConnectionSettingMessageObject
    {
        public LantavoConnectionSettingMessageObject( LantavoConnectionSettingMessageMode mode, LantavoClientConnectionSetting setting )
        {
            Mode = mode;
            Setting = setting;
        }

        public LantavoConnectionSettingMessageMode Mode { get; }

        public LantavoClientConnectionSetting Setting { get; }
    }

    /// <summary>
    /// Asks to open the window that joins or leaves a domain.
    /// </summary>
    public class LantavoJoiningAndLeavingDomainSettingMessageObject
    {
    }

    /// <summary>
    /// Asks to open the set-password window; PrepareWindow is handed the window before it shows.
    /// </summary>
    public class LantavoSetPasswordMessageObject
    {
        public LantavoSetPasswordMessageObject( Action<LantavoSetPasswordWindow, bool> prepareWindow )
        {
            PrepareWindow = prepareWindow;
        }

        public Action<LantavoSetPasswordWindow, bool> PrepareWindow { get; }
    }
}
