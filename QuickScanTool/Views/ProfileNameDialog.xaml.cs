/*
 * A modal prompt prefilled with a name. OK sets DialogResult to true, which closes a window opened
 * with ShowDialog, and ProfileName then reads the edited text.
 */
using System.Windows;

namespace QuickScanTool.Views
{
    /// <summary>
    /// Asks the name of a profile.
    /// </summary>
    public partial class ProfileNameDialog : Window
    {
        public ProfileNameDialog(string title, string profileName)
        {
            InitializeComponent();
            Title = title;
            NameBox.Text = profileName;
        }

        public string ProfileName => NameBox.Text;

        private void OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
