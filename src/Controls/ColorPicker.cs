/*
 * Shows a text box whose typed hex value becomes SelectedColor when it has six or eight digits.
 * Setting SelectedColor writes the colour back as text, and the same change handler then parses it
 * again.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Media;

namespace ArtHistoryFlashcards
{
    /// <summary>
    /// Picks a colour typed as #RRGGBB or #AARRGGBB.
    /// </summary>
    public class ColorPicker : UserControl
    {
        private readonly TextBox colorText = new TextBox();
        private Color selectedColor = Color.FromArgb( 255, 128, 128, 128 );

        public ColorPicker()
        {
            colorText.Name = "ColorText";
            colorText.Width = 120;
            colorText.TextChanged += ColorText_TextChanged;
            Content = colorText;
        }

        public Color SelectedColor
        {
            get { return selectedColor; }
            set
            {
                selectedColor = value;
                colorText.Text = value.ToString();
            }
        }

        private void ColorText_TextChanged( object sender, TextChangedEventArgs e )
        {
            string hex = colorText.Text.Trim().TrimStart( '#' );
            uint argb;
            // Text of any other length, or text with a non-hex character, leaves the previous
            // colour in place.
            if( ( hex.Length == 6 || hex.Length == 8 ) &&
                uint.TryParse( hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out argb ) )
            {
                // Six digits get full opacity: "#FF0000" parses to 0x00FF0000 and becomes
                // 0xFFFF0000, so alpha 255, red 255, green 0 and blue 0.
                if( hex.Length == 6 )
                    argb |= 0xFF000000;
                selectedColor = Color.FromArgb( (byte)( argb >> 24 ), (byte)( argb >> 16 ), (byte)( argb >> 8 ), (byte)argb );
            }
        }
    }
}
