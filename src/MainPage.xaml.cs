/*
 * The main page; its code only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ArtHistoryFlashcards
{
    public partial class MainPage : UserControl
    {
        public MainPage()
        {
            InitializeComponent();
        }
    }
}
