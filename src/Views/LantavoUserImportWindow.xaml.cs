/*
 * Keeps the grid's active record when a checkbox in the import grid is clicked. The mouse-down
 * handler stores the grid's active record before the checkbox toggles, and both the checked and
 * unchecked handlers make that stored record active again.
 */
using System.Windows;
using System.Windows.Input;
using De.Lantavo.Client.Common.Views;
using Infragistics.Windows.DataPresenter;
using CheckBox=System.Windows.Controls.CheckBox;

namespace De.Lantavo.TrackSystem.Views
{
    /// <summary>
    /// Interaction logic for LantavoUserImportWindow.xaml
    /// </summary>
    public partial class LantavoUserImportWindow
    {
        #region Fields

        /// <summary>
        /// Set only on mouse down; a toggle made without the mouse reuses the last stored record,
        /// or nothing while the field is still null.
        /// </summary>
        private Record _currentActiveRecord;

        #endregion

        #region Construction

        public LantavoUserImportWindow()
        {
            InitializeComponent();
        }

        #endregion

        #region Event Handler

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (_currentActiveRecord != null)
                _currentActiveRecord.IsActive = true;
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_currentActiveRecord != null)
                _currentActiveRecord.IsActive = true;
        }

        /// <summary>
        /// The preview event runs before the click toggles the box, so the record stored here is
        /// the one that was active beforehand.
        /// </summary>
        private void CheckBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _currentActiveRecord = dgrdMainGrid.ActiveRecord;
        }

        #endregion
    }
}
