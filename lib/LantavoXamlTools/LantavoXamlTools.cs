using System.Windows;
using De.Lantavo.Common.Localization;
using Microsoft.Win32;

namespace De.Lantavo.Client.XamlTools
{
    /// <summary>
    /// Message boxes whose title and text come from localization keys of the current culture.
    /// </summary>
    public static class LantavoXamlTools
    {
        /// <summary>
        /// True when the user answers OK.
        /// </summary>
        public static bool ShowOkCancelMessageBox( string titleKey, string messageKey, params object[] args )
        {
            return Show( titleKey, messageKey, args, MessageBoxButton.OKCancel ) == MessageBoxResult.OK;
        }

        public static MessageBoxResult ShowYesNoCancelMessageBox( string titleKey, string messageKey, params object[] args )
        {
            return Show( titleKey, messageKey, args, MessageBoxButton.YesNoCancel );
        }

        private static MessageBoxResult Show( string titleKey, string messageKey, object[] args, MessageBoxButton buttons )
        {
            var culture = LantavoLocalization.CurrentCulture.Culture;
            var title = culture.GetLocalizedStringForKey( titleKey );
            var message = culture.GetLocalizedStringForFormatKey( messageKey, args );
            var owner = Application.Current?.MainWindow;

            return owner is null
                ? MessageBox.Show( message, title, buttons, MessageBoxImage.Question )
                : MessageBox.Show( owner, message, title, buttons, MessageBoxImage.Question );
        }
    }

    /// <summary>
    /// The file open dialog.
    /// </summary>
    public static class LantavoFileNameDialog
    {
        /// <summary>
        /// The chosen file name, or null when the user cancels.
        /// </summary>
        public static string GetOpenFileName( string title, string filter, string initialDirectory )
        {
            var dialog = new OpenFileDialog { Title = title, Filter = filter, InitialDirectory = initialDirectory ?? string.Empty };

            return dialog.ShowDialog( Application.Current?.MainWindow ) == true ? dialog.FileName : null;
        }
    }
}
