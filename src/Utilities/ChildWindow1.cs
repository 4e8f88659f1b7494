using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ArtHistoryFlashcards
{
    public partial class ChildWindow1 : ChildWindow
    {
        #region Constructor

        /// <summary>
        /// Button handlers are wired to this window in XAML.
        /// </summary>
        public ChildWindow1()
        {
            InitializeComponent();

            //Handled appropriately in the XAML file.
   
        }

        #endregion

        #region Methods

        /// <summary>
        /// Handles clicks on the back button and closes the window
        /// with a result of true.
        /// </summary>
        /// <param name="sender">The control that originally raised the event, handled by the XAML file.</param>
        /// <param name="e"></param>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the ChildWindow. True tells Closed handlers that the
            // back button was used.
            this.DialogResult = true;
        }


        /// <summary>
        /// Handles clicks on the Forward Button and closes the window
        /// with a result of false.
        /// </summary>
        /// <param name="sender">The control that originally raised the event, handled by the XAML file.</param>
        /// <param name="e"></param>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // False marks the forward button, so listeners can tell the two choices apart.
            this.DialogResult = false;
        }

        #endregion
    }
}
