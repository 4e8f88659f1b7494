/*
 * Shows a small cut/copy/paste menu for one RichTextBox as a Dialog. GetContent builds the menu
 * from the "RTBContextMenuTemplate" resource, finds its three named buttons and hooks each Click
 * to a handler. Each handler moves plain text between the box's current selection and the
 * clipboard, swallows any exception and then closes the dialog. Clicking outside the menu also
 * closes it. GetRTBContextMenuTemplate builds a similar bordered layout in code, with icons and
 * labels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace ArtHistoryFlashcards
{
    public class RTBContextMenu : Dialog
    {
        /// <summary>
        /// Target box, set once by the constructor; all three actions read or replace its
        /// Selection.Text.
        /// </summary>
        private RichTextBox m_richTextBox = null;
        /// <summary>
        /// The button fields stay null until GetContent runs and assigns them from the loaded
        /// template.
        /// </summary>
        Button m_cutButton = null;
        Button m_copyButton = null;
        Button m_pasteButton = null;

        public RTBContextMenu(RichTextBox richTextBox)
        {
            m_richTextBox = richTextBox;
        }

        /// <summary>
        /// LoadContent makes a new element tree on every call, so each call wires handlers to fresh
        /// buttons. The casts throw if the resource or any of the names CutButton, CopyButton or
        /// PasteButton is missing or of another type.
        /// </summary>
        protected override FrameworkElement GetContent()
        {
            FrameworkElement r_root = (FrameworkElement)((DataTemplate)Application.Current.Resources["RTBContextMenuTemplate"]).LoadContent();
            m_cutButton = (Button)r_root.FindName("CutButton");
            m_cutButton.Click += OnCutClick;
            m_copyButton = (Button)r_root.FindName("CopyButton");
            m_copyButton.Click += OnCopyClick;
            m_pasteButton = (Button)r_root.FindName("PasteButton");
            m_pasteButton.Click += OnPasteClick;
            return r_root;
        }

        #region Visual structure

        /// <summary>
        /// Builds a white, 1px-bordered panel with a soft drop shadow around a two-column grid. The
        /// 25px first column is the icon strip, filled with a light rectangle and a 1px divider on
        /// its right edge. The 105px second column holds the labels, and every button spans both
        /// columns.
        /// </summary>
        private static FrameworkElement GetRTBContextMenuTemplate()
        {
            Border outer_border = new Border();
            outer_border.Background = new SolidColorBrush(Colors.White);
            outer_border.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 167, 171, 176));
            outer_border.BorderThickness = new Thickness(1);
            outer_border.Effect = new DropShadowEffect { BlurRadius = 3, Color = Color.FromArgb(255, 230, 227, 236) };

            Grid inner_grid = new Grid();
            inner_grid.Margin = new Thickness(1);
            inner_grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25) });
            inner_grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(105) });
            outer_border.Child = inner_grid;
            Rectangle icon_bg = new Rectangle();
            icon_bg.Fill = new SolidColorBrush(Color.FromArgb(255, 233, 238, 238));
            inner_grid.Children.Add(icon_bg);
            Rectangle icon_border = new Rectangle();
            icon_border.Fill = new SolidColorBrush(Color.FromArgb(255, 226, 228, 231));
            icon_border.HorizontalAlignment = HorizontalAlignment.Right;
            icon_border.Width = 1;
            inner_grid.Children.Add(icon_border);

            // cut
            Button btn_cut = new Button();
            btn_cut.Style = Application.Current.Resources["ListPickerButtonStyle"] as Style;
            // All three buttons sit top-aligned in the same grid cell and are stacked only by
            // their top margins.
            btn_cut.VerticalAlignment = VerticalAlignment.Top;
            btn_cut.Height = 22;
            btn_cut.HorizontalAlignment = HorizontalAlignment.Stretch;
            btn_cut.HorizontalContentAlignment = HorizontalAlignment.Left;
            btn_cut.Margin = new Thickness(0, 0, 0, 0);
            Grid.SetColumnSpan(btn_cut, 2);

            StackPanel stk_cut = new StackPanel();
            stk_cut.Orientation = Orientation.Horizontal;

            Image icon_cut = new Image();
            icon_cut.HorizontalAlignment = HorizontalAlignment.Left;
            icon_cut.Height = 16;
            icon_cut.Width = 16;
            icon_cut.Margin = new Thickness(1, 0, 0, 0);
            // The relative URI resolves the icon against the application's base location.
            icon_cut.Source = new BitmapImage(new Uri("cut.png", UriKind.RelativeOrAbsolute));
            stk_cut.Children.Add(icon_cut);

            TextBlock txt_cut = new TextBlock();
            txt_cut.HorizontalAlignment = HorizontalAlignment.Left;
            txt_cut.Text = "Cut";
            // The icon's 1px margin plus its 16px width puts this 16px margin's text at 33px, past
            // the 25px icon column.
            txt_cut.Margin = new Thickness(16, 0, 0, 0);
            stk_cut.Children.Add(txt_cut);

            btn_cut.Content = stk_cut;
            inner_grid.Children.Add(btn_cut);

            // copy
            Button btn_copy = new Button();
            btn_copy.Style = Application.Current.Resources["ListPickerButtonStyle"] as Style;
            btn_copy.VerticalAlignment = VerticalAlignment.Top;
            btn_copy.Height = 22;
            btn_copy.HorizontalAlignment = HorizontalAlignment.Stretch;
            btn_copy.HorizontalContentAlignment = HorizontalAlignment.Left;
            // 24 equals the 22px height of the cut button plus a 2px gap, and the paste button's
            // 48 continues the same step.
            btn_copy.Margin = new Thickness(0, 24, 0, 0);
            Grid.SetColumnSpan(btn_copy, 2);

            StackPanel stk_copy = new StackPanel();
            stk_copy.Orientation = Orientation.Horizontal;

            Image icon_copy = new Image();
            icon_copy.HorizontalAlignment = HorizontalAlignment.Left;
            icon_copy.Height = 16;
            icon_copy.Width = 16;
            icon_copy.Margin = new Thickness(1, 0, 0, 0);
            icon_copy.Source = new BitmapImage(new Uri("copy.png", UriKind.RelativeOrAbsolute));
            stk_copy.Children.Add(icon_copy);

            TextBlock txt_copy = new TextBlock();
            txt_copy.HorizontalAlignment = HorizontalAlignment.Left;
            txt_copy.Text = "Copy";
            txt_copy.Margin = new Thickness(16, 0, 0, 0);
            stk_copy.Children.Add(txt_copy);

            btn_copy.Content = stk_copy;
            inner_grid.Children.Add(btn_copy);

            // paste
            Button btn_paste = new Button();
            btn_paste.Style = Application.Current.Resources["ListPickerButtonStyle"] as Style;
            btn_paste.VerticalAlignment = VerticalAlignment.Top;
            btn_paste.Height = 22;
            btn_paste.HorizontalAlignment = HorizontalAlignment.Stretch;
            btn_paste.HorizontalContentAlignment = HorizontalAlignment.Left;
            btn_paste.Margin = new Thickness(0, 48, 0, 0);
            Grid.SetColumnSpan(btn_paste, 2);

            StackPanel stk_paste = new StackPanel();
            stk_paste.Orientation = Orientation.Horizontal;

            Image icon_paste = new Image();
            icon_paste.HorizontalAlignment = HorizontalAlignment.Left;
            icon_paste.Height = 16;
            icon_paste.Width = 16;
            icon_paste.Source = new BitmapImage(new Uri("paste.png", UriKind.RelativeOrAbsolute));
            stk_paste.Children.Add(icon_paste);
            icon_paste.Margin = new Thickness(1, 0, 0, 0);

            TextBlock txt_paste = new TextBlock();
            txt_paste.HorizontalAlignment = HorizontalAlignment.Left;
            txt_paste.Text = "Paste";
            txt_paste.Margin = new Thickness(16, 0, 0, 0);
            stk_paste.Children.Add(txt_paste);

            btn_paste.Content = stk_paste;

            inner_grid.Children.Add(btn_paste);

            return outer_border;
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// The handlers ignore sender and args and just run the matching action, which also closes
        /// the menu.
        /// </summary>
        void OnCopyClick(object sender, RoutedEventArgs e) { CopyToClipboard(); }
        void OnCutClick(object sender, RoutedEventArgs e) { CutToClipboard(); }
        void OnPasteClick(object sender, RoutedEventArgs e) { PasteFromClipboard(); }

        #endregion

        #region Context menu actions

        private void CutToClipboard()
        {
            // Clearing runs only after SetText succeeds, because both are in one try. If copying
            // throws, the selection is kept. The menu closes either way.
            try { Clipboard.SetText(m_richTextBox.Selection.Text); m_richTextBox.Selection.Text = ""; }
            catch { }
            Close();
        }

        private void CopyToClipboard()
        {
            // Leaves the text box unchanged, and any clipboard failure is ignored before closing.
            try { Clipboard.SetText(m_richTextBox.Selection.Text); }
            catch (Exception) { }
            Close();
        }

        private void PasteFromClipboard()
        {
            // Replaces the selection with the clipboard's text. If GetText throws, the assignment
            // never happens and the selection is left as is.
            try { m_richTextBox.Selection.Text = Clipboard.GetText(); }
            catch (Exception) { }
            Close();
        }

        #endregion

        /// <summary>
        /// A click outside the menu dismisses it without touching the text or the clipboard.
        /// </summary>
        protected override void OnClickOutside()
        {
            Close();
        }
    }
}
