/*
 * Code-behind whose button handler clears the edited entry's server card reader name through the
 * view model and closes the reader dropdown.
 */
using De.Lantavo.TrackSystem.ViewModel;
using System.Windows.Controls;
using System.Windows;

namespace De.Lantavo.TrackSystem.Views
{
    public partial class LantavoCardReaderSettingControl
    {
        public LantavoCardReaderSettingControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Requires DataContext to be a LantavoCardReaderSettingViewModel; any other type makes the
        /// cast throw, and a null DataContext throws on member access.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ((LantavoCardReaderSettingViewModel)this.DataContext).EditorEntry.Item.ServerCardReaderName = null;

            cbServerAvailableCardReaders.IsDropDownOpen = false;

        }
    }
}
