/*
 * Code-behind for a WPF details view that limits what users can type, enter or paste into its text
 * fields, and warns when a phone number is too short. Each keystroke is checked by InputValidator
 * against the target field's name and current length. Clipboard commands are suppressed on both
 * the execute and can-execute routes. A masked weeks-plus-days box keeps the caret at its start
 * while unfilled. Losing focus on that box, or gaining focus on the pma box, calls
 * Conversions.GetPMAcalculation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.Windows.Threading;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Util;
using Dorvetec.Trinethra.Validation;
using Dorvetec.Trinethra.Resources.UiElements;
using Xceed.Wpf.Toolkit;
using ListBox = System.Windows.Controls.ListBox;

namespace Dorvetec.Trinethra.UI.Views
{
    public partial class Details
    {
        public Details()
        {
            InitializeComponent();
        }
        #region Prevention of inputs for field lengths
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Name and Text are read by reflection, so any sender exposing both properties works;
            // a sender lacking either would throw here.
            var textboxName = sender.GetType().GetProperty("Name").GetValue(sender).ToString();
            var inputText = e.Text;

            int tboxlen;
            string filteratingValuesFromDB = "";
            int limitValuesFromDB = 0;
            var tboxText = sender.GetType().GetProperty("Text").GetValue(sender).ToString();
            // Length is taken before the typed character is added, so a 19-character phone entry
            // still accepts one more.
            tboxlen = tboxText.Length;
            // Phone input stops once the trimmed text reaches 20 characters; every other field
            // goes to InputValidator with an empty filter and a zero limit, and a false result
            // cancels the keystroke.
            if (textboxName == "PhoneTxt" && tboxText.Trim().Length >= 20)
            {
                e.Handled = true;
                return;
            }
            e.Handled = !InputValidator.StringValidator(inputText.Trim(), textboxName, tboxlen,
                filteratingValuesFromDB, limitValuesFromDB);
        }
        /// <summary>
        /// method to prevent copy,cut and paste data on textbox controls
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy ||
                e.Command == ApplicationCommands.Cut ||
                e.Command == ApplicationCommands.Paste)
            {
                // Marking the executed command handled keeps it from running on the control.
                e.Handled = true;
            }
        }

        private void calendar_PreviewCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy ||
           e.Command == ApplicationCommands.Cut ||
               e.Command == ApplicationCommands.Paste)
            {
                // Handling the can-execute query without setting CanExecute leaves it false, so
                // these commands report as unavailable.
                e.Handled = true;
            }
        }
        private void Txt_PreviewCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy ||
                e.Command == ApplicationCommands.Cut ||
                e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        private void Txt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The modifiers must equal Control exactly, so Ctrl+V is blocked while Ctrl+Shift+V
            // passes through.
            if (e.Key == Key.V && (Keyboard.Modifiers == ModifierKeys.Control))
            {
                e.Handled = true;
            }
            else
            {
                e.Handled = false;//Only Handle when CTRL + V 
            }
        }
        private void PhoneTxt_LostFocus(object sender, RoutedEventArgs e)
        {
            // Blank or whitespace text raises no alert; "12345" trims to 5 characters and raises
            // one.
            if ((!string.IsNullOrEmpty(PhoneTxt.Text.Trim())) && (PhoneTxt.Text.Trim().Length < 6))
            {
                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("ALERT"), Localizer.GetText("PHONE_VALIDATION"), "");
            }
        }
        private void EmailTxt_LostFocus(object sender, RoutedEventArgs e)
        {
          
        }
        #endregion
        #region pog related to pmaupdate
        private void pog_tbx_LostFocus(object sender, RoutedEventArgs e)
        {
            string[] pogsplit = ((TextBox)pog_tbx).Text.Split('+');
            // TryParse leaves weeks or days at 0 when a part is still mask placeholders.
            int.TryParse(pogsplit[0], out int weeks);
            int.TryParse(pogsplit[1], out int days);
            Conversions.GetPMAcalculation();
        }

        private void pog_tbx_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selection is queued on the dispatcher so it runs after the current focus event has
            // finished.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate ()
            {
                ((TextBox)sender).SelectAll();
            });
        }

        private void pog_tbx_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            TextBox mbox = sender as MaskedTextBox;
            // While the mask is still unfilled, a click places the caret at the first position
            // instead of where the mouse landed.
            if (mbox.Text == "__+_")
            {
                pog_tbx.Focus();
                pog_tbx.Select(0, 0);
                e.Handled = true;
            }
        }
        private void pog_tbx_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox mbox = sender as MaskedTextBox;
            if (mbox.Text == "__+_")
            {
                // Only arrow keys are redirected; other keys reach the mask as usual.
                if (e.Key == Key.Right || e.Key == Key.Left || e.Key == Key.Up || e.Key == Key.Down)
                {
                    pog_tbx.Focus();
                    pog_tbx.Select(0, 0);
                    e.Handled = true;
                }
            }
        }
        private void pog_tbx_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        private void pma_tbx_GotFocus(object sender, RoutedEventArgs e)
        {
            Conversions.GetPMAcalculation();
        }
        #endregion
    }
}
