/*
 * Provides the code-behind for the wizard window. After Loaded, the window closes itself when a
 * DataContext implementing IClose raises Close. Pressing the left button on the handled area drags
 * the window. The command routed to CommandBinding_CanExecute is always disabled.
 */
using CommunityToolkit.Mvvm.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TwainDriverSettings.Messages;
using TwainDriverSettings.Models;
using TwainDriverSettings.Services;

namespace TwainDriverSettings.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for WizardDlg.xaml
    /// </summary>
    public partial class WizardDlg : Window
    {
        public WizardDlg()
        {
            InitializeComponent();

            Loaded += Window_Loaded;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is IClose context)
            {
                // The subscription is made at load time, so whatever DataContext is present then
                // is the one that can close this window.
                context.Close += delegate { Close(); };
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // Called only for the left button, because DragMove works only while the left
                // mouse button is pressed.
                DragMove();
            }
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Handled keeps the disabled state from being overridden by bindings higher in the
            // element tree.
            e.CanExecute = false;
            e.Handled = true;
        }
    }
}
