/*
 * Exposes one solid brush for each public static Color property of Colors, found by reflection,
 * skipping GhostWhite.
 */
using System; using System.Runtime;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.Generic;

namespace ArtHistoryFlashcards
{
    public class StockSolidBrushes
    {
        static StockSolidBrushes()
        {
            var vals = typeof(Colors).GetProperties(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);

            var r = vals.Where(b => b.PropertyType == typeof(Color) && b.Name != "GhostWhite");
            var m = r.Select(b => (Color)b.GetValue(null, null));

            // The query is deferred, so each enumeration of Brushes creates new SolidColorBrush
            // instances.
            Brushes = m.Select(b => new SolidColorBrush(b));
        }

        public static IEnumerable<SolidColorBrush> Brushes { get; private set; }

    }
}
