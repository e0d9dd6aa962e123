using System;
using System.IO;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace PDF2SQL.Tests
{
    /// <summary>
    /// Writes an A4 order PDF for the tests: each text at whole millimetres from the top left
    /// corner, in 10 pt Helvetica, so its letters' centres lie 0.7 to 1.9 mm below that point.
    /// </summary>
    static class OrderPdf
    {
        public static string Write(params (int x, int y, string text)[][] pages)
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            foreach (var texts in pages)
            {
                var page = builder.AddPage(PageSize.A4);
                foreach (var text in texts)
                {
                    page.AddText(text.text, 10, new PdfPoint(text.x * 2.83465, page.PageSize.Height - (text.y + 2) * 2.83465), font);
                }
            }
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            File.WriteAllBytes(path, builder.Build());
            return path;
        }
    }
}
