/*
 * Modal help window that shows the entry assembly's version through a localized format string,
 * opens clicked hyperlinks with the system's default handler, and closes on OK.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace De.Lantavo.TrackSystem.Views
{
	/// <summary>
	/// Interaktionslogik für LantavoHelpWindow.xaml
	/// </summary>
	public partial class LantavoHelpWindow : Window
	{
		public LantavoHelpWindow()
		{
			InitializeComponent();

			txtVersion.Text = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForFormatKey("_MessageBox_ACVersion_Info", Assembly.GetEntryAssembly().GetName().Version);
		}

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			// UseShellExecute lets the shell open the URL with its registered handler rather than
			// run it as an executable.
			Process.Start(new ProcessStartInfo(e.Uri.ToString()) { UseShellExecute = true });
		}

		private void okButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
