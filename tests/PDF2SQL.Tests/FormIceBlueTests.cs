/*
 * Drives FormIceBlue as a user would. The tests select a template, set the PDF path and click each
 * import mode's button by control name. A timer closes the dialog that a click opens and captures
 * its message. The tests then read back the rows stored for the template. Each mode gets the same
 * two-page order, and the asserts show which detail lines that mode keeps, skips or stops at.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace PDF2SQL.Tests
{
    public class FormIceBlueTests
    {
        // Two pages. Detail lines 10 mm apart from 60 mm down: part number, comment, quantity, price.
        // Page 1 has a quantity of 0 on its second line; page 2 has no dates and a gap at 80 mm.
        static readonly string Order = OrderPdf.Write(
            new[]
            {
                (20, 20, "PO-4711"), (140, 20, "12.03.2024"), (140, 30, "ASAP"),
                (20, 60, "AB-100"), (60, 60, "oak boards"), (120, 60, "3"), (150, 60, "12.50"),
                (20, 70, "AB-200"), (60, 70, "pine"), (120, 70, "0"), (150, 70, "7.25"),
                (20, 80, "AB-300"), (60, 80, "ash"), (120, 80, "5"), (150, 80, "1,234.50"),
            },
            new[]
            {
                (20, 20, "PO-4712"),
                (20, 60, "CD-100"), (60, 60, "birch"), (120, 60, "2"), (150, 60, "3.00"),
                (20, 70, "CD-200"), (60, 70, "elm"), (120, 70, "4"), (150, 70, "9.99"),
                (20, 90, "CD-300"), (60, 90, "teak"), (120, 90, "1"), (150, 90, "20"),
            });

        static int AddOrderTemplate(string description)
        {
            // Each area is given as prefix, x1, x2, y1, y2. The detail columns meet edge to edge:
            // part 20–60, comment 60–120, quantity 120–150, price 150–190. Each area reaches 4
            // below its text line, and only the first detail line at 60 is covered. The 10 equals
            // the spacing between detail lines in Order.
            return TestDb.AddTemplate("Nova", description, 10,
                ("reference_", 20, 60, 20, 24), ("document_date_", 140, 190, 20, 24), ("ship_date_", 140, 190, 30, 34),
                ("part_number_", 20, 60, 60, 64), ("comment_", 60, 120, 60, 64), ("quantity_", 120, 150, 60, 64),
                ("price_", 150, 190, 60, 64));
        }

        static string[] Listed(FormIceBlue form)
        {
            var list = (ListBox)form.Controls["listBox1"];
            return list.Items.Cast<object>().Select(item => list.GetItemText(item)).ToArray();
        }

        /// <summary>Clicks the button while a timer closes the first dialog it opens; returns a message box's text.</summary>
        static string ClickClosingDialog(Button button)
        {
            string message = null;
            // PerformClick does not return while a modal dialog is open. A Windows Forms timer
            // still ticks inside that dialog's message loop, so it can close the dialog from the
            // UI thread.
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    // Any open form other than FormIceBlue counts as the dialog, and the timer
                    // stops at the first one. Dialogs opened later stay open.
                    var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(form => !(form is FormIceBlue));
                    if (dialog != null)
                    {
                        timer.Stop();
                        // The text is read from a non-public field named msgbox_text. It stays
                        // null when the dialog has no such field, as with the file dialog.
                        message = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(dialog) as string;
                        dialog.Close();
                    }
                };
                timer.Start();
                button.PerformClick();
            }
            return message;
        }

        /// <summary>Selects the template, sets the path and clicks the mode's button, with dates in day/month order.</summary>
        static List<DataRow> Import(string buttonName, int template, out string message, out string shown, string pdf = null)
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // With en-GB, "12.03.2024" reads as 12 March and "1,234.50" as 1234.50. The finally
            // block restores the old culture, so other tests keep theirs.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
            try
            {
                using (var form = new FormIceBlue("nova", "tester"))
                {
                    form.Show();
                    var list = (ListBox)form.Controls["listBox1"];
                    // FindIndex gives -1 if the template is not listed, and a SelectedIndex of -1
                    // leaves nothing selected.
                    list.SelectedIndex = list.Items.Cast<DataRowView>().ToList().FindIndex(row => (int)row["id"] == template);
                    form.Controls["textBox1"].Text = pdf ?? Order;
                    message = ClickClosingDialog((Button)form.Controls[buttonName]);
                    shown = form.Controls["richTextBox1"].Text;
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
            // The rows are read after the form is disposed, once the click's work has finished.
            return TestDb.Imports("Nova", template);
        }

        static object[] Column(List<DataRow> rows, string name)
        {
            return rows.Select(row => row[name]).ToArray();
        }

        [Fact]
        public void StartListsTheChosenDatabasesTemplatesAndNamesItInTheTitle()
        {
            TestDb.AddTemplate("Nova", "Nova start", 0);
            TestDb.AddTemplate("TrailerDecking", "TrailerDecking start", 0);

            using (var nova = new FormIceBlue("nova", "tester"))
            using (var trailer = new FormIceBlue("TrailerDecking", "tester"))
            {
                Assert.EndsWith(" - nova - tester", nova.Text);
                Assert.Contains("Nova start", Listed(nova));
                Assert.DoesNotContain("TrailerDecking start", Listed(nova));
                Assert.Contains("TrailerDecking start", Listed(trailer));
                Assert.DoesNotContain("Nova start", Listed(trailer));
            }
        }

        [Fact]
        public void ProcessFindsEachLineByItsPriceOnEveryPage()
        {
            int template = AddOrderTemplate("by price");

            var rows = Import("VarLHProcess", template, out string message, out string shown);

            // Price mode keeps all six lines. That includes AB-200 with quantity 0 and CD-300,
            // which follows the gap at 80 on page 2.
            Assert.Equal(new object[] { "AB-100", "AB-200", "AB-300", "CD-100", "CD-200", "CD-300" }, Column(rows, "part_num"));
            Assert.Equal(new object[] { 1, 2, 3, 4, 5, 6 }, Column(rows, "line_num"));
            Assert.Equal(new object[] { 3.0, 0.0, 5.0, 2.0, 4.0, 1.0 }, Column(rows, "quantity"));
            // Under en-GB the comma in "1,234.50" is a thousands separator, so the stored price is
            // 1234.50.
            Assert.Equal(new object[] { 12.50m, 7.25m, 1234.50m, 3.00m, 9.99m, 20m }, Column(rows, "price"));
            Assert.Equal("oak boards", rows[0]["comment"]);
            Assert.Equal(new object[] { "PO-4711", "PO-4711", "PO-4711", "PO-4712", "PO-4712", "PO-4712" }, Column(rows, "reference"));
            Assert.Equal(new DateTime(2024, 3, 12), rows[2]["document_date"]);
            // Page 2 has no dates, so its lines get today's date. The next assert expects today
            // plus 14 days as the ship date on every line, including page 1, whose ship date area
            // reads "ASAP".
            Assert.Equal(DateTime.Today, rows[3]["document_date"]);
            Assert.All(rows, row => Assert.Equal(DateTime.Today.AddDays(14), row["ship_date"]));
            Assert.All(rows, row => Assert.Equal("tester", row["user"]));
            Assert.Contains("AB-100", (string)rows[0]["raw_text"]);
            // The rich text box ends with the same summary the message box showed.
            Assert.EndsWith("Scan Complete. 2 pages imported. 6 order detail lines imported.", shown);
            Assert.Equal("Scan Complete. 2 pages imported. 6 order detail lines imported.", message);

            // Quantities printed 5 mm above their prices are read where the template puts them.
            string raised = OrderPdf.Write(new[] { (20, 60, "EF-100"), (120, 55, "7"), (150, 60, "4.00"), (20, 70, "EF-200"), (120, 65, "8"), (150, 70, "5.00") });
            // The quantity area sits 5 above the price area here, matching the raised quantities
            // in this PDF.
            int raisedTemplate = TestDb.AddTemplate("Nova", "quantity above price", 10,
                ("part_number_", 20, 60, 60, 64), ("quantity_", 120, 150, 55, 59), ("price_", 150, 190, 60, 64));
            Assert.Equal(new object[] { 7.0, 8.0 }, Column(Import("VarLHProcess", raisedTemplate, out message, out shown, raised), "quantity"));
        }

        [Fact]
        public void QuantityModeStepsOverAQuantityOfZero()
        {
            int template = AddOrderTemplate("by quantity");

            var rows = Import("VarLHQuantityProcessButton", template, out string message, out string shown);

            // Quantity mode drops AB-200, whose quantity is 0. Line numbers still run 1 to 5 with
            // no gap.
            Assert.Equal(new object[] { "AB-100", "AB-300", "CD-100", "CD-200", "CD-300" }, Column(rows, "part_num"));
            Assert.Equal(new object[] { 3.0, 5.0, 2.0, 4.0, 1.0 }, Column(rows, "quantity"));
            Assert.Equal(new object[] { 12.50m, 1234.50m, 3.00m, 9.99m, 20m }, Column(rows, "price"));
            Assert.Equal(new object[] { 1, 2, 3, 4, 5 }, Column(rows, "line_num"));
        }

        [Fact]
        public void FixedSpacingStopsAtTheFirstEmptyPartNumber()
        {
            int template = AddOrderTemplate("fixed spacing");

            var rows = Import("NewProcessButton", template, out string message, out string shown);

            // The scan stops at page 2's empty part number area at 80, so CD-300 at 90 is never
            // read.
            Assert.Equal(new object[] { "AB-100", "AB-200", "AB-300", "CD-100", "CD-200" }, Column(rows, "part_num"));
            Assert.Equal(new object[] { "oak boards", "pine", "ash", "birch", "elm" }, Column(rows, "comment"));
            Assert.Equal(new object[] { 12.50m, 7.25m, 1234.50m, 3.00m, 9.99m }, Column(rows, "price"));
            Assert.Equal("Scan Complete. 2 pages imported. 5 order detail lines imported.", message);
        }

        [Fact]
        public void OldModeKeepsTheFirstPagesHeaderAndCountsTheStoredLines()
        {
            int template = AddOrderTemplate("old mode");

            var rows = Import("OldProcessButton", template, out string message, out string shown);

            // Page 1 stops after its line with quantity 0; page 2 at its empty part number area.
            Assert.Equal(new object[] { "AB-100", "AB-200", "CD-100", "CD-200" }, Column(rows, "part_num"));
            Assert.Equal(new object[] { 1, 2, 3, 4 }, Column(rows, "line_num"));
            // Every line keeps the first page's reference and document date, even the lines from
            // page 2.
            Assert.All(rows, row => Assert.Equal("PO-4711", row["reference"]));
            Assert.All(rows, row => Assert.Equal(new DateTime(2024, 3, 12), row["document_date"]));
            // This mode's message counts only the stored lines and gives no page count.
            Assert.Equal("Scan Complete. 4 lines imported.", message);
        }

        [Fact]
        public void ScanPdfAreaReadsARectangleAndNumericAreasLoseSpacesAndLineBreaks()
        {
            var pdf = new Spire.Pdf.PdfDocument();
            pdf.LoadFromFile(Order);

            using (var form = new FormIceBlue("nova", "tester"))
            {
                // The area 120–190 by 60–74 covers the quantity and price of two lines. Text on
                // one line is joined by a space and lines by a line break. With the numeric flag
                // both are removed, so "3 12.50" and "0 7.25" become "312.5007.25".
                Assert.Equal("3 12.50" + Environment.NewLine + "0 7.25", form.ScanPdfArea(pdf.Pages[0], 120, 190, 60, 74));
                Assert.Equal("312.5007.25", form.ScanPdfArea(pdf.Pages[0], 120, 190, 60, 74, true));
                // An area with no text gives an empty string, not null. Page 2 has nothing in the
                // document date area.
                Assert.Equal("", form.ScanPdfArea(pdf.Pages[1], 140, 190, 20, 24));
            }
        }

        [Fact]
        public void ChooseFileCancelledLeavesThePathAndCloseEndsTheApplication()
        {
            using (var form = new FormIceBlue("nova", "tester"))
            {
                form.Show();
                form.Controls["textBox1"].Text = Order;

                ClickClosingDialog((Button)form.Controls["ChooseFile"]);
                // Closing the file dialog without a choice must leave the typed path as it was.
                Assert.Equal(Order, form.Controls["textBox1"].Text);

                ((Button)form.Controls["Close"]).PerformClick();
                // Mono's Application.Exit also posts a quit message; taken here, it can't end the
                // message box of a later test.
                Application.DoEvents();
                // Clicking Close must dispose the form and leave no open forms behind.
                Assert.True(form.IsDisposed);
                Assert.Empty(Application.OpenForms);
            }
        }
    }
}
