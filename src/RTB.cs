/*
 * A rich text box that, on a left click, looks for another RichTextBox under the pointer and, when
 * one is found, makes itself read-only and passes focus to that box.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Runtime.CompilerServices;

namespace ArtHistoryFlashcards
{
    /// <summary>
    /// Custom RTB class that ensure that the text editing options do not accidentally work. 
    /// </summary>
    public class RTB : RichTextBox
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            Point mouesLocation = e.GetPosition(this);
            // Hit testing runs in root visual coordinates, so the click point, relative to this
            // box, is first transformed into the root's space.
            GeneralTransform gt = this.TransformToVisual(Application.Current.RootVisual);

            mouesLocation = gt.Transform(mouesLocation);

            var elements = VisualTreeHelper.FindElementsInHostCoordinates(mouesLocation, Application.Current.RootVisual);

            // Excluding this instance keeps the box from matching itself, since it is under the
            // pointer too; the first other match gets focus.
            var element = elements.Where(b => (b is RichTextBox) && b != this).FirstOrDefault();

            if (element != null)
            {
                this.IsReadOnly = true;
                (element as RichTextBox).Focus();
            }
        }
    }
}
