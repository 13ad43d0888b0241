using System.Windows.Controls;

namespace De.Lantavo.TrackSystem.Views
{
	/// <summary>
	/// Interaktionslogik für LantavoCardReaderControl.xaml
	/// </summary>
	public partial class LantavoCardReaderControl : UserControl
	{
		/// <summary>
		/// Only loads the XAML; the control has no code of its own.
		/// </summary>
		public LantavoCardReaderControl()
		{
			InitializeComponent();
		}
	}
}
