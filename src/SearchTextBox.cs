/*
 * A TextBox that shows a placeholder TextBlock from its control template while it is empty and
 * does not have focus. The TextBlock is looked up in OnApplyTemplate, where the TextChanged
 * handler is also attached. This means the template must be applied before the focus and text
 * handlers touch it. Focus changes set _isInFocus, and text changes are ignored while the flag is
 * set, so the placeholder stays hidden while the user is editing.
 */
namespace ArtHistoryFlashcards
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public class SearchTextBox : TextBox 
    {
        TextBlock PlaceHolderText;

        public static readonly DependencyProperty PlaceholderTextProperty =
            DependencyProperty.Register("PlaceholderText", typeof(string), typeof(SearchTextBox),
            new PropertyMetadata(string.Empty, PlaceholderTextProperty_Changed));

        /// <summary>
        /// True between OnGotFocus and OnLostFocus.
        /// </summary>
        private bool _isInFocus;

        public string PlaceholderText {
            get { return this.GetValue(SearchTextBox.PlaceholderTextProperty) as string; }
            set { this.SetValue(SearchTextBox.PlaceholderTextProperty, value); }
        }

        static void PlaceholderTextProperty_Changed(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
        }

        void OnTextChanged(object sender, TextChangedEventArgs args) {
            // While the box has focus the placeholder stays hidden, even if the text is cleared.
            // OnLostFocus restores the right state.
            if (_isInFocus) {
                return;
            }
            if (!string.IsNullOrEmpty(this.Text)) {
                PlaceHolderText.Visibility = Visibility.Collapsed;
            } else {
                PlaceHolderText.Visibility = Visibility.Visible;
            }
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();

            // The control template must contain an element named PlaceHolderText.
            PlaceHolderText = (TextBlock)this.GetTemplateChild("PlaceHolderText");
            this.TextChanged += OnTextChanged;
        }

        protected override void OnGotFocus(RoutedEventArgs e) {
            _isInFocus = true;
            base.OnGotFocus(e);
            PlaceHolderText.Visibility = Visibility.Collapsed;
        }

        protected override void OnLostFocus(RoutedEventArgs e) {
            _isInFocus=false;
            base.OnLostFocus(e);
            // When focus leaves and the text is empty, the placeholder shows again. When text
            // remains, it stays hidden.
            if (string.IsNullOrEmpty(this.Text)) {
                PlaceHolderText.Visibility = Visibility.Visible;
            } else {
                PlaceHolderText.Visibility = Visibility.Collapsed;
            }
        }

        protected override void OnKeyUp(KeyEventArgs e) {
            base.OnKeyUp(e);
        }
    }
}
