/*
 * Code-behind for tele settings whose text boxes reject keystrokes that would make the text
 * anything but a number from 0 to 1.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorvetec.Trinethra.UI.Views.TeleMode
{
    public partial class TeleSettings : UserControl
    {
        public TeleSettings()
        {
            InitializeComponent();
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed text is appended to the current text. For example, "0." plus "5" gives "0.5"
            // and is kept, while "1" plus "2" gives "12" and is dropped.
            e.Handled = !IsValid(((TextBox)sender).Text + e.Text);
        }

        public static bool IsValid(string str)
        {
            double val;

            return double.TryParse(str, out val) && val >= 0 && val <= 1;
        }
    }
}
