/*
 * Declares an empty UIElement collection type and a static object list that any code can read or
 * fill.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows;
using Telerik.Windows.Controls;

namespace ArtHistoryFlashcards
{
    public class UIElementCollectionEx : Collection<UIElement>
    {
    }

    public static class ModifiedItemsContainer
    {
        public static List<object> Items = new List<object>();
    }
}
