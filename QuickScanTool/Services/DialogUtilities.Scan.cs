/*
 * Shows the scan and preview windows as modal dialogs owned by the main window. A preview scan
 * keeps its page in _previewPage, and a later preview dialog displays that page; before any
 * preview scan, the dialog gets null.
 */
using QuickScanTool.ViewModels;
using QuickScanTool.Views;
using QuickScanToolModels.Dialog;
using QuickScanToolModels.Profile;
using System.Windows;
using System.Windows.Media.Imaging;

namespace QuickScanToolServices
{
    public partial class DialogUtilities
    {
        /// <summary>
        /// The page of the last preview scan, shown by the preview dialog.
        /// </summary>
        private BitmapSource _previewPage;

        public DialogResult ShowScanWindow(Profile profile, bool preview = false)
        {
            // The cast requires the injected settings service to be a TwainSettingsServices, and
            // the scan view model drives that service's scanner.
            var viewModel = new ScanViewModel(((TwainSettingsServices)_twainSettingsServices).Scanner, profile, preview);
            new ScanWindow { DataContext = viewModel, Owner = Application.Current.MainWindow }.ShowDialog();
            if (preview)
            {
                _previewPage = viewModel.PreviewPage;
            }
            return viewModel.Result;
        }

        public PreviewViewModel ShowPreviewDialog()
        {
            var viewModel = new PreviewViewModel(_previewPage);
            new PreviewDialog { DataContext = viewModel, Owner = Application.Current.MainWindow }.ShowDialog();
            return viewModel;
        }
    }
}
