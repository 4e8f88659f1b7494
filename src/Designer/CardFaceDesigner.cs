/*
 * Hosts a card face's canvas inside a templated designer surface, keeps the selected element in
 * step with a DesignerController, and renders a fresh thumbnail through ThumbnailChanged after
 * content, size, layout or media loading changes. Most rebuilds are queued with
 * Dispatcher.BeginInvoke so they run after the current event and layout work has finished. The
 * template parts are only set in OnApplyTemplate, so BuildThumbnail and CanvasSize need the
 * template to have been applied first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using VideoPlayer;
using System.Windows.Data;

namespace ArtHistoryFlashcards
{
	public class CardFaceDesigner : Control
	{
		#region Events and Properties

		public delegate void OnThumbnailChanged(System.Windows.Media.ImageSource imgSrc);
		public event OnThumbnailChanged ThumbnailChanged;

		public delegate void OnSelectedElementChangedDelegate(FrameworkElement elem);
		public event OnSelectedElementChangedDelegate SelectedElementChanged;

		/// <summary>
		/// Read only in OnApplyTemplate to pick which Settings background the designer canvas binds
		/// to; the change callback is empty, so a later change does not rebind.
		/// </summary>
		public static readonly DependencyProperty IsCardFrontProperty = DependencyProperty.Register("IsCardFront", typeof(bool), typeof(CardFaceDesigner), new PropertyMetadata(false, new PropertyChangedCallback(IsCardFrontPropertyChanged)));
		public bool IsCardFront
		{
			get { return (bool)GetValue(IsCardFrontProperty); }
			set { SetValue(IsCardFrontProperty, value); }
		}
		static void IsCardFrontPropertyChanged(DependencyObject dO, DependencyPropertyChangedEventArgs e)
		{
		}

		public static readonly DependencyProperty SelectedElementProperty = DependencyProperty.Register("SelectedElement", typeof(FrameworkElement), typeof(CardFaceDesigner), new PropertyMetadata(null, new PropertyChangedCallback(SelectedElementPropertyChanged)));
		public FrameworkElement SelectedElement
		{
			get { return GetValue(SelectedElementProperty) as FrameworkElement; }
			set { SetValue(SelectedElementProperty, value); }
		}
		/// <summary>
		/// Sends the new selection to the controller, then raises SelectedElementChanged. The
		/// controller reports selections back through OnCardDesignerControllerElementSelected,
		/// which sets this property again; because a dependency property only calls back on an
		/// actual change, that round trip stops there.
		/// </summary>
		static void SelectedElementPropertyChanged(DependencyObject dO, DependencyPropertyChangedEventArgs e)
		{
			var cfd = dO as CardFaceDesigner;
			var elem = e.NewValue as FrameworkElement;
			cfd.controller.SelectedElement = elem;
			cfd.OnSelectedElementChanged(e.OldValue as FrameworkElement, e.NewValue as FrameworkElement);
		}

		void OnSelectedElementChanged(FrameworkElement oldElem, FrameworkElement newElem)
		{
			if (SelectedElementChanged != null)
				SelectedElementChanged(newElem);

			// ContentChanged is moved from the old rich text box to the new one, so only the
			// selected rich text box triggers thumbnail rebuilds while it is edited.
			var oldRTB = oldElem as RichTextBox;
			if (oldRTB != null) oldRTB.ContentChanged -= OnRichTextContentChanged;

			var newRTB = newElem as RichTextBox;
			if (newRTB != null) newRTB.ContentChanged += OnRichTextContentChanged;
		}

		void OnRichTextContentChanged(object sender, ContentChangedEventArgs e)
		{
			Dispatcher.BeginInvoke(delegate() { BuildThumbnail(); });
		}

		void OnCanvasSizeAreaChanged(object sender, SizeChangedEventArgs e)
		{
			Dispatcher.BeginInvoke(delegate() { BuildThumbnail(); });
		}

		public static readonly DependencyProperty CanvasProperty = DependencyProperty.Register("Canvas", typeof(Canvas), typeof(CardFaceDesigner), new PropertyMetadata(null, new PropertyChangedCallback(CanvasPropertyChaned)));
		public Canvas Canvas
		{
			get { return GetValue(CanvasProperty) as Canvas; }
			set { SetValue(CanvasProperty, value); }
		}
		/// <summary>
		/// Selection is cleared first so nothing stays selected from the replaced canvas. If the
		/// template is not applied yet, OnApplyTemplate attaches the canvas later.
		/// </summary>
		static void CanvasPropertyChaned(DependencyObject dO, DependencyPropertyChangedEventArgs e)
		{
			var cfd = dO as CardFaceDesigner;
			var canvas = e.NewValue as Canvas;

			cfd.SelectedElement = null;
			if (cfd.designerCanvas == null)
				return;

			cfd.designerCanvas.Children.Clear();
			if (canvas != null)
			{
				cfd.designerCanvas.Children.Add(canvas);
				// Each child is cast to FrameworkElement and registered with the controller.
				foreach (FrameworkElement elem in canvas.Children)
					cfd.controller.Add(elem);
			}
		}
		#endregion

		/// <summary>
		/// Template parts; null until OnApplyTemplate runs.
		/// </summary>
		Viewbox viewbox; Canvas designerCanvas, selectedElementCanvas;
		DesignerController controller;

		public CardFaceDesigner()
		{
			DefaultStyleKey = typeof(CardFaceDesigner);
			controller = new DesignerController();
			controller.SelectedElementChanged += OnCardDesignerControllerElementSelected;
			controller.SelectedObjectDragged += OnLayoutChanged;
			SizeChanged += OnCanvasSizeAreaChanged;
		}

		public Size CanvasSize { get { return new Size(designerCanvas.Width, designerCanvas.Height); } }

		public void UpdateSelectedElement() { controller.UpdateSelectedElement(); }

		/// <summary>
		/// Needs Canvas to be set. Loaded, media and image-state handlers each unsubscribe
		/// themselves, so each gives one extra rebuild once the element has content to draw.
		/// </summary>
		public void Add(FrameworkElement elem)
		{
			elem.Loaded += OnElementLoaded;
			if (elem is VideoPlayer.Page)
			{
				(elem as VideoPlayer.Page).MediaOpened += OnMediaOpened;
				(elem as VideoPlayer.Page).MediaFailed += OnImageFailed;
			}
			if (elem is ImageAsset)
				(elem as ImageAsset).StateChanged += OnImageStateChanged;
			this.Canvas.Children.Add(elem);
			controller.Add(elem);
			Dispatcher.BeginInvoke(delegate() { BuildThumbnail(); });
		}

		/// <summary>
		/// Only the first state change is handled; the image is then fitted to the designer canvas
		/// size before the thumbnail is rendered.
		/// </summary>
		void OnImageStateChanged(object sender, EventArgs e)
		{
			ImageAsset ia = sender as ImageAsset;
			ia.StateChanged -= OnImageStateChanged;
			Dispatcher.BeginInvoke(delegate()
			{
				ia.FitToSize(this.CanvasSize);
				BuildThumbnail();
			});
		}
		
		void OnImageFailed(object sender, ExceptionRoutedEventArgs e)
		{
			(sender as VideoPlayer.Page).MediaFailed -= OnImageFailed;
			Dispatcher.BeginInvoke(delegate() { BuildThumbnail(); });
		}

		void OnMediaOpened(object sender, RoutedEventArgs e)
		{
			(sender as VideoPlayer.Page).MediaOpened -= OnMediaOpened;
			Dispatcher.BeginInvoke(delegate() { BuildThumbnail(); });
		}
		
		/// <summary>
		/// Clearing the selection first detaches any rich text subscription and tells the
		/// controller before the element leaves the canvas.
		/// </summary>
		public void RemoveElement(FrameworkElement elem)
		{
			SelectedElement = null;
			Canvas.Children.Remove(elem);
			Dispatcher.BeginInvoke(delegate { BuildThumbnail(); });
		}

		void OnElementLoaded(object sender, RoutedEventArgs e)
		{
			(sender as FrameworkElement).Loaded -= OnElementLoaded;
			Dispatcher.BeginInvoke(delegate() { BuildThumbnail(); });
		}

		public override void OnApplyTemplate()
		{
			viewbox = GetTemplateChild("cardDesignerViewbox") as Viewbox;
			designerCanvas = GetTemplateChild("cardDesignerCanvas") as Canvas;
			if (Canvas != null)
			{
				designerCanvas.Children.Add(Canvas);
				foreach (FrameworkElement elem in Canvas.Children)
					controller.Add(elem);
			}
            // The binding path is fixed here, for example "CardBackBackground" when IsCardFront is
            // false.
            designerCanvas.SetBinding(Canvas.BackgroundProperty, new Binding { Source = Settings.Instance, Path = new PropertyPath(IsCardFront ? "CardFrontBackground" : "CardBackBackground") });

			selectedElementCanvas = GetTemplateChild("selectedElementCanvas") as Canvas;
			controller.SetCanvas(selectedElementCanvas, viewbox);

			// A left click that reaches the control clears the selection.
			base.MouseLeftButtonDown += delegate { SelectedElement = null; };
		}

	    /// <summary>
	    /// UpdateLayout forces a measure and arrange so the render reflects the newest positions
	    /// and sizes; nothing is rendered when no one listens to ThumbnailChanged.
	    /// </summary>
	    public void BuildThumbnail()
		{
			designerCanvas.UpdateLayout();
			if (ThumbnailChanged != null)
				ThumbnailChanged(CardThumbnail.RenderThumbnail(designerCanvas));
		}

		void OnCardDesignerControllerElementSelected(FrameworkElement elem) { SelectedElement = elem; }

		/// <summary>
		/// Raised by the controller while an element is dragged; each notification queues one
		/// rebuild.
		/// </summary>
		void OnLayoutChanged() { Dispatcher.BeginInvoke(delegate() { BuildThumbnail(); }); }

		void OnCanvasLayoutUpdated(object sender, EventArgs e) { Dispatcher.BeginInvoke(delegate() { BuildThumbnail(); }); } 
	}
}
