/*
 * Sets every text asset in storage to one chosen font family and size, then refits each asset's
 * box onto the card surface. A BackgroundWorker only paces the job: its DoWork handler splits the
 * asset list into chunks and, for each chunk, reports progress and spins until the UI-thread
 * ProgressChanged handler has restyled, measured and saved that chunk. The shared list
 * lstFormatted and the flag blnFormatting hand each chunk from one thread to the other. When the
 * worker ends, the progress window is closed, storage is saved and the storage browser is
 * reloaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Threading;
using System.Xml.Linq;
using System.Globalization;

namespace ArtHistoryFlashcards
{
    public partial class FormatCardsDialog : ChildWindow
    {
        private FormatCardsProgress progressWindow;
        /// <summary>
        /// Set by the worker before each progress report and cleared at the end of ProgressChanged;
        /// the worker sleeps while it is true, so the two threads never use lstFormatted at the
        /// same time.
        /// </summary>
        private bool blnFormatting;
        /// <summary>
        /// Current chunk of assets: filled and cleared by the worker thread, read on the UI thread.
        /// </summary>
        private List<XElement> lstFormatted;
        private List<XElement> lstUnFormatted;
        /// <summary>
        /// Gap in pixels kept between text boxes and the card edges; set to 10 in the static
        /// constructor.
        /// </summary>
        private static int modMargin;
        private ComboBoxItem cboSelectedFontItem;
        private FontFamily formatFont;
        private double formatSize;
        /// <summary>
        /// Number of assets per progress report, computed in Format() so that there are at most 250
        /// reports.
        /// </summary>
        private int intChunkSize;

        public FormatCardsDialog()
        {
            InitializeComponent();
            this.progressWindow = new FormatCardsProgress();
            this.lstFormatted = new List<XElement>();
            this.lstUnFormatted = new List<XElement>();
            this.KeyDown += new KeyEventHandler(this.HandleKeyDown);
        }

        /// <summary>
        /// Enter runs the same path as the OK button and Escape cancels, so the dialog can be
        /// driven from the keyboard.
        /// </summary>
        private void HandleKeyDown (object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
        	{
        		this.OKButton_Click (sender, null);
                return;
        	}   
            else if (e.Key == Key.Escape)
        	{
                this.DialogResult = false;
                return;
        	}
        }

        /// <summary>
        /// Runs on the UI thread, where the RichTextBox elements can be created and measured; it
        /// handles the whole current chunk and then clears blnFormatting so the worker can collect
        /// the next one.
        /// </summary>
        private void ProgressChanged (object sender, ProgressChangedEventArgs e)
        {
            foreach (XElement assetData in this.lstFormatted)
            {
                RichTextBox rtb = Storage.CreateTextAsset (assetData) as RichTextBox;

                if (rtb != null)
                {                    
                    // The font is set on the box, each block, each paragraph and each inline, so
                    // that no nested element keeps its own older setting.
                    rtb.FontFamily = this.formatFont;
                    rtb.FontSize = this.formatSize;
                    
                    foreach (System.Windows.Documents.Block block in rtb.Blocks)
                    {
                        block.FontFamily = this.formatFont;
                        block.FontSize = this.formatSize;
                        
                        Paragraph parax = block as Paragraph;
                        
                        if (parax != null)
                        {
                            parax.FontFamily = this.formatFont;
                            parax.FontSize = this.formatSize;
                            
                            foreach (Inline run in parax.Inlines)
                            {
                                run.FontFamily = this.formatFont;
                                run.FontSize = this.formatSize;
                            }
                        }
                    }
            
                    // Stored positions and sizes are fractions of a 400 by 307.87 card surface;
                    // they are scaled to pixels here and divided back before saving.
                    double x2 = double.Parse(assetData.Attribute("X").Value, CultureInfo.InvariantCulture) * 400.0;
                    double y2 = double.Parse(assetData.Attribute("Y").Value, CultureInfo.InvariantCulture) * 307.87;
                    double width = double.Parse(assetData.Attribute("Z").Value, CultureInfo.InvariantCulture) * 400.0;
                    double height = double.Parse(assetData.Attribute("ZZ").Value, CultureInfo.InvariantCulture) * 307.87;
                    
                    // The box sits in the staging area only while it is measured and is removed
                    // again below.
                    App.Instance.MainContent.ThumbnailStagingArea.Children.Add (rtb);

                    // Measuring with unlimited space gives the unwrapped width of the restyled
                    // text.
                    rtb.Measure (new Size(double.PositiveInfinity, double.PositiveInfinity));
                    
                    double w2 = rtb.DesiredSize.Width;
                    double h2 = rtb.DesiredSize.Height;
                    
                    // Text wider than the card minus both margins (380 pixels) is remeasured at
                    // that width so it wraps, and its height is taken from the wrapped layout.
                    if (w2 > 400.0 - modMargin * 2)
                    {
                        rtb.Measure (new Size (400.0 - modMargin * 2, double.PositiveInfinity));
                        w2 = 400.0 - modMargin * 2;
                        h2 = rtb.DesiredSize.Height;
                    }
                    
                    // Shifts the box back inside the right and bottom margins; the left and top
                    // clamps that follow take precedence if the box is larger than the space.
                    // Example: X 0.9 gives x2 360, and with w2 100, 460 > 390, so x2 becomes 290
                    // and X is saved as 0.725.
                    if (x2 + w2 > 400.0 - modMargin)
                    {
                        x2 = 400.0 - modMargin - w2;
                    }
                    
                    if (y2 + h2 > 307.87 - modMargin)
                    {
                        y2 = 307.87 - modMargin - h2;
                    }
                    
                    if (x2 < modMargin)
                    {
                        x2 = modMargin;
                    }
                    
                    if (y2 < modMargin)
                    {
                        y2 = modMargin;
                    }
                    
                    // Z and ZZ are overwritten with the measured width and height, so each box now
                    // matches its restyled text.
                    assetData.Attribute("X").SetValue(x2 / 400.0);
                    assetData.Attribute("Y").SetValue(y2 / 307.87);
                    assetData.Attribute("Z").SetValue(w2 / 400.0);
                    assetData.Attribute("ZZ").SetValue(h2 / 307.87);
                    
                    App.Instance.MainContent.ThumbnailStagingArea.Children.Remove (rtb);                    
                }

                Storage.SaveTextAsset (assetData, rtb);
            }

            // ProgressPercentage carries the number of assets handed out so far, not a percentage,
            // which fits the bar's Maximum of the asset count.
            this.progressWindow.ProgressBar.Value = e.ProgressPercentage;

            this.blnFormatting = false;
        }

        /// <summary>
        /// Closes the progress window, marks storage dirty and saves it, then unloads and reloads
        /// the storage browser so it picks up the rewritten assets.
        /// </summary>
        private void FormattingComplete (object sender, RunWorkerCompletedEventArgs e)
        {
            this.progressWindow.DialogResult = true;

            Storage.IsDirty = true;

            App.Instance.Save (false);

            App.Instance.MainContent.StorageBrowser.Unload();
            App.Instance.MainContent.StorageBrowser.Load();
        }

        /// <summary>
        /// Worker-thread side: moves assets into lstFormatted one at a time and, each time a full
        /// chunk is collected, reports progress and sleeps in 1 ms steps until ProgressChanged has
        /// processed it. Example: 600 assets give a chunk size of 3, so 200 reports.
        /// </summary>
        private void Format (object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            int progress = 0;

            this.lstFormatted.Clear();

            foreach (XElement assetData in this.lstUnFormatted)
            {
                progress++;
                this.lstFormatted.Add (assetData);

                if (this.lstFormatted.Count == this.intChunkSize)
                {
                    this.blnFormatting = true;
                    worker.ReportProgress (progress);

                    while (this.blnFormatting)
                        Thread.Sleep (1);

                    this.lstFormatted.Clear();
                }
            }

            // A last partial chunk is reported here; it occurs when the asset count is not a
            // multiple of the chunk size, for example 251 assets in chunks of 2 leave 1.
            if (this.lstFormatted.Count > 0)
            {
                this.blnFormatting = true;
                progress++;
                worker.ReportProgress (progress);

                while (this.blnFormatting)
                    Thread.Sleep (1);

                this.lstFormatted.Clear();
            }
        }

        /// <summary>
        /// UI-thread side: reads the chosen font and size, sizes the chunks and progress bar,
        /// starts the worker and closes this dialog at once, while the progress window stays open
        /// until the worker completes.
        /// </summary>
        private void Format ()
        {
            // The current card set is deselected and storage saved before the text assets are
            // rewritten.
            App.Instance.MainContent.StorageBrowser.RaiseSelectedCardSetChanged (null, false);

            App.Instance.Save (false);

            this.cboSelectedFontItem = this.CBoxFonts.SelectedItem as ComboBoxItem;
            this.formatFont = new FontFamily(this.cboSelectedFontItem.Tag as string);
            // A selected item that is not a double yields a size of 0.
            this.formatSize = (this.cmbFontSizes.SelectedItem as double?).GetValueOrDefault();

            this.lstUnFormatted = Storage.TextAssets;

            // Integer division: 1000 assets give 1000/250 + 1 = 5 per chunk and 200 reports; an
            // empty list gives 1 and no reports at all.
            this.intChunkSize = (this.lstUnFormatted.Count / 250) + 1;

            this.progressWindow.ProgressBar.Minimum = 0;
            this.progressWindow.ProgressBar.Maximum = this.lstUnFormatted.Count;
            this.progressWindow.ProgressBar.Value = 0;

            this.progressWindow.Show ();

            BackgroundWorker formatWorker = new BackgroundWorker();

            formatWorker.WorkerReportsProgress = true;

            formatWorker.DoWork += new DoWorkEventHandler (this.Format);
            formatWorker.ProgressChanged += new ProgressChangedEventHandler (this.ProgressChanged);
            formatWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler (this.FormattingComplete);                

            formatWorker.RunWorkerAsync();
            this.DialogResult = true;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.Format();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
                
        /// <summary>
        /// Sets the margin shared by all instances once.
        /// </summary>
        static FormatCardsDialog()
        {
            modMargin = 10;
        }
    }    
}
