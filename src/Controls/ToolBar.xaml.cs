/*
 * Connects the toolbar's search box to a single CardSearchWindow created along with the toolbar.
 * Text typed into the window's SearchText is copied into the box. Pressing Enter in the box or
 * clicking the search button runs the window's Search with the box's text. The settings button
 * opens a SettingsWindow, and the box's own populating step is cancelled.
 */
using System; using System.Runtime;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

using Telerik.Windows.Controls;

namespace ArtHistoryFlashcards
{
    public partial class ToolBar : UserControl
    {
        private CardSearchWindow _sw;

        public ToolBar()
        {
            InitializeComponent();
            this._sw = new CardSearchWindow();
            this._sw.SearchText.TextChanged += this.SearchText_TextChanged;
            this.AutocompleteSearchBox.KeyDown += this.AutocompleteSearchBox_KeyDown;
        }


        private void SearchText_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Copying goes only from the window to the box; typing in the box does not change the
            // window's text.
            this.AutocompleteSearchBox.Text = this._sw.SearchText.Text;
        }

        private void AutocompleteSearchBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this._sw.Search(this.AutocompleteSearchBox.Text);
            }
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            this._sw.Search(this.AutocompleteSearchBox.Text);
        }

        private void BtnShowSettings_Click(object sender, RoutedEventArgs e)
        {
            SettingsWindow settings = new SettingsWindow();

            settings.Closed += (o, args) =>
                {
                    if ((settings.DialogResult != null) && settings.DialogResult.GetValueOrDefault())
                    {
                    }
                };

            settings.Show();

        }


        private void AutocompleteSearchBox_Populating(object sender, PopulatingEventArgs e)
        {
            e.Cancel = true;

        }

    }
}
