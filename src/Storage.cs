/*
 * Keeps one XDocument in a static field. It is loaded from the data file of the main store by
 * Load, or by the first use of Root, and Save writes it back whole. Card objects and the helpers
 * here edit it in place. LoadCardFace turns a face into a fixed-size Canvas with one control per
 * asset, and SaveCardFace turns the canvas children back into asset elements with fractional
 * positions. ImportFile copies asset files into the images folder, and OpenDataFileForReading
 * opens them again by name. Backups are folders whose names are tick counts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml.Linq;
using ArtHistoryCore;

namespace ArtHistoryFlashcards
{
    /// <summary>
    /// The card data: one XML file in the main store holding the card groups, their card sets
    /// and cards, and each card's two faces (front first) with their assets. An asset's X, Y,
    /// Z and ZZ are its left, top, width and height as fractions of the 400 x 307.87 card.
    /// Text assets keep their paragraphs and runs; image and media assets a file of the
    /// images folder or a URL.
    /// </summary>
    public static class Storage
    {
        /// <summary>
        /// Public so that CardSet can find and create card elements under its own element.
        /// </summary>
        public const string CardElementName = "Card";
        private const string RootElementName = "Storage";
        private const string CardGroupElementName = "CardGroup";
        private const string FaceElementName = "Face";
        private const string TextElementName = "Text";
        private const string ImageElementName = "Image";
        private const string MediaElementName = "Media";
        private const string FileAttributeName = "File";
        /// <summary>
        /// Every stored fraction is multiplied or divided by these sizes; for example, a left of 10
        /// is stored as 10 / 400 = 0.025.
        /// </summary>
        private const double CardWidth = 400.0;
        private const double CardHeight = 307.87;

        /// <summary>
        /// Null until Load runs; Root loads it on first use.
        /// </summary>
        private static XDocument document;

        /// <summary>
        /// Set by CreateCardGroup and cleared only after Save has written the file.
        /// </summary>
        public static bool IsDirty { get; set; }

        /// <summary>
        /// MainStorage and BackupStorage both return the same StorageSystemIsolated instance, so
        /// backups sit in the same store as the data file.
        /// </summary>
        public static StorageSystem MainStorage
        {
            get { return StorageSystemIsolated.Instance; }
        }

        public static StorageSystem BackupStorage
        {
            get { return StorageSystemIsolated.Instance; }
        }

        private static XElement Root
        {
            get
            {
                if (document == null)
                {
                    // Load is called here only to fill document; the CardGroup list it returns is
                    // thrown away.
                    Load();
                }
                return document.Root;
            }
        }

        #region Load & Save

        public static List<CardGroup> Load()
        {
            // If XDocument.Load throws on a broken file, the exception propagates and document
            // stays null, so the next use of Root tries to load again.
            document = null;
            if (MainStorage.FileExists(Constants.DBFileName))
            {
                using (Stream stream = MainStorage.OpenFileForReading(Constants.DBFileName))
                {
                    document = XDocument.Load(stream);
                }
            }
            // A missing file yields a new document with an empty root; nothing is written until
            // Save.
            if (document == null || document.Root == null)
            {
                document = new XDocument(new XElement(RootElementName));
            }
            // Each call builds new CardGroup objects over the new document's elements; objects
            // from an earlier Load still point into the discarded document.
            return document.Root.Elements(CardGroupElementName).Select(e => new CardGroup(e)).ToList();
        }

        public static void Save()
        {
            // Root is read before the file is opened for writing, so a document that has not been
            // loaded yet is read from the file first.
            XElement root = Root;
            using (Stream stream = MainStorage.OpenFileForWriting(Constants.DBFileName))
            {
                root.Document.Save(stream);
            }
            // Reached only if writing succeeded; an exception leaves IsDirty as it was.
            IsDirty = false;
        }

        public static CardGroup CreateCardGroup(string name)
        {
            XElement element = new XElement(CardGroupElementName);
            // The group is appended after the existing groups, so the next Load returns it last.
            Root.Add(element);
            CardGroup cardGroup = new CardGroup(element);
            cardGroup.Name = name;
            IsDirty = true;
            return cardGroup;
        }

        public static bool ImportFile(Stream stream, string name)
        {
            try
            {
                MainStorage.CreateDirectory(Constants.ImagesDir);
                // The caller's stream is disposed here, together with the new file, once copying
                // ends.
                using (stream)
                using (Stream file = MainStorage.OpenFileForWriting(Path.Combine(Constants.ImagesDir, name)))
                {
                    stream.CopyTo(file);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static Stream OpenDataFileForReading(string name)
        {
            // The name is relative to the images folder, the same name ImportFile was given.
            return MainStorage.OpenFileForReading(Path.Combine(Constants.ImagesDir, name));
        }

        public static List<DateTime> GetRestorePointList()
        {
            List<DateTime> points = new List<DateTime>();
            if (BackupStorage.DirectoryExists(Constants.BackupDir))
            {
                foreach (string name in BackupStorage.GetDirectoryNames(Constants.BackupDir))
                {
                    long ticks;
                    // Folder names that are not whole numbers are skipped; a number outside
                    // DateTime's tick range makes the DateTime constructor throw.
                    if (long.TryParse(name, out ticks))
                    {
                        points.Add(new DateTime(ticks));
                    }
                }
            }
            // Oldest restore point first.
            points.Sort();
            return points;
        }

        #endregion

        #region Card faces

        /// <summary>The face element of a card: its first element is the front, its second the back.</summary>
        private static XElement GetFace(XElement card, bool isFront)
        {
            // Faces are found by position, not by name. ElementAtOrDefault gives null when the
            // card has too few children; for example, a card with a single child has no back face.
            return card.Elements().ElementAtOrDefault(isFront ? 0 : 1);
        }

        /// <summary>A face's assets; a face that holds paragraphs itself (as import makes it) is one text asset.</summary>
        private static IEnumerable<XElement> GetAssets(XElement face)
        {
            // A missing face has no assets, so LoadCardFace returns an empty canvas for it.
            if (face == null)
            {
                return Enumerable.Empty<XElement>();
            }
            // An imported face with Paragraph children becomes a one-element sequence holding the
            // face itself.
            return IsTextAsset(face) ? new[] { face } : face.Elements();
        }

        private static bool IsTextAsset(XElement element)
        {
            // Any element with a Paragraph child counts as text, whatever its own name.
            return element.Name == TextElementName || element.Element("Paragraph") != null;
        }

        public static Canvas LoadCardFace(XElement card, bool isFront)
        {
            Canvas canvas = new Canvas();
            canvas.Width = CardWidth;
            canvas.Height = CardHeight;
            foreach (XElement asset in GetAssets(GetFace(card, isFront)))
            {
                FrameworkElement element = CreateAsset(asset);
                if (element != null)
                {
                    // Example: X = 0.25 puts the left edge at 100. A missing, unparsable or NaN
                    // value falls back to the defaults, which give a box at 10,10 that is 380 wide
                    // and 100 high.
                    Canvas.SetLeft(element, Fraction(asset, "X", 10.0 / CardWidth) * CardWidth);
                    Canvas.SetTop(element, Fraction(asset, "Y", 10.0 / CardHeight) * CardHeight);
                    element.Width = Fraction(asset, "Z", 380.0 / CardWidth) * CardWidth;
                    element.Height = Fraction(asset, "ZZ", 100.0 / CardHeight) * CardHeight;
                    canvas.Children.Add(element);
                }
            }
            return canvas;
        }

        private static FrameworkElement CreateAsset(XElement asset)
        {
            if (asset.Name == ImageElementName)
            {
                string url = (string)asset.Attribute(wcover2.Resource.URL);
                // With a URL attribute, the file comes from the attribute named by
                // wcover2.Resource.Image; without one, it comes from File. Either value may be
                // null.
                string file = url == null ? (string)asset.Attribute(FileAttributeName) : (string)asset.Attribute(wcover2.Resource.Image);
                return new ImageAsset(url, file);
            }
            if (asset.Name == MediaElementName)
            {
                string url = (string)asset.Attribute(wcover2.Resource.URL);
                // RelativeOrAbsolute accepts both relative and absolute strings; a malformed
                // string throws UriFormatException.
                return url != null ? new MediaPlayer(new Uri(url, UriKind.RelativeOrAbsolute)) : new MediaPlayer((string)asset.Attribute(FileAttributeName));
            }
            // Unknown elements give null, and LoadCardFace skips them.
            return IsTextAsset(asset) ? CreateTextAsset(asset) : null;
        }

        public static void SaveCardFace(XElement card, Canvas canvas, bool isFront)
        {
            // Pads the card to two children so that GetFace finds a face to replace; a new empty
            // card element gets an empty front and an empty back.
            while (card.Elements().Count() < 2)
            {
                card.Add(new XElement(FaceElementName));
            }

            // The face is built fresh, so assets removed from the canvas disappear, and the
            // element is always named Face.
            XElement face = new XElement(FaceElementName);
            // Children are stored in canvas order, which is the order LoadCardFace adds them back
            // in.
            foreach (FrameworkElement element in canvas.Children.OfType<FrameworkElement>())
            {
                XElement asset = SaveAsset(element);
                if (asset != null)
                {
                    // The inverse of LoadCardFace: a left of 100 is stored as 0.25. An unset Width
                    // is NaN, is stored as NaN, and reads back as the default width.
                    asset.SetAttributeValue("X", Canvas.GetLeft(element) / CardWidth);
                    asset.SetAttributeValue("Y", Canvas.GetTop(element) / CardHeight);
                    asset.SetAttributeValue("Z", element.Width / CardWidth);
                    asset.SetAttributeValue("ZZ", element.Height / CardHeight);
                    face.Add(asset);
                }
            }
            // Replacing by position leaves the other face untouched.
            GetFace(card, isFront).ReplaceWith(face);
        }

        private static XElement SaveAsset(FrameworkElement element)
        {
            RichTextBox richTextBox = element as RichTextBox;
            if (richTextBox != null)
            {
                XElement asset = new XElement(TextElementName);
                SaveTextAsset(asset, richTextBox);
                return asset;
            }

            ImageAsset image = element as ImageAsset;
            if (image != null)
            {
                XElement asset = new XElement(ImageElementName);
                if (image.ImageUrl != null)
                {
                    asset.SetAttributeValue(wcover2.Resource.URL, image.ImageUrl);
                    // When ImageFile is null this attribute is left out, which puts the element
                    // among UnloadedLinkedImageAssets.
                    asset.SetAttributeValue(wcover2.Resource.Image, image.ImageFile);
                }
                else
                {
                    asset.SetAttributeValue(FileAttributeName, image.ImageFile);
                }
                return asset;
            }

            MediaPlayer media = element as MediaPlayer;
            if (media != null)
            {
                XElement asset = new XElement(MediaElementName);
                // Source still holds what the MediaPlayer constructor received, either a Uri or a
                // file name.
                Uri uri = media.Source as Uri;
                if (uri != null)
                {
                    asset.SetAttributeValue(wcover2.Resource.URL, uri.OriginalString);
                }
                else
                {
                    asset.SetAttributeValue(FileAttributeName, media.Source);
                }
                return asset;
            }
            // Any other kind of control is not saved.
            return null;
        }

        public static List<string> GetCardFaceText(XElement card, bool isFront)
        {
            // Returns only text assets, one string per asset; image and media assets are dropped.
            return GetAssets(GetFace(card, isFront)).Where(IsTextAsset).Select(GetText).ToList();
        }

        private static string GetText(XElement textAsset)
        {
            // Paragraphs are joined by a carriage return, and runs are concatenated without a
            // separator: paragraphs "A" and "B" give "A", a carriage return, then "B".
            return string.Join("\r", textAsset.Elements("Paragraph").Select(p => string.Concat(p.Elements("Run").Select(r => r.Value))));
        }

        private static double Fraction(XElement asset, string name, double defaultValue)
        {
            double value;
            XAttribute attribute = asset.Attribute(name);
            // NaN counts as missing, but infinities pass through unchanged.
            if (attribute == null || !double.TryParse(attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value) || double.IsNaN(value))
            {
                return defaultValue;
            }
            return value;
        }

        #endregion

        #region Text assets

        public static List<XElement> TextAssets
        {
            // Matches every element anywhere in the document that has a Paragraph child, including
            // faces made by import.
            get { return Root.Descendants().Where(e => e.Element("Paragraph") != null).ToList(); }
        }

        public static RichTextBox CreateTextAsset(XElement asset)
        {
            RichTextBox richTextBox = new RichTextBox();
            richTextBox.BorderThickness = new Thickness(0);
            richTextBox.Background = new SolidColorBrush(Colors.Transparent);
            // The controller hooks the box's right-button events; those subscriptions are the only
            // reference kept to it.
            new RTBController(richTextBox);
            foreach (XElement paragraphElement in asset.Elements("Paragraph"))
            {
                Paragraph paragraph = new Paragraph();
                foreach (XElement runElement in paragraphElement.Elements("Run"))
                {
                    Run run = new Run();
                    run.Text = runElement.Value;
                    string value;
                    // Only attributes that are present override the box's own defaults.
                    if ((value = (string)runElement.Attribute("FontFamily")) != null)
                    {
                        run.FontFamily = new FontFamily(value);
                    }
                    if ((value = (string)runElement.Attribute("FontSize")) != null)
                    {
                        // Parsed with the invariant culture, as SaveTextAsset writes it; a
                        // malformed value throws FormatException.
                        run.FontSize = double.Parse(value, CultureInfo.InvariantCulture);
                    }
                    // Only the exact strings written by SaveTextAsset are recognised.
                    if ((string)runElement.Attribute("FontWeight") == "Bold")
                    {
                        run.FontWeight = FontWeights.Bold;
                    }
                    if ((string)runElement.Attribute("FontStyle") == "Italic")
                    {
                        run.FontStyle = FontStyles.Italic;
                    }
                    if ((string)runElement.Attribute("Underline") == "true")
                    {
                        run.TextDecorations = TextDecorations.Underline;
                    }
                    if ((value = (string)runElement.Attribute("Foreground")) != null)
                    {
                        run.Foreground = new SolidColorBrush(ParseColor(value));
                    }
                    paragraph.Inlines.Add(run);
                }
                richTextBox.Blocks.Add(paragraph);
            }
            return richTextBox;
        }

        public static void SaveTextAsset(XElement asset, RichTextBox richTextBox)
        {
            // Drops the old paragraphs but keeps attributes such as X, so a saved position
            // survives.
            asset.RemoveNodes();
            foreach (Paragraph paragraph in richTextBox.Blocks.OfType<Paragraph>())
            {
                XElement paragraphElement = new XElement("Paragraph");
                foreach (Run run in paragraph.Inlines.OfType<Run>())
                {
                    XElement runElement = new XElement("Run", run.Text);
                    // Only font family and size set on the run itself are written, so inherited
                    // values are not fixed into the XML.
                    if (run.ReadLocalValue(TextElement.FontFamilyProperty) != DependencyProperty.UnsetValue && run.FontFamily != null)
                    {
                        runElement.SetAttributeValue("FontFamily", run.FontFamily.Source);
                    }
                    if (run.ReadLocalValue(TextElement.FontSizeProperty) != DependencyProperty.UnsetValue)
                    {
                        runElement.SetAttributeValue("FontSize", run.FontSize.ToString(CultureInfo.InvariantCulture));
                    }
                    if (run.FontWeight == FontWeights.Bold)
                    {
                        runElement.SetAttributeValue("FontWeight", "Bold");
                    }
                    if (run.FontStyle == FontStyles.Italic)
                    {
                        runElement.SetAttributeValue("FontStyle", "Italic");
                    }
                    // Any decoration at all is saved as an underline.
                    if (run.TextDecorations != null)
                    {
                        runElement.SetAttributeValue("Underline", "true");
                    }
                    SolidColorBrush foreground = run.Foreground as SolidColorBrush;
                    if (foreground != null)
                    {
                        // Color.ToString gives #AARRGGBB, which ParseColor reads back.
                        runElement.SetAttributeValue("Foreground", foreground.Color.ToString());
                    }
                    paragraphElement.Add(runElement);
                }
                asset.Add(paragraphElement);
            }
            // Position and size are added only once, using the same defaults that LoadCardFace
            // falls back to.
            if (asset.Attribute("X") == null)
            {
                asset.SetAttributeValue("X", 10.0 / CardWidth);
                asset.SetAttributeValue("Y", 10.0 / CardHeight);
                asset.SetAttributeValue("Z", 380.0 / CardWidth);
                asset.SetAttributeValue("ZZ", 100.0 / CardHeight);
            }
        }

        private static Color ParseColor(string value)
        {
            // "#FF0000FF" gives A 255, R 0, G 0, B 255. A six-digit "#00FF00" gives alpha 0, and a
            // non-hex string throws FormatException.
            uint argb = uint.Parse(value.TrimStart('#'), NumberStyles.HexNumber);
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }

        #endregion

        #region Linked images

        public static List<XElement> LinkedImageAssets
        {
            // Image elements anywhere in the document that carry a URL attribute.
            get { return Root.Descendants(ImageElementName).Where(e => e.Attribute(wcover2.Resource.URL) != null).ToList(); }
        }

        public static List<XElement> LoadedLinkedImageAssets
        {
            // Linked images whose wcover2.Resource.Image attribute is set; the property below
            // takes the rest, so the two lists split LinkedImageAssets.
            get { return LinkedImageAssets.Where(e => e.Attribute(wcover2.Resource.Image) != null).ToList(); }
        }

        public static List<XElement> UnloadedLinkedImageAssets
        {
            get { return LinkedImageAssets.Where(e => e.Attribute(wcover2.Resource.Image) == null).ToList(); }
        }

        #endregion
    }
}
