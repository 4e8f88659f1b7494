using System; using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace ArtHistoryFlashcards
{
    public partial class SymbolsControl : UserControl
    {
        #region User-Accessible Properties

        /// <summary>
        /// Mouse position in root coordinates at the last drag step; null while no drag is in
        /// progress.
        /// </summary>
        private Point? lastPopupLocation;

        public System.Windows.Input.ICommand Command { get; set; }

        #endregion
        #region Constructors

        public SymbolsControl()
        {
            InitializeComponent();
        }
        #endregion
        #region Events
        /// <summary>
        /// Handles the click event of the close button.
        /// </summary>
        /// <param name="sender">Source of event.</param>
        /// <param name="e">Routed event arguments.</param>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            (Parent as Popup).IsOpen = false;
        }

        /// <summary>
        /// Handles the MouseMove event of the control.
        /// </summary>
        /// <param name="e">Mouse event arguments.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // The popup follows the mouse only between left button down and up.
            if (lastPopupLocation != null)
            {
                Point currentPosition = e.GetPosition(null);
                // The control must be hosted directly as a Popup's child.
                var openPopup = this.Parent as Popup;

                // Calculate the proper placement of the pop-up control by evalutating the current position against the last recorded position of the pop-up control.
                openPopup.HorizontalOffset += currentPosition.X - lastPopupLocation.Value.X;
                openPopup.VerticalOffset += currentPosition.Y - lastPopupLocation.Value.Y;
                // Storing the new point makes each move add only its own delta. Example: moving
                // from (100, 50) to (110, 45) shifts the popup by +10 and -5.
                lastPopupLocation = currentPosition;
            }
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the control.
        /// </summary>
        /// <param name="e">Mouse event arguments.</param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            lastPopupLocation = e.GetPosition(null);
            // Capture keeps MouseMove arriving when a fast drag leaves the control's bounds.
            this.CaptureMouse();
        }

        /// <summary>
        /// Handles the MouseLeftButtonUp event of the control.
        /// </summary>
        /// <param name="e">Mouse event arguments.</param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // With the location cleared, later moves no longer shift the popup.
            lastPopupLocation = null;
        }
        #endregion
        #region Methods
        private void ListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Resetting SelectedIndex below raises SelectionChanged again with no added items;
            // this check ignores that call.
            if (e.AddedItems.Count > 0)
            {
                this.Command.Execute(e.AddedItems[0]);
                // Clearing the selection lets the same symbol be picked again, since reselecting
                // an already selected item raises no SelectionChanged.
                this.ListBox.SelectedIndex = -1;
            }
        }
        #endregion
    }
}
