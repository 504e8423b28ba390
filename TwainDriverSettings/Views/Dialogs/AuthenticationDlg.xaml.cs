using System.Windows;
using TwainDriverSettings.Services;

namespace TwainDriverSettings.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for AuthenticationDlg.xaml
    /// </summary>
    public partial class AuthenticationDlg : Window
    {
        public AuthenticationDlg()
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
