using System;
using System.Windows;
using De.Lantavo.Client.XamlTools.ViewModels;

namespace De.Lantavo.Client.Common.Views
{
    /// <summary>
    /// Base of the program's windows: closes itself when its LantavoWindowViewModel asks for it.
    /// </summary>
    public class LantavoWindow : Window
    {
        public LantavoWindow()
        {
            DataContextChanged += This_DataContextChanged;
        }

        private void This_DataContextChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            if( e.OldValue is LantavoWindowViewModel oldViewModel )
            {
                oldViewModel.CloseRequested -= ViewModel_CloseRequested;
            }

            if( e.NewValue is LantavoWindowViewModel newViewModel )
            {
                newViewModel.CloseRequested += ViewModel_CloseRequested;
                Topmost = newViewModel.TopMost;
            }
        }

        /// <summary>
        /// A closed window no longer listens to its view model, which may outlive it.
        /// </summary>
        protected override void OnClosed( EventArgs e )
        {
            if( DataContext is LantavoWindowViewModel viewModel )
            {
                viewModel.CloseRequested -= ViewModel_CloseRequested;
            }
            base.OnClosed( e );
        }

        private void ViewModel_CloseRequested( object sender, EventArgs e )
        {
            Close();
        }
    }
}
