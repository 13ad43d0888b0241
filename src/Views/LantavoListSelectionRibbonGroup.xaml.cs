/*
 * Code-behind for the list selection ribbon group; it only loads its XAML, so its contents and
 * behavior are defined in markup.
 */
using System.Windows;
using Infragistics.Windows.Ribbon;
using Button = System.Windows.Controls.Button;
using RoutedEventArgs = System.Windows.RoutedEventArgs;
using Window = System.Windows.Window;

namespace De.Lantavo.TrackSystem.Views
{
    /// <summary>
    /// Interaction logic for LantavoListSelectionRibbonGroup.xaml
    /// </summary>
    public partial class LantavoListSelectionRibbonGroup
    {
        public LantavoListSelectionRibbonGroup()
        {
            InitializeComponent();
        }
    }
}
