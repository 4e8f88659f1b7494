/*
 * Ribbon group for inserting text boxes, images, media and symbols into a card face. Button clicks
 * are forwarded to handlers on App.Instance.MainContent, and the image and media buttons first
 * show a two-item menu below the button. A symbols popup made once in the constructor shares the
 * InsertSymbolCommand resource with its picker and opens while the symbol button is checked.
 * OnSelectedElementChanged must be called whenever the selection changes, so that the command
 * targets the current element and the symbol button is shown only for rich text boxes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using Telerik.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ArtHistoryFlashcards
{
    public partial class RibbonGroupInsert : UserControl
    {
        /// <summary>
        /// Created in the constructor, and its IsOpen state is tied to BtnInsertSymbol.IsChecked.
        /// </summary>
        Popup symbolsPopup = null;

        public RibbonGroupInsert()
        {
            InitializeComponent();

            SymbolsControl symbols = new SymbolsControl();
            // The same command instance is retargeted in OnSelectedElementChanged, so the picker
            // inserts into whichever element is currently selected.
            symbols.Command = (InsertSymbolCommand)Resources["_cmd"];
            symbolsPopup = new Popup();
            symbolsPopup.Child = symbols;
            // Two-way, so checking the button opens the popup and closing the popup unchecks the
            // button.
            symbolsPopup.SetBinding(Popup.IsOpenProperty, new System.Windows.Data.Binding("IsChecked") { Source = BtnInsertSymbol, Mode = System.Windows.Data.BindingMode.TwoWay });
            // Stays hidden until a RichTextBox is selected.
            BtnInsertSymbol.Visibility = Visibility.Collapsed;
        }

        public void OnSelectedElementChanged(FrameworkElement element)
        {
            ((InsertSymbolCommand)Resources["_cmd"]).Element = element;
            // Closing the popup here also unchecks the button through the two-way binding.
            if (!(element is RichTextBox))
                symbolsPopup.IsOpen = false;

            if (element is RichTextBox)
                BtnInsertSymbol.Visibility = Visibility.Visible;
            else
                BtnInsertSymbol.Visibility = Visibility.Collapsed;
        }

        private void BtnInsertTextBox_Click(object sender, RoutedEventArgs e)
        {
            App.Instance.MainContent.OnInsertTextBox();
        }

        private void BtnInsertImage_Click(object sender, RoutedEventArgs e)
        {
            InsertImage();
        }

        private void BtnInsertMedia_Click(object sender, RoutedEventArgs e)
        {
            InsertMedia();
        }

        private void BtnInsertSymbol_Click(object sender, RoutedEventArgs e)
        {
            OnInsertSymbol();
        }

        private void InsertImage()
        {
            Menu m = new Menu();
            m.ItemsSource = new string[] { "From your computer...", "From a URL..." };
            // Runs when the menu closes: index 0 inserts from a file, 1 from a URL, and any other
            // index does nothing.
            EventHandler eh = delegate(object o, EventArgs a)
            {
                var item = o as Menu;
                switch (item.SelectedIndex)
                {
                    case 0:	// from computer
                        App.Instance.MainContent.OnInsertImageFromFile();
                        break;
                    case 1: // from URL
                        App.Instance.MainContent.OnInsertImageFromUrl();
                        break;
                }
            };
            m.Closed += eh;
            // The button's top-left corner is mapped into MainContent coordinates and the menu is
            // dropped by the button's height; a button at (300, 20) that is 60 high puts the menu
            // at (300, 80).
            Point pt = BtnInsertImage.TransformToVisual(App.Instance.MainContent).Transform(new Point(0, 0));
            m.Show(new Point(pt.X, pt.Y + BtnInsertImage.ActualHeight));
        }

        private void InsertMedia()
        {
            Menu m = new Menu();
            m.ItemsSource = new string[] { "From your computer...", "From a URL..." };
            // Same pattern as the image menu, but it calls the media handlers.
            EventHandler eh = delegate(object o, EventArgs a)
            {
                var item = o as Menu;
                switch (item.SelectedIndex)
                {
                    case 0:	// from computer
                        App.Instance.MainContent.OnInsertMediaFromFile();
                        break;
                    case 1: // from URL
                        App.Instance.MainContent.OnInsertMediaFromUrl();
                        break;
                }
            };
            m.Closed += eh;
            Point pt = BtnInsertMedia.TransformToVisual(App.Instance.MainContent).Transform(new Point(0, 0));
            m.Show(new Point(pt.X, pt.Y + BtnInsertMedia.ActualHeight));
        }

        /// <summary>
        /// Only positions the popup; opening is left to the toggle binding.
        /// </summary>
        public void OnInsertSymbol()
        {
            // figure screen position of the card face designer
            UIElement designer = App.Instance.MainContent.CardFaceDesigner;
            Point pt = designer.TransformToVisual(App.Instance.MainContent).Transform(new Point(0, 0));
            // Offsets the popup 80 units right and down from the designer's corner; a designer at
            // (150, 100) gives (230, 180).
            symbolsPopup.HorizontalOffset = pt.X + 80;
            symbolsPopup.VerticalOffset = pt.Y + 80;
        }
    }
}
