// Stand-in for PDFjet.NET: the members the results screen calls, drawing with PDFsharp. The PDF core fonts and the CJK
// font names map to Debian's fonts-liberation, fonts-arphic-bsmi00lp and fonts-arphic-gbsn00lp; text that a font lacks
// takes its fallback font.
// Positions are in points from the top left; TextLine's is its baseline.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace PDFjet.NET
{
    public enum CoreFont { HELVETICA, HELVETICA_BOLD, COURIER }

    public enum ImageType { PNG }

    public static class A4
    {
        public static readonly float[] PORTRAIT = { 595f, 842f };
    }

    public class PDF
    {
        internal readonly PdfDocument Document = new PdfDocument();
        internal readonly List<XGraphics> Pages = new List<XGraphics>();
        readonly Stream _stream;

        public PDF(Stream stream)
        {
            _stream = stream;
        }

        public void Close()
        {
            Pages.ForEach(g => g.Dispose());
            Document.Save(_stream, true);
        }

        static readonly XGraphics MeasureContext = XGraphics.CreateMeasureContext(new XSize(595, 842), XGraphicsUnit.Point, XPageDirection.Downwards, null);

        // Draws the text in runs of one font each, unless g is null; gives its width.
        internal static double Text(XGraphics g, string text, Font font, Font fallback, int color, double x, double y, XStringFormat format)
        {
            Font Pick(char c) => fallback != null && !font.Has(c) ? fallback : font;
            var width = 0.0;
            for (int i = 0, j; i < text.Length; i = j)
            {
                var f = Pick(text[i]);
                for (j = i + 1; j < text.Length && Pick(text[j]) == f; j++)
                {
                }
                var run = text.Substring(i, j - i);
                g?.DrawString(run, f.X, new XSolidBrush(Rgb(color)), x + width, y, format);
                width += MeasureContext.MeasureString(run, f.X).Width;
            }
            return width;
        }

        internal static XColor Rgb(int color) => XColor.FromArgb((color >> 16) & 255, (color >> 8) & 255, color & 255);
    }

    public class Page
    {
        internal readonly XGraphics Graphics;

        public Page(PDF pdf, float[] pageSize)
        {
            var page = pdf.Document.AddPage();
            page.Width = XUnit.FromPoint(pageSize[0]);
            page.Height = XUnit.FromPoint(pageSize[1]);
            Graphics = XGraphics.FromPdfPage(page);
            pdf.Pages.Add(Graphics);
        }
    }

    public class Font
    {
        readonly string _family;
        readonly bool _bold;
        internal XFont X;

        static Font()
        {
            GlobalFontSettings.FontResolver ??= new DebianFonts();
        }

        /// <summary>
        /// The pdf argument is ignored: this stub embeds nothing per document, and every font is
        /// found through the one resolver that the static constructor sets.
        /// </summary>
        public Font(PDF pdf, CoreFont coreFont) : this(coreFont == CoreFont.COURIER ? "Courier" : "Helvetica", coreFont == CoreFont.HELVETICA_BOLD)
        {
        }

        public Font(PDF pdf, string fontName) : this(fontName, false)
        {
        }

        Font(string family, bool bold)
        {
            _family = family;
            _bold = bold;
            SetSize(12f);
        }

        public void SetSize(float fontSize) => X = new XFont(_family, fontSize, _bold ? XFontStyleEx.Bold : XFontStyleEx.Regular);

        internal bool Has(char c) => GlyphHelper.GlyphIndexFromCodePoint(c, X) != 0;

        class DebianFonts : IFontResolver
        {
            /// <summary>
            /// Italic is ignored, and any family other than Helvetica, Courier and STHeitiSC-Light
            /// gets the bsmi00lp face.
            /// </summary>
            public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) => new FontResolverInfo(
                familyName == "Helvetica" ? (bold ? "liberation/LiberationSans-Bold" : "liberation/LiberationSans-Regular")
                : familyName == "Courier" ? "liberation/LiberationMono-Regular"
                : familyName == "STHeitiSC-Light" ? "arphic-gbsn00lp/gbsn00lp" : "arphic-bsmi00lp/bsmi00lp");

            public byte[] GetFont(string faceName) => File.ReadAllBytes("/usr/share/fonts/truetype/" + faceName + ".ttf");
        }
    }

    public class Image
    {
        readonly XImage _image;
        double _x, _y, _scale = 1.0;

        /// <summary>
        /// The image type argument is ignored; PDFsharp works out the format from the stream
        /// itself.
        /// </summary>
        public Image(PDF pdf, Stream inputStream, ImageType imageType)
        {
            _image = XImage.FromStream(inputStream);
        }

        public void SetPosition(float x, float y)
        {
            _x = x;
            _y = y;
        }

        /// <summary>
        /// Sets the factor rather than multiplying by it, so a second call replaces the first
        /// instead of compounding as PDFjet's ScaleBy does.
        /// </summary>
        public void ScaleBy(float factor) => _scale = factor;

        public void DrawOn(Page page) => page.Graphics.DrawImage(_image, _x, _y, _image.PixelWidth * _scale, _image.PixelHeight * _scale);
    }

    // What TextLine and TextBox share: a font, a fallback font for characters it lacks, the text and a position.
    public abstract class TextBlock
    {
        protected readonly Font _font;
        protected readonly string _text;
        protected Font _fallback;
        protected float _x, _y;

        protected TextBlock(Font font, string text)
        {
            _font = font;
            _text = text;
        }

        public void SetFallbackFont(Font fallbackFont) => _fallback = fallbackFont;

        public void SetPosition(float x, float y)
        {
            _x = x;
            _y = y;
        }
    }

    public class TextLine : TextBlock
    {
        public TextLine(Font font, string text) : base(font, text)
        {
        }

        /// <summary>
        /// Always drawn in black, since this stub's TextLine keeps no colour.
        /// </summary>
        public void DrawOn(Page page) => PDF.Text(page.Graphics, _text, _font, _fallback, 0, _x, _y, XStringFormats.BaseLineLeft);
    }

    // Lines of text, wrapped at spaces (or anywhere in a word too long for a line) to the page's right margin.
    public class TextBox : TextBlock
    {
        /// <summary>
        /// The wrap width is fixed at 500 points, and this stub has no way to change it.
        /// </summary>
        const double Width = 500.0;

        public TextBox(Font font, string text) : base(font, text)
        {
        }

        /// <summary>
        /// Empty: this stub never draws a border around a TextBox, whether or not this is called,
        /// whereas PDFjet draws one unless told not to.
        /// </summary>
        public void SetNoBorders()
        {
        }

        public float GetHeight() => (float)(Lines().Count * _font.X.GetHeight());

        public void DrawOn(Page page)
        {
            var lines = Lines();
            for (var i = 0; i < lines.Count; i++)
            {
                PDF.Text(page.Graphics, lines[i], _font, _fallback, 0, _x, _y + i * _font.X.GetHeight(), XStringFormats.TopLeft);
            }
        }

        List<string> Lines()
        {
            var lines = new List<string>();
            foreach (var paragraph in _text.Split('\n'))
            {
                var line = "";
                foreach (var c in paragraph)
                {
                    if (line != "" && PDF.Text(null, line + c, _font, _fallback, 0, 0, 0, null) > Width)
                    {
                        var cut = line.LastIndexOf(' ') > 0 ? line.LastIndexOf(' ') : line.Length;
                        lines.Add(line.Substring(0, cut));
                        line = line.Substring(cut).TrimStart();
                    }
                    line += c;
                }
                lines.Add(line);
            }
            return lines;
        }
    }

    public class Cell
    {
        readonly Font _font;
        string _text = "";
        int _fgColor, _bgColor = 0xFFFFFF;
        float _top, _bottom, _left, _right;

        public Cell(Font font)
        {
            _font = font;
        }

        public void SetText(string text) => _text = text;

        public void SetFgColor(int color) => _fgColor = color;

        public void SetBgColor(int color) => _bgColor = color;

        public void SetTopPadding(float padding) => _top = padding;

        public void SetBottomPadding(float padding) => _bottom = padding;

        public void SetLeftPadding(float padding) => _left = padding;

        public void SetRightPadding(float padding) => _right = padding;

        internal double Width => _left + PDF.Text(null, _text, _font, null, 0, 0, 0, null) + _right;

        internal double Height => _top + _font.X.GetHeight() + _bottom;

        internal void DrawOn(XGraphics g, double x, double y, double width, double height)
        {
            g.DrawRectangle(new XSolidBrush(PDF.Rgb(_bgColor)), x, y, width, height);
            // Cell text takes no fallback font, so characters its font lacks stay in that font.
            PDF.Text(g, _text, _font, null, _fgColor, x + _left, y + _top, XStringFormats.TopLeft);
        }
    }

    public class Table
    {
        public const int DATA_HAS_0_HEADER_ROWS = 0;
        List<List<Cell>> _rows;
        double[] _widths;
        float _x, _y;

        /// <summary>
        /// The header row count is ignored, and every row is drawn alike.
        /// </summary>
        public void SetData(List<List<Cell>> tableData, int numberOfHeaderRows) => _rows = tableData;

        public void AutoAdjustColumnWidths() => _widths = _rows[0].Select((_, j) => _rows.Max(row => row[j].Width)).ToArray();

        /// <summary>
        /// Empty: cells here never get borders, with or without this call, whereas PDFjet draws
        /// them unless told not to.
        /// </summary>
        public void SetNoCellBorders()
        {
        }

        public void SetLocation(float x, float y)
        {
            _x = x;
            _y = y;
        }

        /// <summary>
        /// All rows go on this one page, even past its bottom edge, where PDFjet stops at the page
        /// end and leaves the rest for later pages.
        /// </summary>
        public void DrawOn(Page page)
        {
            double y = _y;
            foreach (var row in _rows)
            {
                double x = _x, height = row.Max(cell => cell.Height);
                for (var j = 0; j < row.Count; j++)
                {
                    row[j].DrawOn(page.Graphics, x, y, _widths[j], height);
                    x += _widths[j];
                }
                y += height;
            }
        }
    }
}
