/*
 * Binding converter that shows a Color by its name from the Colors class when one matches, and
 * otherwise by the color's own string form.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace ArtHistoryFlashcards
{
    public class ColorNameToStringValueConverter : IValueConverter
    {
        private static PropertyInfo[] colorProperties;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static ColorNameToStringValueConverter()
        {
            Type colorsType = typeof(Colors);
            // These are read once per type, and the static properties of Colors serve as the
            // lookup table for every conversion.
            colorProperties = colorsType.GetProperties(BindingFlags.Public | BindingFlags.Static);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Compares the value of each Color-typed property with the input. The first match's
            // name wins, and with no match the null result falls through to value.ToString().
            return (from p in colorProperties
                    where p.PropertyType == typeof(Color) && (((Color)p.GetValue(null, null)) == (Color)value)
                select p.Name).FirstOrDefault<string>() ?? value.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
