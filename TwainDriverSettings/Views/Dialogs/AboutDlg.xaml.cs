using System.Windows;

namespace TwainDriverSettings.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for AboutDlg.xaml; its Ok button (IsCancel) closes it.
    /// </summary>
    public partial class AboutDlg : Window
    {
        public AboutDlg()
        {
            InitializeComponent();
        }
    }
}
