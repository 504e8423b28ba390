/*
 * Provides the code-behind for the network discovery window. Once the window is loaded, a
 * DataContext implementing IClose can close it by raising Close. A left-button press on the
 * handled area drags the window, and the command wired to CommandBinding_CanExecute is always
 * reported as unavailable.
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
    /// Interaction logic for NetworkDiscoveryDlg.xaml
    /// </summary>
    public partial class NetworkDiscoveryDlg : Window
    {
        public NetworkDiscoveryDlg()
        {
            InitializeComponent();
            
            Loaded += Window_Loaded;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is IClose context)
            {
                // DataContext is checked only when the window loads; a context set later or one
                // not implementing IClose gets no close hookup.
                context.Close += delegate { Close(); };
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // WPF's DragMove requires the left button to be down, which is why other buttons
                // are filtered out.
                DragMove();
            }
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Marking the event handled stops it from routing further, so no other handler can
            // re-enable the command.
            e.CanExecute = false;
            e.Handled = true;
        }
    }
}
