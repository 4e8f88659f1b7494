/*
 * Two delegate types with the same signature, taking the sender and a SelectedColorEventArgs,
 * named for a selected color having changed and changing.
 */
using System.Windows;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ColorPickerPrimitives;

namespace ArtHistoryFlashcards
{
    public delegate void SelectedColorChangedHandler(object sender, SelectedColorEventArgs e);
    public delegate void SelectedColorChangingHandler(object sender, SelectedColorEventArgs e);
}
