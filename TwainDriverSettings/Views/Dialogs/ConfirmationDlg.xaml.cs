using System.Windows;
using TwainDriverSettings.Services;

namespace TwainDriverSettings.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for ConfirmationDlg.xaml
    /// </summary>
    public partial class ConfirmationDlg : Window
    {
        public ConfirmationDlg()
        {
            InitializeComponent();

            // The view model closes the dialog through IClose.
            Loaded += (sender, e) =>
            {
                if (DataContext is IClose context)
                {
                    context.Close += Close;
                }
            };
        }
    }
}
