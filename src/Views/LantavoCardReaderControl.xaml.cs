using System.Windows.Controls;
using De.Lantavo.Common;
using De.Lantavo.TrackSystem.ViewModel;

namespace De.Lantavo.TrackSystem.Views
{
	/// <summary>
	/// Interaktionslogik für LantavoCardReaderControl.xaml
	/// </summary>
	public partial class LantavoCardReaderControl : UserControl
	{
		/// <summary>
		/// Only loads the XAML.
		/// </summary>
		public LantavoCardReaderControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// A radio button cannot be bound to an enum value, so the checked one's Tag (its key
		/// mode) is pushed into the edited setting.
		/// </summary>
		private void KeyModeRadioButton_Checked(object sender, System.Windows.RoutedEventArgs e)
		{
			((LantavoCardReaderSettingViewModel)DataContext).EditorEntry.Item.KeyMode = (LantavoCardKeyMode)((System.Windows.FrameworkElement)sender).Tag;
		}
	}
}
