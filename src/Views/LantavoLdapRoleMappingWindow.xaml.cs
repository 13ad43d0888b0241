/*
 * Window for LDAP role mappings: Cancel runs the reset button's command before closing, Close just
 * closes, and each opened popup focuses its list box's selected item, or else its first item.
 */
using De.Lantavo.Client.Common.Views;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.Views;
using De.Lantavo.Common;
using Infragistics.Windows.DataPresenter;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace De.Lantavo.TrackSystem.Views
{
    /// <summary>
    /// Interaktionslogik für LantavoLdapRoleMappingWindow.xaml
    /// </summary>
    public partial class LantavoLdapRoleMappingWindow : Window
    {
        public LantavoLdapRoleMappingWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Walks up from the sender to its enclosing Popup and returns the list box inside it, or
        /// null if the sender is not a FrameworkElement or has no popup ancestor.
        /// </summary>
        private static ListBox GetPopupListBoxFromSender(object sender)
        {
            if (!(sender is FrameworkElement senderAsFrameworkElement))
            {
                return null;
            }

            var popupBelongingToSender = senderAsFrameworkElement.GetAncestor<Popup>(true);

            if (popupBelongingToSender is null)
            {
                return null;
            }

            return popupBelongingToSender.GetDescendants<ListBox>()
                .SingleOrFirstOrDefault(x => { LantavoTracer.TraceThisCannotHappen("More than one {1} within {0}.", nameof(Popup), "LantavoObservableListBox"); });
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			// Checking CanExecute first means the reset runs only when its command currently
			// allows it, while the window closes either way.
			if (roleMappingWindowResetButton.Command.CanExecute(roleMappingWindowResetButton.CommandParameter))
			{
				roleMappingWindowResetButton.Command.Execute(roleMappingWindowResetButton.CommandParameter);
			}

			Close();
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

        private void Popup_Opened(object sender, EventArgs e)
        {
            var popupListBox = GetPopupListBoxFromSender(sender);

            var topElement = (FrameworkElement)popupListBox?.ItemContainerGenerator.ContainerFromIndex(0);
            // With no selection ContainerFromItem yields no container, so the first item's
            // container is used, and if neither exists yet nothing is focused.
            var selectedElement = (FrameworkElement)popupListBox?.ItemContainerGenerator.ContainerFromItem(popupListBox.SelectedItem) ?? topElement;

            if (selectedElement is null)
            {
                return;
            }
            selectedElement.Focus();
        }
    }
}
