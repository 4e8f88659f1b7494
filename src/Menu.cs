/*
 * Builds one button per item of ItemsSource inside a bordered panel. Clicking a button records its
 * index in SelectedIndex and closes the menu. A click outside closes the menu without setting
 * SelectedIndex.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ArtHistoryFlashcards
{
    /// <summary>
    /// A popup menu of its items; SelectedIndex is the chosen item's index, or null
    /// when the menu closed without a choice.
    /// </summary>
    public class Menu : Dialog
    {
        public IEnumerable ItemsSource { get; set; }

        public int? SelectedIndex { get; private set; }

        protected override FrameworkElement GetContent()
        {
            StackPanel panel = new StackPanel();
            int index = 0;
            // ItemsSource must be set before Show; a null source makes the foreach throw.
            foreach (object item in ItemsSource)
            {
                // Copying the counter gives each click handler its own value, so the third item's
                // button sets SelectedIndex to 2. Capturing index itself would give every handler
                // the final count.
                int itemIndex = index++;
                Button button = new Button();
                // Gives each button a distinct name built from its index: MenuItem0, MenuItem1 and
                // so on.
                button.Name = "MenuItem" + itemIndex;
                button.Content = item;
                button.Click += (sender, e) =>
                {
                    SelectedIndex = itemIndex;
                    Close();
                };
                panel.Children.Add(button);
            }

            Border border = new Border();
            border.Background = new SolidColorBrush(Colors.White);
            border.BorderBrush = new SolidColorBrush(Colors.Gray);
            border.BorderThickness = new Thickness(1);
            border.Child = panel;
            return border;
        }

        protected override void OnClickOutside()
        {
            Close();
        }
    }
}
