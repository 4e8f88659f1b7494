/*
 * Asset command that stretches the selected element to its parent's declared size, moves it to the
 * parent's top-left corner, then refreshes the selection and the thumbnail.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;

namespace ArtHistoryFlashcards
{
    public class FitAssetCommand : AssetCommand
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnExecute(object parameter)
        {
            var panel = this.Element.Parent as FrameworkElement;
            this.Element.Width = panel.Width;
            this.Element.Height = panel.Height;
            Canvas.SetLeft(this.Element, 0);
            Canvas.SetTop(this.Element, 0);

            // Selection and thumbnail are refreshed after the size and position change, so both
            // show the new layout.
            this.Designer.UpdateSelectedElement();
            this.Designer.BuildThumbnail();
        }
    }
}
