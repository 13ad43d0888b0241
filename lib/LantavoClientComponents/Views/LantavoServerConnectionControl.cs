using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace De.Lantavo.Client.Common.Views
{
    /// <summary>
    /// The choice of the active server connection (over a LantavoServerConnectionViewModel:
    /// ConnectionSettings, ActiveConnectionSetting) with buttons to add and edit connections.
    /// </summary>
    public class LantavoServerConnectionControl : UserControl
    {
        public LantavoServerConnectionControl()
        {
            var connections = new ComboBox { DisplayMemberPath = "DisplayName", MinWidth = 150 };
            connections.SetBinding( ItemsControl.ItemsSourceProperty, new Binding( "ConnectionSettings" ) );
            connections.SetBinding( Selector.SelectedItemProperty, new Binding( "ActiveConnectionSetting" ) { Mode = BindingMode.TwoWay } );

            var add = new Button { Content = "+", MinWidth = 24, Margin = new Thickness( 4, 0, 0, 0 ) };
            add.SetBinding( Button.CommandProperty, new Binding( "AddConnectionCommand" ) );

            var edit = new Button { Content = "...", MinWidth = 24, Margin = new Thickness( 4, 0, 0, 0 ) };
            edit.SetBinding( Button.CommandProperty, new Binding( "EditConnectionCommand" ) );

            var panel = new DockPanel();
            DockPanel.SetDock( edit, Dock.Right );
            DockPanel.SetDock( add, Dock.Right );
            panel.Children.Add( edit );
            panel.Children.Add( add );
            panel.Children.Add( connections );
            Content = panel;
        }
    }
}
