using System.Windows;

namespace TwainDriverSettings.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml; its DataContext is ScannerViewModel.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
