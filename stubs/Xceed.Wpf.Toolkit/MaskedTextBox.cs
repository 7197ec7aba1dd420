// Stands in for Xceed's MaskedTextBox (Extended WPF Toolkit, not served): a TextBox that shows its Mask with
// '_' in each place to fill and accepts only fitting characters there ('0' and '9' a digit, 'L' a letter,
// 'A' and 'a' a letter or digit, '?' and '&' any character); other mask characters stand as they are.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class MaskedTextBox : TextBox
    {
        private const char PromptChar = '_';

        public static readonly DependencyProperty MaskProperty = DependencyProperty.Register(
            "Mask", typeof(string), typeof(MaskedTextBox), new PropertyMetadata(string.Empty, OnMaskChanged));

        public string Mask
        {
            get { return (string)GetValue(MaskProperty); }
            set { SetValue(MaskProperty, value); }
        }

        private static void OnMaskChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (MaskedTextBox)d;
            box.Text = box.EmptyText();
        }

        private string EmptyText()
        {
            var chars = (Mask ?? string.Empty).ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (IsPlace(chars[i]))
                {
                    chars[i] = PromptChar;
                }
            }
            return new string(chars);
        }

        /// <summary>
        /// MaskedTextProvider, which the toolkit builds on, also takes '#' and 'C' as places and
        /// '\', '&lt;' and '&gt;' as escape and case marks; here all of these stand as literals.
        /// </summary>
        private static bool IsPlace(char maskChar)
        {
            return "09LAa?&".IndexOf(maskChar) >= 0;
        }

        /// <summary>
        /// '?' takes any character here, where MaskedTextProvider wants a letter; 'L' takes any
        /// letter rather than only ASCII ones, and '9' takes no space.
        /// </summary>
        private static bool Fits(char maskChar, char c)
        {
            switch (maskChar)
            {
                case '0':
                case '9':
                    return char.IsDigit(c);
                case 'L':
                    return char.IsLetter(c);
                case 'A':
                case 'a':
                    return char.IsLetterOrDigit(c);
                default:
                    return true;
            }
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (string.IsNullOrEmpty(Mask))
            {
                base.OnPreviewTextInput(e);
                return;
            }
            e.Handled = true;
            var text = Text.Length == Mask.Length ? Text.ToCharArray() : EmptyText().ToCharArray();
            int position = SelectionStart;
            foreach (char c in e.Text)
            {
                while (position < Mask.Length && !IsPlace(Mask[position]))
                {
                    position++;
                }
                if (position >= Mask.Length || !Fits(Mask[position], c))
                {
                    break;
                }
                text[position++] = c;
            }
            Text = new string(text);
            SelectionStart = position;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (!string.IsNullOrEmpty(Mask) && (e.Key == Key.Back || e.Key == Key.Delete))
            {
                e.Handled = true;
                var text = Text.Length == Mask.Length ? Text.ToCharArray() : EmptyText().ToCharArray();
                int position = e.Key == Key.Back ? SelectionStart - 1 : SelectionStart;
                while (position >= 0 && position < Mask.Length && !IsPlace(Mask[position]))
                {
                    position += e.Key == Key.Back ? -1 : 1;
                }
                if (position >= 0 && position < Mask.Length)
                {
                    text[position] = PromptChar;
                    Text = new string(text);
                    SelectionStart = e.Key == Key.Back ? position : position + 1;
                }
                return;
            }
            base.OnPreviewKeyDown(e);
        }
    }
}
