using QuickScanTool.ViewModels;
using QuickScanToolResources.Properties;
using System;
using System.Windows;

namespace QuickScanTool.Views
{
    public partial class ScanWindow : Window
    {
        public ScanWindow()
        {
            InitializeComponent();
            Title = Resource.APP_TITLE;
            StatusText.Text = Resource.SCANNING;
        }

        // The scan runs once the window shows; the window closes when it ends.
        private void OnContentRendered(object sender, EventArgs e)
        {
            ((ScanViewModel)DataContext).Scan();
            Close();
        }
    }
}
