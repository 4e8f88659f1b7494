/*
 * Builds a WPF box overlay with two pointer gestures: a transparent framed rectangle fills the
 * Grid, and eight small square handles sit on its corners and edge midpoints. Pressing the frame
 * captures the mouse, and each move raises Dragged with the pointer delta since the previous move,
 * leaving placement to the subscriber. Pressing a handle captures the mouse, and each move resizes
 * Width or Height, then raises ControlPointDragged with the growth and a mask of the sides
 * involved. Each gesture keeps its last pointer position in its own nullable field, and releasing
 * the button clears that field.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;



namespace ArtHistoryFlashcards
{
    public class BBoxElement : Grid
    {
        /// <summary>
        /// Last pointer position during a handle drag, taken from GetPosition(null); null when no
        /// handle is held, so OnDragControlPoint ignores any move.
        /// </summary>
        private Point? dragOffset;
        /// <summary>
        /// Same role as dragOffset, but for dragging the frame; null makes OnDragging ignore moves.
        /// </summary>
        private Point? moveOffset;
        /// <summary>
        /// Handle side length in pixels; the integer division in the handle margin gives -4, so
        /// each handle overhangs the edge by 4 pixels.
        /// </summary>
        private const int controlPointSize = 9;

        private static readonly Brush ControlPointStrokeBrush;
        private static readonly Brush ControlPointFillBrush;
        private static readonly Brush GridBrush;

        /// <summary>
        /// offsetX and offsetY are growth in width and height, where positive means larger, not the
        /// raw pointer delta; draggingBits combines DragDirection flags.
        /// </summary>
        public delegate void OnControlPointDragged(object sender, double offsetX, double offsetY, int draggingBits);

        public event OnControlPointDragged ControlPointDragged;

        public delegate void OnDragged(object sender, double offsetX, double offsetY);

        public event OnDragged Dragged;

        static BBoxElement()
        {
            BBoxElement.GridBrush = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 100, 149, 237));
            BBoxElement.ControlPointStrokeBrush = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 100, 149, 237));
            BBoxElement.ControlPointFillBrush = new SolidColorBrush(Colors.White);
        }

        /// <summary>
        /// The frame is added before the handles, so the later Grid children draw over it; its
        /// Transparent fill, unlike a null fill, lets the interior receive mouse presses.
        /// </summary>
        public BBoxElement()
        {
            Rectangle frame = new Rectangle();
            frame.Stroke = BBoxElement.GridBrush;
            frame.StrokeThickness = 1.0;
            frame.Fill = new SolidColorBrush(Colors.Transparent);
            frame.Cursor = Cursors.Hand;
            frame.MouseLeftButtonDown += new MouseButtonEventHandler(this.BeginDragging);
            frame.MouseLeftButtonUp += new MouseButtonEventHandler(this.EndDragging);
            frame.MouseMove += new MouseEventHandler(this.OnDragging);
            this.Children.Add(frame);

            foreach (VerticalAlignment verticalAlignment in new[] { VerticalAlignment.Top, VerticalAlignment.Center, VerticalAlignment.Bottom })
            {
                foreach (HorizontalAlignment horizontalAlignment in new[] { HorizontalAlignment.Left, HorizontalAlignment.Center, HorizontalAlignment.Right })
                {
                    // Skips the centre cell, so nine alignment pairs yield eight handles.
                    if (verticalAlignment != VerticalAlignment.Center || horizontalAlignment != HorizontalAlignment.Center)
                        this.CreateControlPoint(horizontalAlignment, verticalAlignment);
                }
            }
        }

        private void OnDragControlPoint(object sender, MouseEventArgs args)
        {
            Rectangle rectangle = sender as Rectangle;
            Point position = args.GetPosition(null);
            if (!this.dragOffset.HasValue)
                return;
            double offsetX = 0.0;
            double offsetY = 0.0;
            // True for every handle outside the middle row. For example, moving a top handle from
            // Y=100 to Y=95 gives (95-100)*-1 = +5, so height grows by 5.
            if (rectangle.HorizontalAlignment == HorizontalAlignment.Center || rectangle.VerticalAlignment != VerticalAlignment.Center)
            {
                offsetY = (position.Y - this.dragOffset.Value.Y) * (rectangle.VerticalAlignment == VerticalAlignment.Top ? -1 : 1);
                double newHeight = this.Height + offsetY;
                // A height that would be zero or below is not applied, but offsetY still goes to
                // ControlPointDragged.
                if (newHeight > 0.0) this.Height = newHeight;
            }
            if (rectangle.VerticalAlignment == VerticalAlignment.Center || rectangle.HorizontalAlignment != HorizontalAlignment.Center)
            {
                // Left handles invert the sign, so moving left by 3 pixels widens the box by 3.
                offsetX = (position.X - this.dragOffset.Value.X) * (rectangle.HorizontalAlignment == HorizontalAlignment.Left ? -1 : 1);
                double newWidth = this.Width + offsetX;
                if (newWidth > 0.0) this.Width = newWidth;
            }
            // A corner handle sets one vertical and one horizontal flag; an edge-midpoint handle
            // sets only one.
            int draggingBits = 0;
            if (rectangle.VerticalAlignment == VerticalAlignment.Top)
                draggingBits |= (int)DragDirection.Top;
            else if (rectangle.VerticalAlignment == VerticalAlignment.Bottom)
                draggingBits |= (int)DragDirection.Bottom;
            if (rectangle.HorizontalAlignment == HorizontalAlignment.Left)
                draggingBits |= (int)DragDirection.Left;
            else if (rectangle.HorizontalAlignment == HorizontalAlignment.Right)
                draggingBits |= (int)DragDirection.Right;
            if (this.ControlPointDragged != null)
                this.ControlPointDragged(this, offsetX, offsetY, draggingBits);
            // Storing the current position makes the next move report only the increment since
            // this one.
            this.dragOffset = new Point?(position);
        }

        private void OnReleaseControlPoint(object sender, MouseButtonEventArgs args)
        {
            this.dragOffset = new Point?();
            (sender as Rectangle).ReleaseMouseCapture();
        }

        private void OnClickControlPoint(object sender, MouseButtonEventArgs args)
        {
            // Capturing the mouse keeps move and release events on this 9-pixel handle after the
            // pointer leaves it; Handled stops the press from bubbling to enclosing elements.
            this.dragOffset = new Point?(args.GetPosition(null));
            (sender as Rectangle).CaptureMouse();
            args.Handled = true;
        }

        private void CreateControlPoint(HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment)
        {
            Rectangle control_point = new Rectangle();
            control_point.Margin = new Thickness(-controlPointSize / 2);
            control_point.Stroke = BBoxElement.ControlPointStrokeBrush;
            control_point.StrokeThickness = 1.0;
            control_point.Fill = BBoxElement.ControlPointFillBrush;
            control_point.Cursor = this.GrabCursorForAlignment(horizontalAlignment, verticalAlignment);
            control_point.Width = controlPointSize;
            control_point.Height = controlPointSize;
            control_point.MouseLeftButtonDown += new MouseButtonEventHandler(this.OnClickControlPoint);
            control_point.MouseLeftButtonUp += new MouseButtonEventHandler(this.OnReleaseControlPoint);
            control_point.MouseMove += new MouseEventHandler(this.OnDragControlPoint);
            control_point.VerticalAlignment = verticalAlignment;
            control_point.HorizontalAlignment = horizontalAlignment;
            this.Children.Add(control_point);
        }

        /// <summary>
        /// Middle-row handles get the horizontal resize cursor and middle-column handles the
        /// vertical one. Top-left and bottom-right get SizeNWSE; top-right and bottom-left get
        /// SizeNESW.
        /// </summary>
        private Cursor GrabCursorForAlignment(HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment)
        {
            if (verticalAlignment == VerticalAlignment.Center)
                return Cursors.SizeWE;

            if (horizontalAlignment == HorizontalAlignment.Center)
                return Cursors.SizeNS;

            if (horizontalAlignment == HorizontalAlignment.Left && verticalAlignment == VerticalAlignment.Top)
                return Cursors.SizeNWSE;

            if (verticalAlignment == VerticalAlignment.Top)
                return Cursors.SizeNESW;

            if (horizontalAlignment == HorizontalAlignment.Left && verticalAlignment == VerticalAlignment.Bottom)
                return Cursors.SizeNESW;

            if (verticalAlignment == VerticalAlignment.Bottom)
                return Cursors.SizeNWSE;

            // Reached only for alignments outside Left, Center, Right and Top, Center, Bottom,
            // such as Stretch.
            throw new ArgumentOutOfRangeException();
        }

        private void BeginDragging(object sender, MouseButtonEventArgs args)
        {
            Rectangle rectangle = sender as Rectangle;
            // Window-relative coordinates keep the delta steady while the element itself is being
            // moved.
            this.moveOffset = new Point?(args.GetPosition(null));
            rectangle.CaptureMouse();
            args.Handled = true;
        }

        private void EndDragging(object sender, MouseButtonEventArgs args)
        {
            this.moveOffset = new Point?();
            (sender as Rectangle).ReleaseMouseCapture();
        }

        /// <summary>
        /// The subscriber must reposition the box; the next delta is measured from this move's
        /// position.
        /// </summary>
        private void OnDragging(object sender, MouseEventArgs args)
        {
            if (!this.moveOffset.HasValue)
                return;
            Point position = args.GetPosition(null);
            if (this.Dragged != null)
                this.Dragged(this, position.X - this.moveOffset.Value.X, position.Y - this.moveOffset.Value.Y);
            this.moveOffset = new Point?(position);
        }
    }
}
