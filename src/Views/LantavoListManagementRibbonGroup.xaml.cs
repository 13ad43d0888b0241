/*
 * Code-behind for the list management ribbon group; it only loads its XAML, so every element and
 * behavior comes from the markup.
 */
using System.Windows;
using Infragistics.Windows.Ribbon;
using Button = System.Windows.Controls.Button;
using RoutedEventArgs = System.Windows.RoutedEventArgs;
using Window = System.Windows.Window;

namespace De.Lantavo.TrackSystem.Views
{
    /// <summary>
    /// Interaction logic for LantavoListManagementRibbonGroup.xaml
    /// </summary>
    public partial class LantavoListManagementRibbonGroup
    {
        public LantavoListManagementRibbonGroup()
        {
            InitializeComponent();
        }
    }
}
