using De.Lantavo.Client.Common.Views;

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
	}
}
