/*
 * Keeps the control at a fixed 400 by 307.87 aspect ratio, scaled to fit its enclosing PaneView.
 * On load it walks up the visual tree to the nearest PaneView, hooks that pane's size changes and
 * sizes itself once; each later pane resize recomputes Width and Height from the pane's size less
 * 32.
 */
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using System.Windows;

namespace ArtHistoryFlashcards
{
    /// <summary>
    /// A scaling control that resizes according to the height & width available
    /// </summary>
    public class ScaleControl : ContentControl
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            DependencyObject element = this;
            // Requires a PaneView ancestor, as the loop has no other exit.
            do
            {
                element = VisualTreeHelper.GetParent(element);
            }
            while (!(element is PaneView));

            PaneView pane = element as PaneView;
            // Removing before adding keeps a single subscription if Loaded fires again.
            pane.SizeChanged -= new SizeChangedEventHandler(OnPaneSizeChanged);
            pane.SizeChanged += new SizeChangedEventHandler(OnPaneSizeChanged);
            Resize(pane.ActualWidth, pane.ActualHeight - 32d);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnPaneSizeChanged(object sender, SizeChangedEventArgs args) {PaneView pane = sender as PaneView;Resize(pane.ActualWidth, pane.ActualHeight - 32);}

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Resize(double availableWidth, double availableHeight)
        {
            double widthScale = availableWidth / 400d;
            // A negative height clamps to zero, giving a zero scale.
            double heightScale = System.Math.Max(availableHeight, 0d) / 307.87d;
            double scale;
            // The smaller factor wins so both dimensions fit: available 800 by 307.87 gives
            // widthScale 2 and heightScale 1, so the size is 400 by 307.87.
            if (heightScale < widthScale)
            {
                scale = heightScale;
            }
            else
            {
                scale = widthScale;
            }
            base.Width = scale * 400d;
            base.Height = scale * 307.87d;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSizeChanged(object sender, System.Windows.SizeChangedEventArgs args) { }

        internal static bool AlwaysTrue()
        {
            return true;
        }

        internal static bool AlwaysFalse()
        {
            return false;
        }
    }
}
