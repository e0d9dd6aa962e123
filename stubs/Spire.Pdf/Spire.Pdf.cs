// Stand-in for Spire.PDF (not served by NuGet here): only the members PDF2SQL calls. Reading the
// letters and their positions is handed to PdfPig; coordinates are PDF points, origin top left.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using PigDocument = UglyToad.PdfPig.PdfDocument;

namespace Spire.Pdf
{
    public class PdfDocument
    {
        public PdfPageCollection Pages { get; private set; }

        /// <summary>Reads every page of the file; loading again replaces the pages.</summary>
        public void LoadFromFile(string filename)
        {
            using (PigDocument document = PigDocument.Open(filename))
            {
                Pages = new PdfPageCollection(document.GetPages().Select(page => new PdfPageBase(page)).ToList());
            }
        }

        public void Close()
        {
            Pages = null;
        }
    }

    public class PdfPageCollection : IEnumerable
    {
        readonly List<PdfPageBase> pages;

        internal PdfPageCollection(List<PdfPageBase> pages)
        {
            this.pages = pages;
        }

        public int Count { get { return pages.Count; } }

        public PdfPageBase this[int index] { get { return pages[index]; } }

        public IEnumerator GetEnumerator()
        {
            return pages.GetEnumerator();
        }
    }

    public class PdfPageBase
    {
        /// <summary>A letter with its glyph centre, its baseline and its advance, top-left origin.</summary>
        internal struct Glyph
        {
            public string Value;
            public float CentreX, CentreY, Baseline, Start, End, Size;
        }

        internal readonly List<Glyph> Glyphs = new List<Glyph>();

        internal PdfPageBase(UglyToad.PdfPig.Content.Page page)
        {
            ActualSize = new SizeF((float)page.Width, (float)page.Height);
            foreach (var letter in page.Letters)
            {
                if (string.IsNullOrWhiteSpace(letter.Value))
                {
                    continue;
                }
                Glyphs.Add(new Glyph
                {
                    Value = letter.Value,
                    CentreX = (float)letter.BoundingBox.Centroid.X,
                    CentreY = ActualSize.Height - (float)letter.BoundingBox.Centroid.Y,
                    Baseline = ActualSize.Height - (float)letter.StartBaseLine.Y,
                    Start = (float)letter.StartBaseLine.X,
                    End = (float)letter.EndBaseLine.X,
                    Size = (float)letter.PointSize
                });
            }
        }

        public SizeF ActualSize { get; private set; }
    }
}

namespace Spire.Pdf.Texts
{
    public class PdfTextExtractOptions
    {
        public RectangleF ExtractArea { get; set; }
    }

    public class PdfTextExtractor
    {
        readonly PdfPageBase page;

        public PdfTextExtractor(PdfPageBase page)
        {
            this.page = page;
        }

        /// <summary>
        /// The letters whose glyph centre lies inside the area: lines top to bottom joined by
        /// Environment.NewLine, each left to right with one space where a word gap lies.
        /// </summary>
        public string ExtractText(PdfTextExtractOptions options)
        {
            var lines = new List<List<PdfPageBase.Glyph>>();
            foreach (var glyph in page.Glyphs.Where(g => options.ExtractArea.Contains(g.CentreX, g.CentreY)).OrderBy(g => g.Baseline))
            {
                var line = lines.LastOrDefault();
                if (line == null || glyph.Baseline - line[0].Baseline > glyph.Size * 0.3f)
                {
                    lines.Add(line = new List<PdfPageBase.Glyph>());
                }
                line.Add(glyph);
            }
            return string.Join(Environment.NewLine, lines.Select(line =>
            {
                var text = new StringBuilder();
                float lastEnd = float.MaxValue;
                foreach (var glyph in line.OrderBy(g => g.Start))
                {
                    if (glyph.Start - lastEnd > glyph.Size * 0.15f)
                    {
                        text.Append(' ');
                    }
                    text.Append(glyph.Value);
                    lastEnd = glyph.End;
                }
                return text.ToString();
            }));
        }
    }
}

namespace Spire.Pdf.Graphics
{
    // Only so that "using Spire.Pdf.Graphics;" compiles: PDF2SQL draws nothing.
    internal class PdfGraphicsNamespace
    {
    }
}
