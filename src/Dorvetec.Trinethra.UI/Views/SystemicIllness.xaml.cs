/*
 * Code-behind for the systemic illness view that screens typed characters through the shared input
 * validator, keyed by the text box's name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dorvetec.Trinethra.VM.ViewModels.EMR;
using Dorvetec.Trinethra.Validation;

namespace Dorvetec.Trinethra.UI.Views
{
    /// <summary>
    /// Interaction logic for SystemicIllness.xaml
    /// </summary>
    public partial class SystemicIllness : UserControl
    {
        DetailsBaseVM SPVM;
        public SystemicIllness()
        {
            InitializeComponent();
            SPVM = this.DataContext as DetailsBaseVM;

        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Name and Text are read by reflection, so any sender exposing both works; the length
            // is taken before insertion, and an empty extraParams with minLength 0 reach the
            // validator unchanged.
            string sender_name = sender.GetType().GetProperty("Name").GetValue(sender).ToString();
            string text = e.Text;
            int txtlen;
            string extraParams = string.Empty;
            int minLength = 0;
            txtlen = sender.GetType().GetProperty("Text").GetValue(sender).ToString().Length;
            e.Handled = !InputValidator.StringValidator(text.Trim(), sender_name, txtlen, extraParams, minLength);
        }
    }
}
