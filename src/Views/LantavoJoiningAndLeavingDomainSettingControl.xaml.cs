using De.Lantavo.Client.Common.Views;
using De.Lantavo.TrackSystem.ViewModel;

namespace De.Lantavo.TrackSystem.Views
{
	/// <summary>
	/// Interaktionslogik für LantavoJoiningAndLeavingDomainSettingControl.xaml
	/// </summary>
	public partial class LantavoJoiningAndLeavingDomainSettingControl : LantavoControl
	{
		public LantavoJoiningAndLeavingDomainSettingControl()
		{
			// All layout and bindings live in the XAML; this only loads it.
			InitializeComponent();
		}

		/// <summary>
		/// A PasswordBox cannot be bound, so its text is pushed into the view model.
		/// </summary>
		private void TxtPassword_PasswordChanged(object sender, System.Windows.RoutedEventArgs e)
		{
			((LantavoDomainSettingViewModel)DataContext).DomainControlUserPassword = txtPassword.Password;
		}
	}
}
