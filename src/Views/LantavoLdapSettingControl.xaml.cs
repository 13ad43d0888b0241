using System.Windows;
using System.Windows.Controls.Primitives;
using De.Lantavo.Client.XamlTools.ViewHelpers;
using De.Lantavo.Client.XamlTools.Views;
using De.Lantavo.TrackSystem.ViewModel;

namespace De.Lantavo.TrackSystem.Views
{
    /// <summary>
    /// Interaction logic for LantavoLdapSettingControl.xaml
    /// </summary>
    public partial class LantavoLdapSettingControl
    {
        public LantavoLdapSettingControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens the role mapping window through the singleton helper, so repeated clicks reuse one
        /// window owned by the main window.
        /// </summary>
        private void LdapRoleMappingButton_Click(object sender, RoutedEventArgs e)
        {
            LantavoWindowSingleton<LantavoLdapRoleMappingWindow>.CreateOrActivateOwnedByMainWindow();
        }

        /// <summary>
        /// The box has toggled itself before ToggleDomainUseSslCommand runs; it shows the setting
        /// again, so after the command it shows what the command decided.
        /// </summary>
        private void CbUseSsl_Click(object sender, RoutedEventArgs e)
        {
            cbUseSsl.GetBindingExpression(ToggleButton.IsCheckedProperty)?.UpdateTarget();
        }

        /// <summary>
        /// A PasswordBox cannot be bound, so its text is pushed into the edited setting.
        /// </summary>
        private void PbPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((LantavoDomainSettingViewModel)DataContext).EditorEntry.Item.DomainPassword = pbPassword.Password;
        }
    }
}
