/*
 * Keeps track of one selected element on a Canvas shown inside a Viewbox, and draws a BBoxElement
 * over it that follows its position and size in the Viewbox's scaled space. SetCanvas must run
 * before anything is selected, because the box is placed using the Viewbox's first child, a
 * Border, and its RenderTransform. Elements registered through Add become selected on mouse press,
 * or on focus if they are a RichTextBox. Mouse moves and drags of the box are scaled back through
 * the inverse transform and applied to the element's Canvas position. Edge drags resize the
 * element the same way, and listeners are told through SelectedElementChanged and
 * SelectedObjectDragged.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ArtHistoryFlashcards
{
    public class DesignerController : DependencyObject
    {
        /// <summary>
        /// Created on the first selection and added to the board; it is removed and set to null
        /// when the selection clears. Its position and size are in scaled space, not in the
        /// element's canvas units.
        /// </summary>
        BBoxElement bounder;
        Canvas board;
        Viewbox viewbox;

        public static readonly DependencyProperty SelectedElementProperty = DependencyProperty.Register("SelectedElement", typeof(FrameworkElement), typeof(DesignerController), new PropertyMetadata(null, new PropertyChangedCallback(OnSelectedElementPropertyChanged)));
        private static void OnSelectedElementPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            DesignerController controller = obj as DesignerController;
            FrameworkElement newElement = e.NewValue as FrameworkElement;
            FrameworkElement oldElement = e.OldValue as FrameworkElement;
            if (oldElement != null)
            {
                oldElement.Visibility = System.Windows.Visibility.Collapsed;
                oldElement.Visibility = System.Windows.Visibility.Visible;
            }
            // Unhooking the old element means that resizing it after it loses selection no longer
            // moves the box.
            if (e.OldValue != null)
            {
                oldElement.SizeChanged -= controller.OnSelectedElementSizeChanged;
            }
            if (newElement != null)
            {
                // By the time this callback runs, SelectedElement already returns the new value,
                // so this hooks the new element.
                controller.SelectedElement.SizeChanged += controller.OnSelectedElementSizeChanged;
            }
            // The box is placed or removed before listeners are notified, so handlers see it in
            // its current state.
            controller.UpdateSelectedElement();
            if (controller.SelectedElementChanged != null)
            {
                controller.SelectedElementChanged(newElement);
            }
        }
        public delegate void OnSelectedElementChanged(FrameworkElement elem);
        public event OnSelectedElementChanged SelectedElementChanged = null;
  
        public FrameworkElement SelectedElement
        {
            get { return GetValue(SelectedElementProperty) as FrameworkElement; }
            set { SetValue(SelectedElementProperty, value); }
        }

        public delegate void OnSelectedObjectDragged();
        public event OnSelectedObjectDragged SelectedObjectDragged = null;
        
        /// <summary>
        /// Both references are needed by UpdateSelectedElement and the drag handlers, so this must
        /// be called before any selection or drag.
        /// </summary>
        public void SetCanvas(Canvas board, Viewbox vb)
        {
            this.board = board;
            viewbox = vb;
            // A Viewbox resize changes the scale, so the box has to be computed again.
            viewbox.SizeChanged += OnSizeChanged;
        }
        void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateSelectedElement();
        }
        public void Add(FrameworkElement elem)
        {
            if (elem is ImageAsset)
            {
                ImageAsset ia = elem as ImageAsset;
                ia.Cursor = Cursors.Hand;
            }
            // This is true for every element except a RichTextBox, which is selected through focus
            // instead of mouse press and drag.
            if (elem is ImageAsset || !(elem is RichTextBox))
            {
                elem.MouseLeftButtonDown += OnMouseLeftButtonDown;
                elem.MouseLeftButtonUp += OnMouseLeftButtonUp;
                elem.MouseMove += OnMouseMove;
                return;
            }
            elem.GotFocus += OnGotFocus;
            elem.LostFocus += OnLostFocus;
        }
        static void AlertLoc(string v)
        {
        }

        /// <summary>
        /// For example, at a scale of 0.5, an element at (200,100) with Width 400 and Height 300
        /// gives a box at (100,50) with a size of 200 by 150. Transforming the size as a point
        /// holds only for a pure scale. A NaN Width or Height falls back to the laid-out Actual
        /// size.
        /// </summary>
        public void UpdateSelectedElement()
        {
            if (SelectedElement != null)
            {
                if (bounder == null)
                {
                    bounder = new BBoxElement();
                    board.Children.Add(bounder);
                    bounder.ControlPointDragged += OnBBoxControlPointDragged;
                    bounder.Dragged += OnBBoxDragged;
                }
                double x = Canvas.GetLeft(SelectedElement);
                double y = Canvas.GetTop(SelectedElement);
                // The cast throws if the Viewbox's first visual child is not a Border.
                GeneralTransform gt = ((Border)VisualTreeHelper.GetChild(viewbox, 0)).RenderTransform;
                Point l = gt.Transform(new Point(x, y));

                Canvas.SetLeft(bounder, l.X);
                Canvas.SetTop(bounder, l.Y);
                double width = double.IsNaN(SelectedElement.Width) ? SelectedElement.ActualWidth : SelectedElement.Width;
                double height = double.IsNaN(SelectedElement.Height) ? SelectedElement.ActualHeight : SelectedElement.Height;
                Point size = gt.Transform(new Point(width, height));
                bounder.Width = size.X;
                bounder.Height = size.Y;
            }
            else
            {
                if (bounder != null)
                {
                    board.Children.Remove(bounder);
                }
                // Clearing the field makes the next selection create a new box and subscribe to
                // its events again.
                bounder = null;
            }
        }

        void OnSelectedElementSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            UpdateSelectedElement();
        }
        /// <summary>
        /// Returns b when a is NaN, as with an unset Width; otherwise it returns a.
        /// </summary>
        double FindDimension(double a, double b)
        {
            if (double.IsNaN(a))
            {
                return b;
            }
            return a;
        }

        /// <summary>
        /// The box has already taken its new size, so the element's size is derived from it: a box
        /// 200 wide at a scale of 0.5 makes the element 400 wide. Left and top edge drags also
        /// shift the element's origin by the offset converted to canvas units. Right and bottom
        /// edges need only the size change.
        /// </summary>
        void OnBBoxControlPointDragged(object sender, double offsetX, double offsetY, int draggingBits)
        {
            Border border = (Border)VisualTreeHelper.GetChild(viewbox, 0);
            ScaleTransform gt = border.RenderTransform as ScaleTransform;
            Point actualLoc = gt.Inverse.Transform(new Point(bounder.Width, bounder.Height));
            SelectedElement.Width = actualLoc.X;
            SelectedElement.Height = actualLoc.Y;
            if ((draggingBits & (int)DragDirection.Left) == (int)DragDirection.Left)
            {
                actualLoc = gt.Inverse.Transform(new Point(offsetX, 0));
                Canvas.SetLeft(SelectedElement, Canvas.GetLeft(SelectedElement) - actualLoc.X);
            }
            if ((draggingBits & (int)DragDirection.Top) == (int)DragDirection.Top)
            {
                actualLoc = gt.Inverse.Transform(new Point(0, offsetY));
                Canvas.SetTop(SelectedElement, Canvas.GetTop(SelectedElement) - actualLoc.Y);
            }
            // Realigns the box with the element's new canvas values.
            UpdateSelectedElement();
            RaiseSelectedObjectDragged();
        }
        /// <summary>
        /// The x and y deltas are in scaled space. The element moves by the delta divided by the
        /// scale, while the box moves by the raw delta: at 0.5, a delta of (10,4) moves the element
        /// by (20,8).
        /// </summary>
        void OnBBoxDragged(object sender, double x, double y)
        {
            Border border = (Border)VisualTreeHelper.GetChild(viewbox, 0);
            ScaleTransform gt = border.RenderTransform as ScaleTransform;
            Point actualLoc = gt.Inverse.Transform(new Point(x, y));
            Canvas.SetLeft(SelectedElement, actualLoc.X + Canvas.GetLeft(SelectedElement));
            Canvas.SetTop(SelectedElement, actualLoc.Y + Canvas.GetTop(SelectedElement));
            Canvas.SetLeft(bounder, x + Canvas.GetLeft(bounder));
            Canvas.SetTop(bounder, y + Canvas.GetTop(bounder));
            RaiseSelectedObjectDragged();
        }
        void OnGotFocus(object sender, RoutedEventArgs e)
        {
            SelectedElement = sender as FrameworkElement;
            AlertLoc("Got focus");
        }
        void OnLostFocus(object sender, RoutedEventArgs e)
        {
            AlertLoc("Lost focus");
        }
        void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The position is taken relative to the root, so later moves compare in the same
            // frame. Mouse capture keeps move and release events coming even when the pointer
            // leaves the element, and Handled stops the press from bubbling up.
            SelectedElement = sender as FrameworkElement;
            previousMouseLocation = e.GetPosition(null);
            (sender as UIElement).CaptureMouse();
            e.Handled = true;
        }
        /// <summary>
        /// This has a value only between a press and its release.
        /// </summary>
        Point? previousMouseLocation;
        void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (previousMouseLocation.HasValue)
            {
                Point mouseLocation = e.GetPosition(null);
                // Each move sends only the change since the last one: going from (100,100) to
                // (105,98) drags by (5,-2).
                OnBBoxDragged(bounder, mouseLocation.X - previousMouseLocation.Value.X, mouseLocation.Y - previousMouseLocation.Value.Y);
                previousMouseLocation = mouseLocation;
            }
        }
        void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing this stops OnMouseMove from dragging until the next press.
            previousMouseLocation = null;
            (sender as UIElement).ReleaseMouseCapture();
        }
        /// <summary>
        /// Runs after every move or edge resize of the selected element.
        /// </summary>
        void RaiseSelectedObjectDragged()
        {
            if (SelectedObjectDragged != null)
            {
                SelectedObjectDragged();
            }
        }
    }
}
