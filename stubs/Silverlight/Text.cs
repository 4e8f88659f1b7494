// Stand-in for Silverlight 4's text elements (TextBlock, TextBox, RichTextBox and
// System.Windows.Documents): text, runs with their formatting, the selection and its formatting.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    [ContentProperty("Inlines")]
    public sealed class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = Dp.R<TextBlock, string>("Text", "");
        public static readonly DependencyProperty FontSizeProperty = Dp.R<TextBlock, double>("FontSize", 11.0);
        public static readonly DependencyProperty FontFamilyProperty = Dp.R<TextBlock, FontFamily>("FontFamily", new FontFamily("Portable User Interface"));
        public static readonly DependencyProperty FontWeightProperty = Dp.R<TextBlock, FontWeight>("FontWeight", FontWeights.Normal);
        public static readonly DependencyProperty FontStyleProperty = Dp.R<TextBlock, FontStyle>("FontStyle", FontStyles.Normal);
        public static readonly DependencyProperty ForegroundProperty = Dp.R<TextBlock, Brush>("Foreground");
        public static readonly DependencyProperty TextWrappingProperty = Dp.R<TextBlock, TextWrapping>("TextWrapping", TextWrapping.NoWrap);

        public TextBlock() { Inlines = new InlineCollection(); }

        public string Text { get { return (string)GetValue(TextProperty) ?? ""; } set { SetValue(TextProperty, value); } }
        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public FontFamily FontFamily { get { return (FontFamily)GetValue(FontFamilyProperty); } set { SetValue(FontFamilyProperty, value); } }
        public FontWeight FontWeight { get { return (FontWeight)GetValue(FontWeightProperty); } set { SetValue(FontWeightProperty, value); } }
        public FontStyle FontStyle { get { return (FontStyle)GetValue(FontStyleProperty); } set { SetValue(FontStyleProperty, value); } }
        public Brush Foreground { get { return (Brush)GetValue(ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }
        public TextWrapping TextWrapping { get { return (TextWrapping)GetValue(TextWrappingProperty); } set { SetValue(TextWrappingProperty, value); } }
        /// <summary>
        /// This is a plain property with no dependency property behind it, so it can't be styled or
        /// bound. Silverlight's TextBlock backs it with TextDecorationsProperty.
        /// </summary>
        public TextDecorationCollection TextDecorations { get; set; }
        /// <summary>
        /// Text and Inlines are kept apart here, so setting one leaves the other as it was. In
        /// Silverlight, setting Text replaces the inlines with a single run, and Text reads back
        /// the runs' text. Measuring falls back to the runs only when Text is empty.
        /// </summary>
        public InlineCollection Inlines { get; }

        protected override Size MeasureOverride(Size availableSize)
        {
            // The size is an estimate from character count and font size, not from the font's
            // glyphs as in Silverlight. For example, 10 characters at FontSize 11 with no wrapping
            // give 10 × 11 × 0.55 = 60.5 wide and 11 × 1.33 ≈ 14.6 high.
            return TextMeasure.Estimate(Text.Length > 0 ? Text : string.Concat(Inlines.OfType<Run>().Select(r => r.Text)), FontSize, availableSize.Width, TextWrapping == TextWrapping.Wrap);
        }
    }

    /// <summary>No fonts here: a plain estimate of text's size from its characters and font size.</summary>
    internal static class TextMeasure
    {
        public static Size Estimate(string text, double fontSize, double width, bool wrap)
        {
            string[] lines = (text ?? "").Split('\n');
            double charWidth = fontSize * 0.55, lineHeight = fontSize * 1.33;
            double w = lines.Max(l => l.Length) * charWidth;
            int count = lines.Length;
            if (wrap && !double.IsInfinity(width) && width > 0)
            {
                count = lines.Sum(l => Math.Max(1, (int)Math.Ceiling(l.Length * charWidth / width)));
                w = Math.Min(w, width);
            }
            return new Size(w, count * lineHeight);
        }
    }

    public class TextChangedEventArgs : RoutedEventArgs { }
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty = Dp.R<TextBox, string>("Text", "", (d, e) => ((TextBox)d).OnTextChanged());
        public static readonly DependencyProperty IsReadOnlyProperty = Dp.R<TextBox, bool>("IsReadOnly");

        private int selectionStart, selectionLength;

        public string Text { get { return (string)GetValue(TextProperty) ?? ""; } set { SetValue(TextProperty, value); } }
        public bool IsReadOnly { get { return (bool)GetValue(IsReadOnlyProperty); } set { SetValue(IsReadOnlyProperty, value); } }
        public TextWrapping TextWrapping { get; set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }

        /// <summary>
        /// SelectionStart, SelectionLength and Select store negative values without a check here.
        /// Silverlight throws ArgumentOutOfRangeException for a negative start or length.
        /// </summary>
        public int SelectionStart { get { return Math.Min(selectionStart, Text.Length); } set { selectionStart = value; SelectionChanged?.Invoke(this, new RoutedEventArgs { OriginalSource = this }); } }
        public int SelectionLength { get { return Math.Min(selectionLength, Text.Length - SelectionStart); } set { selectionLength = value; SelectionChanged?.Invoke(this, new RoutedEventArgs { OriginalSource = this }); } }

        public string SelectedText
        {
            get { return Text.Substring(SelectionStart, SelectionLength); }
            set
            {
                int start = SelectionStart;
                Text = Text.Remove(start, SelectionLength).Insert(start, value ?? "");
                selectionStart = start + (value ?? "").Length;
                selectionLength = 0;
            }
        }

        public event TextChangedEventHandler TextChanged;
        public event RoutedEventHandler SelectionChanged;

        public void Select(int start, int length)
        {
            selectionStart = start;
            selectionLength = length;
            SelectionChanged?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        }

        public void SelectAll() { Select(0, Text.Length); }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            GetBindingExpression(TextProperty)?.UpdateSource();
        }

        private void OnTextChanged()
        {
            if (selectionStart > Text.Length) selectionStart = Text.Length;
            TextChanged?.Invoke(this, new TextChangedEventArgs { OriginalSource = this });
        }

        /// <summary>What typing does: the text replaces the selection.</summary>
        internal void Type(string text)
        {
            if (!IsReadOnly) SelectedText = text;
        }
    }

    public class ContentChangedEventArgs : RoutedEventArgs { }
    public delegate void ContentChangedEventHandler(object sender, ContentChangedEventArgs e);

    /// <summary>Rich text: paragraphs of runs, a selection over the text, formatting applied to runs.</summary>
    [ContentProperty("Blocks")]
    public class RichTextBox : Control
    {
        public RichTextBox()
        {
            Blocks = new BlockCollection(this);
            Selection = new TextSelection(this);
        }

        public BlockCollection Blocks { get; }
        public TextSelection Selection { get; }
        /// <summary>
        /// This is a plain property, unlike Silverlight's RichTextBox, which backs IsReadOnly with
        /// IsReadOnlyProperty. So it can't be styled or bound here.
        /// </summary>
        public bool IsReadOnly { get; set; }
        public TextWrapping TextWrapping { get; set; } = TextWrapping.Wrap;
        /// <summary>
        /// Positions here are character offsets into PlainText, with a paragraph break counting as
        /// one character. Silverlight's TextPointer offsets count symbols, including the start and
        /// end of each element, so the same number can point somewhere else there.
        /// </summary>
        public TextPointer ContentStart { get { return new TextPointer(this, 0); } }

        public event RoutedEventHandler SelectionChanged;
        public event ContentChangedEventHandler ContentChanged;
        public event TextChangedEventHandler TextChanged;

        /// <summary>The estimate of its text: a line a paragraph, at its largest font size.</summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            string text = string.Join("\n", Blocks.OfType<Paragraph>().Select(p => string.Concat(p.Inlines.OfType<Run>().Select(r => r.Text))));
            return TextMeasure.Estimate(text, Runs().Select(r => r.FontSize).DefaultIfEmpty(FontSize).Max(), availableSize.Width, TextWrapping == TextWrapping.Wrap);
        }

        /// <summary>All runs in document order, with their paragraph.</summary>
        internal List<Run> Runs()
        {
            List<Run> runs = new List<Run>();
            foreach (Paragraph p in Blocks.OfType<Paragraph>()) CollectRuns(p.Inlines, runs);
            return runs;
        }

        /// <summary>
        /// Only Runs sitting directly in a paragraph are collected. Text inside any other inline,
        /// such as a Silverlight Span, Bold or Hyperlink, is left out of PlainText, the offsets and
        /// the formatting here, while Silverlight counts it.
        /// </summary>
        private static void CollectRuns(IEnumerable<Inline> inlines, List<Run> runs)
        {
            foreach (Inline inline in inlines)
            {
                if (inline is Run run) runs.Add(run);
            }
        }

        /// <summary>The plain text, paragraphs joined by a line break.</summary>
        internal string PlainText
        {
            get { return string.Join("\r", Blocks.OfType<Paragraph>().Select(p => ParagraphText(p.Inlines))); }
        }

        private static string ParagraphText(IEnumerable<Inline> inlines)
        {
            return string.Concat(inlines.Select(i => i is Run r ? r.Text ?? "" : ""));
        }

        internal int TextLength { get { return PlainText.Length; } }

        internal void OnContentChanged()
        {
            Selection.Clamp();
            ContentChanged?.Invoke(this, new ContentChangedEventArgs { OriginalSource = this });
            TextChanged?.Invoke(this, new TextChangedEventArgs { OriginalSource = this });
        }

        internal void OnSelectionChanged() { SelectionChanged?.Invoke(this, new RoutedEventArgs { OriginalSource = this }); }

        /// <summary>A click puts the caret in the text box: it takes the focus and keeps the click.</summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) { Focus(); e.Handled = true; }
    }
}

namespace System.Windows.Documents
{
    using System.Windows.Controls;

    public enum LogicalDirection { Backward, Forward }

    public abstract class TextElement : DependencyObject
    {
        public static readonly DependencyProperty FontSizeProperty = Dp.R<TextElement, double>("FontSize", 11.0, Changed);
        public static readonly DependencyProperty FontFamilyProperty = Dp.R<TextElement, FontFamily>("FontFamily", new FontFamily("Portable User Interface"), Changed);
        public static readonly DependencyProperty FontWeightProperty = Dp.R<TextElement, FontWeight>("FontWeight", FontWeights.Normal, Changed);
        public static readonly DependencyProperty FontStyleProperty = Dp.R<TextElement, FontStyle>("FontStyle", FontStyles.Normal, Changed);
        public static readonly DependencyProperty ForegroundProperty = Dp.R<TextElement, Brush>("Foreground", null, Changed);
        public static readonly DependencyProperty TextDecorationsProperty = Dp.R<TextElement, TextDecorationCollection>("TextDecorations", null, Changed);

        internal RichTextBox owner;

        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public FontFamily FontFamily { get { return (FontFamily)GetValue(FontFamilyProperty); } set { SetValue(FontFamilyProperty, value); } }
        public FontWeight FontWeight { get { return (FontWeight)GetValue(FontWeightProperty); } set { SetValue(FontWeightProperty, value); } }
        public FontStyle FontStyle { get { return (FontStyle)GetValue(FontStyleProperty); } set { SetValue(FontStyleProperty, value); } }
        public Brush Foreground { get { return (Brush)GetValue(ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }
        public string Name { get; set; }

        internal static readonly DependencyProperty[] Formatting = { FontSizeProperty, FontFamilyProperty, FontWeightProperty, FontStyleProperty, ForegroundProperty, TextDecorationsProperty };

        private static void Changed(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((TextElement)d).owner?.OnContentChanged(); }
    }

    public abstract class Inline : TextElement
    {
        public TextDecorationCollection TextDecorations { get { return (TextDecorationCollection)GetValue(TextDecorationsProperty); } set { SetValue(TextDecorationsProperty, value); } }
    }

    [ContentProperty("Text")]
    public sealed class Run : Inline
    {
        private string text = "";
        public string Text
        {
            get { return text; }
            set { text = value ?? ""; owner?.OnContentChanged(); }
        }
    }

    public class InlineCollection : Collection<Inline>
    {
        internal RichTextBox owner;

        protected override void InsertItem(int index, Inline item)
        {
            base.InsertItem(index, item);
            Own(item, owner);
            owner?.OnContentChanged();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            owner?.OnContentChanged();
        }

        internal static void Own(TextElement element, RichTextBox owner)
        {
            element.owner = owner;
            if (element is Paragraph p)
            {
                p.Inlines.owner = owner;
                foreach (Inline inline in p.Inlines) Own(inline, owner);
            }
        }
    }

    public abstract class Block : TextElement { }

    [ContentProperty("Inlines")]
    public sealed class Paragraph : Block
    {
        public Paragraph() { Inlines = new InlineCollection(); }
        public InlineCollection Inlines { get; }
    }

    public class BlockCollection : Collection<Block>
    {
        private readonly RichTextBox owner;

        internal BlockCollection(RichTextBox owner) { this.owner = owner; }

        protected override void InsertItem(int index, Block item)
        {
            base.InsertItem(index, item);
            InlineCollection.Own(item, owner);
            owner?.OnContentChanged();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            owner?.OnContentChanged();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            owner?.OnContentChanged();
        }
    }

    public class TextPointer
    {
        private readonly RichTextBox owner;

        internal TextPointer(RichTextBox owner, int offset)
        {
            this.owner = owner;
            Offset = Math.Max(0, Math.Min(offset, owner.TextLength));
        }

        internal int Offset { get; }

        public TextPointer GetPositionAtOffset(int offset, LogicalDirection direction)
        {
            int target = Offset + offset;
            // The direction argument is ignored here. In Silverlight it becomes the
            // LogicalDirection of the returned pointer.
            return target < 0 || target > owner.TextLength ? null : new TextPointer(owner, target);
        }
    }

    /// <summary>The selection of a RichTextBox, as offsets into its plain text.</summary>
    public sealed class TextSelection
    {
        private readonly RichTextBox owner;
        private int start, end;

        internal TextSelection(RichTextBox owner) { this.owner = owner; }

        public string Text
        {
            get { return owner.PlainText.Substring(start, end - start); }
            set
            {
                Delete();
                Insert(value ?? "");
            }
        }

        public void Select(TextPointer anchorPosition, TextPointer movingPosition)
        {
            start = Math.Min(anchorPosition.Offset, movingPosition.Offset);
            end = Math.Max(anchorPosition.Offset, movingPosition.Offset);
            owner.OnSelectionChanged();
        }

        internal void Clamp()
        {
            int length = owner.TextLength;
            start = Math.Min(start, length);
            end = Math.Min(end, length);
        }

        public void ApplyPropertyValue(DependencyProperty formattingProperty, object value)
        {
            foreach (Run run in SplitAtSelection()) run.SetValue(formattingProperty, value);
            owner.OnContentChanged();
        }

        public object GetPropertyValue(DependencyProperty formattingProperty)
        {
            List<Run> runs = RunsIn(start, Math.Max(end, start + (end == start ? 0 : 0)));
            if (runs.Count == 0)
            {
                Run at = RunAt(start);
                return at == null ? DependencyProperty.UnsetValue : at.GetValue(formattingProperty);
            }
            object first = runs[0].GetValue(formattingProperty);
            return runs.All(r => Equals(r.GetValue(formattingProperty), first)) ? first : DependencyProperty.UnsetValue;
        }

        /// <summary>Each run with the offset where it starts in the plain text.</summary>
        private List<(Run run, int offset)> Layout()
        {
            List<(Run, int)> layout = new List<(Run, int)>();
            int offset = 0;
            bool firstParagraph = true;
            foreach (Paragraph p in owner.Blocks.OfType<Paragraph>())
            {
                if (!firstParagraph) offset++;
                firstParagraph = false;
                foreach (Run r in RunsOf(p.Inlines))
                {
                    layout.Add((r, offset));
                    offset += r.Text.Length;
                }
            }
            return layout;
        }

        private static IEnumerable<Run> RunsOf(IEnumerable<Inline> inlines)
        {
            foreach (Inline inline in inlines)
            {
                if (inline is Run run) yield return run;
            }
        }

        private Run RunAt(int offset)
        {
            Run found = null;
            foreach ((Run run, int at) in Layout())
            {
                if (at <= offset) found = run;
            }
            return found;
        }

        private List<Run> RunsIn(int from, int to)
        {
            return Layout().Where(l => l.offset < to && l.offset + l.run.Text.Length > from).Select(l => l.run).ToList();
        }

        /// <summary>Splits the runs at the selection's ends; returns the runs inside it.</summary>
        private List<Run> SplitAtSelection()
        {
            foreach (int cut in new[] { start, end })
            {
                foreach ((Run run, int offset) in Layout())
                {
                    if (cut > offset && cut < offset + run.Text.Length)
                    {
                        Run tail = CopyFormatting(run);
                        tail.Text = run.Text.Substring(cut - offset);
                        InsertAfter(run, tail);
                        run.Text = run.Text.Substring(0, cut - offset);
                        break;
                    }
                }
            }
            return RunsIn(start, end);
        }

        private static Run CopyFormatting(Run run)
        {
            Run copy = new Run();
            foreach (DependencyProperty dp in TextElement.Formatting)
            {
                object local = run.ReadLocalValue(dp);
                if (local != DependencyProperty.UnsetValue) copy.SetValue(dp, local);
            }
            return copy;
        }

        private void InsertAfter(Run run, Run next)
        {
            foreach (Paragraph p in owner.Blocks.OfType<Paragraph>())
            {
                InlineCollection list = FindList(p.Inlines, run);
                if (list != null)
                {
                    list.Insert(list.IndexOf(run) + 1, next);
                    return;
                }
            }
        }

        private static InlineCollection FindList(InlineCollection inlines, Run run)
        {
            return inlines.Contains(run) ? inlines : null;
        }

        private void Delete()
        {
            if (end == start) return;
            foreach (Run run in SplitAtSelection()) run.Text = "";
            end = start;
        }

        private void Insert(string text)
        {
            if (text.Length == 0) return;
            Run run = RunAt(start);
            if (run == null)
            {
                Paragraph p = owner.Blocks.OfType<Paragraph>().FirstOrDefault();
                if (p == null) owner.Blocks.Add(p = new Paragraph());
                p.Inlines.Add(run = new Run());
            }
            int offset = Layout().First(l => l.run == run).offset;
            int at = Math.Min(Math.Max(0, start - offset), run.Text.Length);
            run.Text = run.Text.Insert(at, text);
            start += text.Length;
            end = start;
            owner.OnSelectionChanged();
        }
    }
}
