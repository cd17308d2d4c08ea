using System.Windows.Forms;

namespace Ixletra
{
    public static class ScrollTb
    {
        public static void ScrollToBottom(TextBox textBox)
        {
            // Putting the caret after the last character makes ScrollToCaret show the end of the
            // text.
            textBox.SelectionStart = textBox.Text.Length;
            textBox.ScrollToCaret();
        }
    }
}
