/*
 * Code-behind for the preferences control; it only loads its XAML and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace De.Lantavo.TrackSystem.Views
{
    /// <summary>
    /// Interaction logic for LantavoPreferencesControl.xaml
    /// </summary>
    public partial class LantavoPreferencesControl
    {
        public LantavoPreferencesControl()
        {
            InitializeComponent();
        }
    }
}
