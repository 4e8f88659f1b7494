/*
 * Binding converter that turns a card into its one-based position in the Cards list, for numbering
 * thumbnails; it converts one way only.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Runtime.CompilerServices;

namespace ArtHistoryFlashcards
{
    public class CardThumbnailItemIndexConverter : IValueConverter
    {
        public System.Collections.Generic.IList<Card> Cards;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // IndexOf is zero-based, so the first card shows 1; a card not in the list gives -1 +
            // 1 = 0.
            return (this.Cards.IndexOf((Card)value) + 1);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
