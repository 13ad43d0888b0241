/*
 * Code-behind for the main window, whose menu handlers open the help dialog, shut the application
 * down, and open the LDAP role-mapping window through a singleton helper.
 */
using De.Lantavo.Client.Common.Views;
using De.Lantavo.Client.XamlTools.ViewHelpers;
using System.Windows;

namespace De.Lantavo.TrackSystem
{
	/// <summary>
	///   Main window of the application.
	/// </summary>
	public partial class LantavoAppMainWindow: LantavoWindow
	{
		public LantavoAppMainWindow()
		{
			InitializeComponent();
		}

		private void AppmiHelp_Click(object sender, RoutedEventArgs e)
		{
			// ShowDialog blocks until the help window closes, and setting Owner keeps it in front
			// of the main window.
			new Views.LantavoHelpWindow { Owner = Application.Current.MainWindow }.ShowDialog();
		}

		private void AppmiExit_Click(object sender, RoutedEventArgs e)
		{
			Application.Current.Shutdown();
		}

		private void LdapRoleMappingButton_Click(object sender, RoutedEventArgs e)
		{
			LantavoWindowSingleton<Views.LantavoLdapRoleMappingWindow>.CreateOrActivateOwnedByMainWindow(true, null);
		}
	}
}
