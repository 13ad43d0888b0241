/*
 * Code-behind for the information control, whose constructor only loads its XAML through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace De.Lantavo.TrackSystem.Views
{
	/// <summary>
	/// Interaktionslogik für LantavoInformationControl.xaml
	/// </summary>
	public partial class LantavoInformationControl : UserControl
	{
		public LantavoInformationControl()
		{
			InitializeComponent();
		}
	}
}
