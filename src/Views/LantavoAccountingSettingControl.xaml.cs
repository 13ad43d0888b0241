/*
 * Code-behind for the accounting settings control that only loads its XAML through
 * InitializeComponent.
 */
using De.Lantavo.Client.Common.Views;
using System.Windows.Controls;

namespace De.Lantavo.TrackSystem.Views
{

	/// <summary>
	/// Interaktionslogik für LantavoAccountingSettingControl.xaml
	/// </summary>
	public partial class LantavoAccountingSettingControl : LantavoControl
	{
		public LantavoAccountingSettingControl()
		{
			InitializeComponent();
		}
	}
}
