using System.Windows.Controls;
using System.Windows.Input;

namespace ArtHistoryFlashcards
{
    /// <summary>
    /// Joins a text box to its context menu: a right click opens the menu where it was made.
    /// </summary>
    public class RTBController
    {
        private readonly RichTextBox m_richTextBox;

        public RTBController(RichTextBox richTextBox)
        {
            m_richTextBox = richTextBox;
            m_richTextBox.MouseRightButtonDown += OnMouseRightButtonDown;
            m_richTextBox.MouseRightButtonUp += OnMouseRightButtonUp;
        }

        void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        void OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            new RTBContextMenu(m_richTextBox).Show(e.GetPosition(null));
        }
    }
}
