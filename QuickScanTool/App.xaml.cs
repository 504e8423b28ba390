/*
 * The application class, whose startup handler creates the main window and shows it.
 */
using QuickScanTool.Views;
using System.Windows;

namespace QuickScanTool
{
    public partial class App : Application
    {
        private void OnStartup(object sender, StartupEventArgs e)
        {
            new MainWindow().Show();
        }
    }
}
