/*
 * Imports order detail lines from a PDF into the database, using templates that give millimetre
 * rectangles for header fields and for the fields of one detail line. The constructor loads the
 * templates into the list box, and the selected template row drives every scan. Each of the four
 * run handlers loads the chosen file with Spire.Pdf. It reads the page text and header fields,
 * then finds detail lines by scanning down for a price, by scanning down for a quantity, or by
 * stepping a fixed distance, and passes one import row per line to the data layer. ScanPdfArea is
 * where millimetres become points and text is extracted.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Spire.Pdf;
using Spire.Pdf.Texts;
using Spire.Pdf.Graphics;

using PDF2SQL.DataAccess;
using static PDF2SQL.DataAccess.pdf_import;
using static PDF2SQL.DataAccess.pdf_template;


namespace PDF2SQL
{
    /// <summary>
    /// All run handlers share the data layer, the template table, the selected template row and one
    /// working import row; each handler overwrites that row's line fields and stores it once per
    /// detail line.
    /// </summary>
    public class FormIceBlue : Form
    {
        /// <summary>
        /// Built from the data source given to the constructor; it loads templates and stores each
        /// import line.
        /// </summary>
        DataAccessLayer dal;

        /// <summary>
        /// Bound to listBox1, and replaced with a fresh copy from the database at the start of
        /// every run, so template edits made elsewhere are picked up without reopening the form.
        /// </summary>
        pdf_templateDataTable myTemplatesTable = new pdf_templateDataTable();
        /// <summary>
        /// Template whose coordinates every scan reads; it is set when the selection changes and
        /// again at the start of each run.
        /// </summary>
        pdf_template.pdf_templateRow myTemplateRow;

        /// <summary>
        /// Used here only to create new rows that carry the import schema.
        /// </summary>
        pdf_importDataTable myImportDataTable = new pdf_importDataTable();
        /// <summary>
        /// One row object per page (one per run in old mode); every stored line of that page goes
        /// through it, so reference, dates and page text carry into each line while part number,
        /// comment, quantity, price and line number are rewritten before each store.
        /// </summary>
        pdf_importRow myImportRow;

        /// <summary>
        /// Stamped into each import row's user field and shown in the window title.
        /// </summary>
        string myUserName;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button ChooseFile;
        private System.Windows.Forms.Button Close;
        private System.Windows.Forms.RichTextBox richTextBox1;
        private System.Windows.Forms.ListBox listBox1;
        private System.Windows.Forms.Button VarLHProcess;
        private System.Windows.Forms.Button VarLHQuantityProcessButton;
        private System.Windows.Forms.Button NewProcessButton;
        private System.Windows.Forms.Button OldProcessButton;

        public FormIceBlue(string datasource, string username)
        {
            // Must run first so listBox1 exists before it is bound below; binding can raise
            // SelectedIndexChanged, whose handler reads myTemplatesTable, which is already
            // assigned.
            InitializeComponent();

            dal = new DataAccessLayer(datasource);
            myUserName = username;

            // The description is shown and the id is the value, but the handlers pick the template
            // row by the list's selected index.
            myTemplatesTable = dal.GetPDFTemplates(0);
            listBox1.DataSource = myTemplatesTable;
            listBox1.DisplayMember = "description";
            listBox1.ValueMember = "id";

            // The title gains the data source and user name so the target database is visible
            // while importing.
            this.Text = this.Text + " - " + datasource + " - " + myUserName;
        }

        private void ChooseFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog choofdlog = new OpenFileDialog();

            // Only an OK result replaces the path; cancelling keeps the earlier text. Every run
            // handler loads whatever file textBox1 names.
            if (choofdlog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string sFileName = choofdlog.FileName;
                textBox1.Text = sFileName;
            }
        }

        /// <summary>
        /// Handles the Process button: finds each detail line by scanning down the price column,
        /// then reads the other line fields at the template's offsets from price_y1, measured from
        /// where the price was found.
        /// </summary>
        private void ProcessButton_Click(object sender, EventArgs e)
        {
            // Use for variable spacing between detail lines, located by scanning down for a price
            richTextBox1.Text = "";

            string strRowSearch;

            PdfDocument pdfdoc = new PdfDocument();
            pdfdoc.LoadFromFile(textBox1.Text);

            int pageNum = 1;
            int dataLine = 1;

            // Rebinding the list resets its selection, so the index is saved and put back; the
            // template is then taken by that index, which needs a selected template and a list in
            // the same order as the table.
            int currentIndex = listBox1.SelectedIndex;

            myTemplatesTable = dal.GetPDFTemplates(0);
            listBox1.DataSource = myTemplatesTable;
            listBox1.DisplayMember = "description";
            listBox1.ValueMember = "id";

            listBox1.SelectedIndex = currentIndex;

            myTemplateRow = myTemplatesTable[listBox1.SelectedIndex];

            // Each page gets its own import row, page line counter and scan offset, while dataLine
            // keeps counting across pages to number lines through the whole file.
            foreach (PdfPageBase page in pdfdoc.Pages)
            {
                int pageLine = 1;

                float width = page.ActualSize.Width;
                float height = page.ActualSize.Height;

                myImportRow = myImportDataTable.Newpdf_importRow();
                myImportRow.cust_id = myTemplateRow.cust_id;
                myImportRow.user = myUserName;
                myImportRow.pdf_template_id = myTemplateRow.id;

                // Page size in points divided by points per millimetre gives millimetres, which
                // ScanPdfArea converts back; the int cast truncates, so a 595-point width becomes
                // 209.9, then 209 mm, then about 592.4 points, leaving a sliver under a millimetre
                // at the right and bottom edges outside the area.
                myImportRow.raw_text = ScanPdfArea(page, 0, (int)(width / 2.83465), 0, (int)(height / 2.83465), false);

                // Each whitespace run and each of @ & ' ( ) < > # becomes one space, turning the
                // page into a single line of text.
                myImportRow.regex_text = Regex.Replace(myImportRow.raw_text, @"(\s+|@|&|'|\(|\)|<|>|#)", " ");

                richTextBox1.Text += myImportRow.regex_text;

                richTextBox1.AppendText(Environment.NewLine);
                richTextBox1.AppendText(Environment.NewLine);

                // Read in text mode, so spaces inside the reference survive apart from the outer
                // trim.
                myImportRow.reference = ScanPdfArea(page, myTemplateRow.reference_x1, myTemplateRow.reference_x2, myTemplateRow.reference_y1, myTemplateRow.reference_y2);

                try
                {
                    // Each non-digit character becomes a slash, so dots, dashes or spaces between
                    // day, month and year turn into one separator for Convert.ToDateTime, which
                    // parses by the current culture; any failure, an empty area included, falls
                    // back to today.
                    strRowSearch = ScanPdfArea(page, myTemplateRow.document_date_x1, myTemplateRow.document_date_x2, myTemplateRow.document_date_y1, myTemplateRow.document_date_y2);
                    strRowSearch = Regex.Replace(strRowSearch, @"[^0-9]", "/");
                    myImportRow.document_date = System.Convert.ToDateTime(strRowSearch);
                }
                catch
                {
                    myImportRow.document_date = DateTime.Today;
                }

                try
                {
                    // Read without the separator rewrite; if it does not parse, the ship date
                    // becomes today plus 14 days.
                    myImportRow.ship_date = System.Convert.ToDateTime(ScanPdfArea(page, myTemplateRow.ship_date_x1, myTemplateRow.ship_date_x2, myTemplateRow.ship_date_y1, myTemplateRow.ship_date_y2));
                }
                catch
                {
                    myImportRow.ship_date = DateTime.Today.AddDays(14);
                }

                // Price Scan logic

                // this routine scans down the page in 2mm steps, up to 150mm, looking for a price
                // each price found identifies a record to be collected, and the scan
                // continues 4mm below it
                // There are maximum 15 data rows on a page

                float myPrice = 1;
                // Millimetres below price_y1 where the next probe starts; it is never reset within
                // the page, so each search resumes below the previous hit.
                int nextPageScan = 0;

                // A page ends when a search passes 150 mm without a hit, after 15 stored lines
                // (pageLine 1 to 15), or after a found price parses to zero, since that line is
                // still stored and then myPrice > 0 fails.
                while (myPrice > 0 && pageLine < 16)
                {
                    myImportRow.line_num = dataLine;

                    int trapNextStart = 0;
                    int getYDataLocation = 0;

                    // Probes the price band in 2 mm steps until something parses. With price_y1 =
                    // 100 and the first price at offset 6, probes run at 100, 102, 104 and 106;
                    // the hit sets the line location to 106 and the next search starts at offset
                    // 10.
                    while (trapNextStart == 0 && nextPageScan <= 150)
                    {
                        strRowSearch = ScanPdfArea(page, myTemplateRow.price_x1, myTemplateRow.price_x2, myTemplateRow.price_y1 + nextPageScan, myTemplateRow.price_y2 + nextPageScan, true);

                        try
                        {
                            // Only digits, dots and spaces are kept, so currency signs and
                            // thousands commas drop out: "$1,234.50" becomes "1234.50", parsed by
                            // the current culture. An empty result throws and is caught.
                            myPrice = (float)System.Convert.ToDouble(System.Text.RegularExpressions.Regex.Replace(strRowSearch, @"[^. 0-9]", ""));
                        }
                        catch
                        {
                            myPrice = -1;
                        }

                        // -1 marks a failed parse; any parsed value, zero included, counts as a
                        // hit.
                        if (myPrice != -1)
                        {
                            trapNextStart = 1;
                            getYDataLocation = myTemplateRow.price_y1 + nextPageScan;
                            nextPageScan += 4;
                        }
                        else
                        {
                            nextPageScan += 2;
                        }
                    }

                    if (trapNextStart == 1)
                    {
                        richTextBox1.Text += "Next Data Y Location is at " + getYDataLocation.ToString() + "mm for line " + pageLine.ToString() + " with result for price of " + myPrice.ToString();
                        richTextBox1.AppendText(Environment.NewLine);
                        richTextBox1.AppendText(Environment.NewLine);

                        // Each field is placed relative to the hit: its template y, minus
                        // price_y1, plus the hit location. With price_y1 = 100, part_number_y1 =
                        // 98 and a hit at 106, the part number band starts at 104.
                        myImportRow.part_num = ScanPdfArea(page, myTemplateRow.part_number_x1, myTemplateRow.part_number_x2, getYDataLocation + myTemplateRow.part_number_y1 - myTemplateRow.price_y1, getYDataLocation + myTemplateRow.part_number_y2 - myTemplateRow.price_y1, false);
                        myImportRow.comment = ScanPdfArea(page, myTemplateRow.comment_x1, myTemplateRow.comment_x2, getYDataLocation + myTemplateRow.comment_y1 - myTemplateRow.price_y1, getYDataLocation + myTemplateRow.comment_y2 - myTemplateRow.price_y1, false);

                        try
                        {
                            strRowSearch = ScanPdfArea(page, myTemplateRow.quantity_x1, myTemplateRow.quantity_x2, getYDataLocation + myTemplateRow.quantity_y1 - myTemplateRow.price_y1, getYDataLocation + myTemplateRow.quantity_y2 - myTemplateRow.price_y1, true);
                            myImportRow.quantity = (float)System.Convert.ToDouble(System.Text.RegularExpressions.Regex.Replace(strRowSearch, @"[^. 0-9]", ""));
                        }
                        catch
                        {
                            myImportRow.quantity = 0;
                        }
                        try
                        {
                            // Re-reads the price at the hit using the template's band height and
                            // stores it as a decimal; a failed read stores 0, but the line is
                            // still saved.
                            strRowSearch = ScanPdfArea(page, myTemplateRow.price_x1, myTemplateRow.price_x2, getYDataLocation, getYDataLocation + myTemplateRow.price_y2 - myTemplateRow.price_y1, true);
                            myImportRow.price = System.Convert.ToDecimal(System.Text.RegularExpressions.Regex.Replace(strRowSearch, @"[^. 0-9]", ""));
                        }
                        catch
                        {
                            myImportRow.price = 0;
                        }

                        // Stores the line with the page's header fields; the counters then
                        // advance, so pageLine caps lines per page and dataLine numbers lines
                        // across the file.
                        dal.StoreImportResults(myImportRow);

                        pageLine += 1;
                        dataLine += 1;
                    }
                    else
                    {
                        break;
                    }
                }
                pageNum += 1;
            }

            pdfdoc.Close();

            // Both counters start at 1 and grow after each page or line, so one less is each
            // count.
            richTextBox1.Text += "Scan Complete. " + (pageNum - 1).ToString() + " pages imported. " + (dataLine - 1).ToString() + " order detail lines imported.";
            MessageBox.Show("Scan Complete. " + (pageNum - 1).ToString() + " pages imported. " + (dataLine - 1).ToString() + " order detail lines imported.", "Program Message");
        }

        /// <summary>
        /// Takes millimetre edges (x1 left, x2 right, y1 top, y2 bottom), converts them to points
        /// at 2.83465 per millimetre and extracts the page text inside that rectangle. Example: x1
        /// = 10, x2 = 60, y1 = 20, y2 = 25 gives a corner at 28.35, 56.69 points and a size of
        /// 141.73 by 14.17 points.
        /// </summary>
        public string ScanPdfArea(PdfPageBase thePDF, int x1, int x2, int y1, int y2, bool is_numeric = false)
        {
            string scaninfo;

            // These values are in millimeters and need to be points
            float pwidth = (x2 - x1);
            float pheight = (y2 - y1);
            float px_upperleft = (float)(x1 * 2.83465);
            float py_upperleft = (float)(y1 * 2.83465);
            float pwidth_points = (float)(pwidth * 2.83465);
            float pheight_points = (float)(pheight * 2.83465);

            PdfTextExtractor pdfTextExtractor = new PdfTextExtractor(thePDF);
            PdfTextExtractOptions options = new PdfTextExtractOptions();
            options.ExtractArea = new System.Drawing.RectangleF(px_upperleft, py_upperleft, pwidth_points, pheight_points);
            scaninfo = pdfTextExtractor.ExtractText(options);

            if (is_numeric)
            {
                // Numeric mode removes line breaks and spaces, so a number broken across lines or
                // spaced out reads as one token before the callers strip other characters.
                scaninfo = scaninfo.Replace("\r", "");
                scaninfo = scaninfo.Replace("\n", "");
                scaninfo = scaninfo.Replace(" ", "");
            }

            return scaninfo.Trim();
        }

        private void Close_Click(object sender, EventArgs e)
        {
            // Ends the whole application, not only this form.
            Application.Exit();
        }

        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Keeps the working template in step with the selection; it also fires while a run
            // handler rebinds the list, before that handler restores the saved index.
            myTemplateRow = myTemplatesTable[listBox1.SelectedIndex];
        }

        /// <summary>
        /// Handles By Quantity: the same page flow as the price scan, but the probe reads the
        /// quantity column, and every other field, price included, is placed at its template offset
        /// from quantity_y1.
        /// </summary>
        private void VarLHQuantityProcessButton_Click(object sender, EventArgs e)
        {
            // Use for variable spacing between detail lines, located by scanning down for a quantity
            richTextBox1.Text = "";

            string strRowSearch;

            PdfDocument pdfdoc = new PdfDocument();
            pdfdoc.LoadFromFile(textBox1.Text);

            int pageNum = 1;
            int dataLine = 1;

            int currentIndex = listBox1.SelectedIndex;

            myTemplatesTable = dal.GetPDFTemplates(0);
            listBox1.DataSource = myTemplatesTable;
            listBox1.DisplayMember = "description";
            listBox1.ValueMember = "id";

            listBox1.SelectedIndex = currentIndex;

            myTemplateRow = myTemplatesTable[listBox1.SelectedIndex];

            foreach (PdfPageBase page in pdfdoc.Pages)
            {
                int pageLine = 1;

                float width = page.ActualSize.Width;
                float height = page.ActualSize.Height;

                myImportRow = myImportDataTable.Newpdf_importRow();
                myImportRow.cust_id = myTemplateRow.cust_id;
                myImportRow.user = myUserName;
                myImportRow.pdf_template_id = myTemplateRow.id;

                myImportRow.raw_text = ScanPdfArea(page, 0, (int)(width / 2.83465), 0, (int)(height / 2.83465), false);

                myImportRow.regex_text = Regex.Replace(myImportRow.raw_text, @"(\s+|@|&|'|\(|\)|<|>|#)", " ");

                richTextBox1.Text += myImportRow.regex_text;

                richTextBox1.AppendText(Environment.NewLine);
                richTextBox1.AppendText(Environment.NewLine);

                myImportRow.reference = ScanPdfArea(page, myTemplateRow.reference_x1, myTemplateRow.reference_x2, myTemplateRow.reference_y1, myTemplateRow.reference_y2);

                try
                {
                    strRowSearch = ScanPdfArea(page, myTemplateRow.document_date_x1, myTemplateRow.document_date_x2, myTemplateRow.document_date_y1, myTemplateRow.document_date_y2);
                    strRowSearch = Regex.Replace(strRowSearch, @"[^0-9]", "/");
                    myImportRow.document_date = System.Convert.ToDateTime(strRowSearch);
                }
                catch
                {
                    myImportRow.document_date = DateTime.Today;
                }

                try
                {
                    myImportRow.ship_date = System.Convert.ToDateTime(ScanPdfArea(page, myTemplateRow.ship_date_x1, myTemplateRow.ship_date_x2, myTemplateRow.ship_date_y1, myTemplateRow.ship_date_y2));
                }
                catch
                {
                    myImportRow.ship_date = DateTime.Today.AddDays(14);
                }

                // Quantity Scan logic

                // this routine scans down the page in 2mm steps, up to 150mm, looking for a quantity
                // each quantity found identifies a record to be collected, and the scan
                // continues 4mm below it
                // There are maximum 15 data rows on a page

                float myQuantity = 1;
                int nextPageScan = 0;

                // Each pass finds one line; the page ends when a search runs past 150 mm without a
                // hit, or after 15 lines.
                while (myQuantity > 0 && pageLine < 16)
                {
                    myImportRow.line_num = dataLine;

                    int trapNextStart = 0;
                    int getYDataLocation = 0;

                    while (trapNextStart == 0 && nextPageScan <= 150)
                    {
                        strRowSearch = ScanPdfArea(page, myTemplateRow.quantity_x1, myTemplateRow.quantity_x2, myTemplateRow.quantity_y1 + nextPageScan, myTemplateRow.quantity_y2 + nextPageScan, true);

                        try
                        {
                            myQuantity = (float)System.Convert.ToDouble(System.Text.RegularExpressions.Regex.Replace(strRowSearch, @"[^. 0-9]", ""));
                        }
                        catch
                        {
                            myQuantity = 0;
                        }

                        // Unlike the price scan, a failed parse gives 0 and only a value above
                        // zero is a hit, so a zero quantity is skipped and the search continues
                        // below it.
                        if (myQuantity > 0)
                        {
                            trapNextStart = 1;
                            // With quantity_y1 = 120 and a hit at offset 4, the line sits at 124
                            // and the next search starts at offset 8, at 128.
                            getYDataLocation = myTemplateRow.quantity_y1 + nextPageScan;
                            nextPageScan += 4;
                        }
                        else
                        {
                            nextPageScan += 2;
                        }
                    }

                    if (trapNextStart == 1)
                    {
                        richTextBox1.Text += "Next Data Y Location is at " + getYDataLocation.ToString() + "mm for line " + pageLine.ToString() + " with result for quantity of " + myQuantity.ToString();
                        richTextBox1.AppendText(Environment.NewLine);
                        richTextBox1.AppendText(Environment.NewLine);

                        myImportRow.part_num = ScanPdfArea(page, myTemplateRow.part_number_x1, myTemplateRow.part_number_x2, getYDataLocation + myTemplateRow.part_number_y1 - myTemplateRow.quantity_y1, getYDataLocation + myTemplateRow.part_number_y2 - myTemplateRow.quantity_y1, false);
                        myImportRow.comment = ScanPdfArea(page, myTemplateRow.comment_x1, myTemplateRow.comment_x2, getYDataLocation + myTemplateRow.comment_y1 - myTemplateRow.quantity_y1, getYDataLocation + myTemplateRow.comment_y2 - myTemplateRow.quantity_y1, false);

                        try
                        {
                            strRowSearch = ScanPdfArea(page, myTemplateRow.quantity_x1, myTemplateRow.quantity_x2, getYDataLocation, getYDataLocation + myTemplateRow.quantity_y2 - myTemplateRow.quantity_y1, true);
                            myImportRow.quantity = (float)System.Convert.ToDouble(System.Text.RegularExpressions.Regex.Replace(strRowSearch, @"[^. 0-9]", ""));
                        }
                        catch
                        {
                            myImportRow.quantity = 0;
                        }
                        try
                        {
                            // Price is placed by its template distance from quantity_y1: with
                            // quantity_y1 = 120, price_y1 = 118 and a line at 124, the price band
                            // starts at 122.
                            strRowSearch = ScanPdfArea(page, myTemplateRow.price_x1, myTemplateRow.price_x2, getYDataLocation + myTemplateRow.price_y1 - myTemplateRow.quantity_y1, getYDataLocation + myTemplateRow.price_y2 - myTemplateRow.quantity_y1, true);
                            myImportRow.price = System.Convert.ToDecimal(System.Text.RegularExpressions.Regex.Replace(strRowSearch, @"[^. 0-9]", ""));
                        }
                        catch
                        {
                            myImportRow.price = 0;
                        }

                        dal.StoreImportResults(myImportRow);

                        pageLine += 1;
                        dataLine += 1;
                    }
                    else
                    {
                        break;
                    }
                }
                pageNum += 1;
            }

            pdfdoc.Close();

            richTextBox1.Text += "Scan Complete. " + (pageNum - 1).ToString() + " pages imported. " + (dataLine - 1).ToString() + " order detail lines imported.";
            MessageBox.Show("Scan Complete. " + (pageNum - 1).ToString() + " pages imported. " + (dataLine - 1).ToString() + " order detail lines imported.", "Program Message");
        }

        /// <summary>
        /// Handles Fixed Spacing: detail lines lie shift_detail_line millimetres apart, and line n
        /// is read at each template y plus shift times (n - 1). With part_number_y1 = 100 and a
        /// shift of 6, lines are read at 100, 106 and 112.
        /// </summary>
        private void NewProcessButton_Click(object sender, EventArgs e)
        {
            // Use for fixed fields and fixed spacing between detail lines
            richTextBox1.Text = "";

            PdfDocument pdfdoc = new PdfDocument();
            pdfdoc.LoadFromFile(textBox1.Text);

            int pageNum = 1;
            int dataLine = 1;

            int currentIndex = listBox1.SelectedIndex;

            myTemplatesTable = dal.GetPDFTemplates(0);
            listBox1.DataSource = myTemplatesTable;
            listBox1.DisplayMember = "description";
            listBox1.ValueMember = "id";

            listBox1.SelectedIndex = currentIndex;

            myTemplateRow = myTemplatesTable[listBox1.SelectedIndex];

            foreach (PdfPageBase page in pdfdoc.Pages)
            {
                int pageLine = 1;

                float width = page.ActualSize.Width;
                float height = page.ActualSize.Height;

                myImportRow = myImportDataTable.Newpdf_importRow();
                myImportRow.cust_id = myTemplateRow.cust_id;
                myImportRow.user = myUserName;
                myImportRow.pdf_template_id = myTemplateRow.id;

                myImportRow.raw_text = ScanPdfArea(page, 0, (int)(width / 2.83465), 0, (int)(height / 2.83465), false);

                myImportRow.regex_text = Regex.Replace(myImportRow.raw_text, @"(\s+|@|&|'|\(|\)|<|>|#)", " ");

                richTextBox1.Text += myImportRow.regex_text;

                richTextBox1.AppendText(Environment.NewLine);
                richTextBox1.AppendText(Environment.NewLine);

                myImportRow.reference = ScanPdfArea(page, myTemplateRow.reference_x1, myTemplateRow.reference_x2, myTemplateRow.reference_y1, myTemplateRow.reference_y2);

                try
                {
                    string strRowSearch = ScanPdfArea(page, myTemplateRow.document_date_x1, myTemplateRow.document_date_x2, myTemplateRow.document_date_y1, myTemplateRow.document_date_y2);
                    strRowSearch = Regex.Replace(strRowSearch, @"[^0-9]", "/");
                    myImportRow.document_date = System.Convert.ToDateTime(strRowSearch);
                }
                catch
                {
                    myImportRow.document_date = DateTime.Today;
                }

                try
                {
                    myImportRow.ship_date = System.Convert.ToDateTime(ScanPdfArea(page, myTemplateRow.ship_date_x1, myTemplateRow.ship_date_x2, myTemplateRow.ship_date_y1, myTemplateRow.ship_date_y2));
                }
                catch
                {
                    myImportRow.ship_date = DateTime.Today.AddDays(14);
                }

                // Fixed Header, Detail Scan logic
                string strNext = ScanPdfArea(page, myTemplateRow.part_number_x1, myTemplateRow.part_number_x2, myTemplateRow.part_number_y1 + (myTemplateRow.shift_detail_line * (pageLine - 1)), myTemplateRow.part_number_y2 + (myTemplateRow.shift_detail_line * (pageLine - 1)), false);

                while (strNext.Trim().Length > 0 && myTemplateRow.shift_detail_line > 0 && pageLine < 16)
                {
                    myImportRow.line_num = dataLine;

                    // The offset starts at 8 and grows by 2 before each read, so the first probe
                    // is 10 mm below a base one shift above this line's position. It stops at the
                    // first quantity above zero, or once the offset passes 150, leaving 152 and a
                    // quantity of 0.
                    int nextLineQuantity = 8;
                    int getLineQuantTrap = 0;
                    float getShiftQuantity = 0;

                    while ((getLineQuantTrap == 0) && (nextLineQuantity <= 150))
                    {
                        nextLineQuantity += 2;

                        string getTestQuantString = ScanPdfArea(page, myTemplateRow.quantity_x1, myTemplateRow.quantity_x2, myTemplateRow.quantity_y1 + (myTemplateRow.shift_detail_line * (pageLine - 2)) + nextLineQuantity, myTemplateRow.quantity_y2 + (myTemplateRow.shift_detail_line * (pageLine - 2)) + nextLineQuantity, true);

                        try
                        {
                            getShiftQuantity = (float)System.Convert.ToDouble(System.Text.RegularExpressions.Regex.Replace(getTestQuantString, @"[^. 0-9]", ""));
                        }
                        catch
                        {
                            getShiftQuantity = 0;
                        }

                        if (getShiftQuantity > 0)
                        {
                            getLineQuantTrap = 1;
                        }
                    }

                    // The probe's offset and quantity feed this message; the fields written to the
                    // row below are read at the fixed positions.
                    richTextBox1.Text += "Calculated Shift Line is " + nextLineQuantity.ToString() + "mm for detail line " + pageLine.ToString() + " with result for quantity of " + getShiftQuantity.ToString();
                    richTextBox1.AppendText(Environment.NewLine);
                    richTextBox1.AppendText(Environment.NewLine);

                    myImportRow.part_num = ScanPdfArea(page, myTemplateRow.part_number_x1, myTemplateRow.part_number_x2, myTemplateRow.part_number_y1 + (myTemplateRow.shift_detail_line * (pageLine - 1)), myTemplateRow.part_number_y2 + (myTemplateRow.shift_detail_line * (pageLine - 1)), false);
                    myImportRow.comment = ScanPdfArea(page, myTemplateRow.comment_x1, myTemplateRow.comment_x2, myTemplateRow.comment_y1 + (myTemplateRow.shift_detail_line * (pageLine - 1)), myTemplateRow.comment_y2 + (myTemplateRow.shift_detail_line * (pageLine - 1)), false);

                    try
                    {
                        string strRowSearch = ScanPdfArea(page, myTemplateRow.quantity_x1, myTemplateRow.quantity_x2, myTemplateRow.quantity_y1 + (myTemplateRow.shift_detail_line * (pageLine - 1)), myTemplateRow.quantity_y2 + (myTemplateRow.shift_detail_line * (pageLine - 1)), true);
                        myImportRow.quantity = (float)System.Convert.ToDouble(System.Text.RegularExpressions.Regex.Replace(strRowSearch, @"[^. 0-9]", ""));
                    }
                    catch
                    {
                        myImportRow.quantity = 0;
                    }
                    try
                    {
                        string strRowSearch = ScanPdfArea(page, myTemplateRow.price_x1, myTemplateRow.price_x2, myTemplateRow.price_y1 + (myTemplateRow.shift_detail_line * (pageLine - 1)), myTemplateRow.price_y2 + (myTemplateRow.shift_detail_line * (pageLine - 1)), true);
                        myImportRow.price = System.Convert.ToDecimal(System.Text.RegularExpressions.Regex.Replace(strRowSearch, @"[^. 0-9]", ""));
                    }
                    catch
                    {
                        myImportRow.price = 0;
                    }

                    dal.StoreImportResults(myImportRow);

                    pageLine += 1;
                    dataLine += 1;

                    // Reads the next line's part number after pageLine has advanced, which decides
                    // whether the loop continues.
                    strNext = ScanPdfArea(page, myTemplateRow.part_number_x1, myTemplateRow.part_number_x2, myTemplateRow.part_number_y1 + (myTemplateRow.shift_detail_line * (pageLine - 1)), myTemplateRow.part_number_y2 + (myTemplateRow.shift_detail_line * (pageLine - 1)), false);
                }

                pageNum += 1;
            }

            pdfdoc.Close();

            richTextBox1.Text += "Scan Complete. " + (pageNum - 1).ToString() + " pages imported. " + (dataLine - 1).ToString() + " order detail lines imported.";
            MessageBox.Show("Scan Complete. " + (pageNum - 1).ToString() + " pages imported. " + (dataLine - 1).ToString() + " order detail lines imported.", "Program Message");
        }

        /// <summary>
        /// Handles Old Mode: header fields are read once from the first page and kept for every
        /// page. On each page, one line is read at the template's unshifted positions, then further
        /// lines at shift_detail_line steps. _row numbers lines across the file, and _rownum
        /// restarts at 1 on each page.
        /// </summary>
        private void OldProcessButton_Click(object sender, EventArgs e)
        {
            // old using Spire version

            string strRowSearch;

            PdfDocument pdfdoc = new PdfDocument();
            pdfdoc.LoadFromFile(textBox1.Text);

            // The first page is fetched up front because the header fields below are read only
            // from it.
            PdfPageBase page = pdfdoc.Pages[0];

            // Here pageNum is the page count, while the other handlers use it to count processed
            // pages.
            int pageNum = pdfdoc.Pages.Count;

            float width = page.ActualSize.Width;
            float height = page.ActualSize.Height;

            int pageNumber = 1;
            int _row = 1;

            int currentIndex = listBox1.SelectedIndex;

            myTemplatesTable = dal.GetPDFTemplates(0);
            listBox1.DataSource = myTemplatesTable;
            listBox1.DisplayMember = "description";
            listBox1.ValueMember = "id";

            listBox1.SelectedIndex = currentIndex;

            myTemplateRow = myTemplatesTable[listBox1.SelectedIndex];

            myImportRow = myImportDataTable.Newpdf_importRow();
            myImportRow.cust_id = myTemplateRow.cust_id;
            myImportRow.user = myUserName;
            myImportRow.pdf_template_id = myTemplateRow.id;

            myImportRow.raw_text = ScanPdfArea(page, 0, (int)(width / 2.83465), 0, (int)(height / 2.83465), false);

            myImportRow.regex_text = Regex.Replace(myImportRow.raw_text, @"(\s+|@|&|'|\(|\)|<|>|#)", " ");

            // Replaces rather than appends, so the box starts with the first page's text.
            richTextBox1.Text = myImportRow.regex_text;

            myImportRow.reference = ScanPdfArea(page, myTemplateRow.reference_x1, myTemplateRow.reference_x2, myTemplateRow.reference_y1, myTemplateRow.reference_y2);

            try
            {
                strRowSearch = ScanPdfArea(page, myTemplateRow.document_date_x1, myTemplateRow.document_date_x2, myTemplateRow.document_date_y1, myTemplateRow.document_date_y2);
                strRowSearch = Regex.Replace(strRowSearch, @"[^0-9]", "/");
                myImportRow.document_date = System.Convert.ToDateTime(strRowSearch);
            }
            catch
            {
                myImportRow.document_date = DateTime.Today;
            }

            try
            {
                myImportRow.ship_date = System.Convert.ToDateTime(ScanPdfArea(page, myTemplateRow.ship_date_x1, myTemplateRow.ship_date_x2, myTemplateRow.ship_date_y1, myTemplateRow.ship_date_y2));
            }
            catch
            {
                myImportRow.ship_date = DateTime.Today.AddDays(14);
            }

            // this routine is a loop that gathers all the data lines and then
            // goes to the next page if available

            while (pageNumber <= pageNum)
            {
                // if the next page then update the raw_text field
                if (pageNumber > 1)
                {
                    // Sizes come from the page fetched at the end of the previous pass.
                    width = page.ActualSize.Width;
                    height = page.ActualSize.Height;

                    myImportRow.raw_text = ScanPdfArea(page, 0, (int)(width / 2.83465), 0, (int)(height / 2.83465), false);

                    myImportRow.regex_text = Regex.Replace(myImportRow.raw_text, @"(\s+|@|&|'|\(|\)|<|>|#)", " ");

                    // Appended with no separator, so the text of successive pages runs together.
                    richTextBox1.Text += myImportRow.regex_text;
                }

                // The first line of each page is read at the template positions without a shift;
                // its comment gets the same character cleanup as the page text, while later lines'
                // comments are stored as extracted.
                myImportRow.part_num = ScanPdfArea(page, myTemplateRow.part_number_x1, myTemplateRow.part_number_x2, myTemplateRow.part_number_y1, myTemplateRow.part_number_y2, false);
                myImportRow.comment = Regex.Replace(ScanPdfArea(page, myTemplateRow.comment_x1, myTemplateRow.comment_x2, myTemplateRow.comment_y1, myTemplateRow.comment_y2), @"(\s+|@|&|'|\(|\)|<|>|#)", " ");

                try
                {
                    // Text mode keeps line breaks, and this pattern has no space, so only digits
                    // and dots survive: "12 pcs" becomes "12".
                    strRowSearch = ScanPdfArea(page, myTemplateRow.quantity_x1, myTemplateRow.quantity_x2, myTemplateRow.quantity_y1, myTemplateRow.quantity_y2, false);
                    strRowSearch = Regex.Replace(strRowSearch, @"[^.0-9]", "");
                    myImportRow.quantity = (float)System.Convert.ToDouble(strRowSearch);
                }
                catch
                {
                    myImportRow.quantity = 0;
                }
                try
                {
                    strRowSearch = ScanPdfArea(page, myTemplateRow.price_x1, myTemplateRow.price_x2, myTemplateRow.price_y1, myTemplateRow.price_y2, false);
                    myImportRow.price = System.Convert.ToDecimal(System.Text.RegularExpressions.Regex.Replace(strRowSearch, @"[^. 0-9]", ""));
                }
                catch
                {
                    myImportRow.price = 0;
                }

                // The first line has already been read, so this counter moves to 2 before the
                // extra lines are checked.
                int _rownum = 1;

                myImportRow.line_num = _row;

                dal.StoreImportResults(myImportRow);

                //now check if there's multiple lines
                string strnext = ScanPdfArea(page, myTemplateRow.part_number_x1, myTemplateRow.part_number_x2, myTemplateRow.part_number_y1 + myTemplateRow.shift_detail_line, myTemplateRow.part_number_y2 + myTemplateRow.shift_detail_line, false);
                _rownum += 1;
                _row += 1;

                // Extra lines continue while the next part number area has text, the shift is
                // positive, fewer than 15 lines are taken on this page and the last stored
                // quantity is above zero; a line with a zero or unreadable quantity is stored and
                // then ends the page.
                while (strnext.Trim().Length > 0 && myTemplateRow.shift_detail_line > 0 && _rownum < 16 && myImportRow.quantity > 0)
                {
                    myImportRow.line_num = _row;

                    myImportRow.part_num = ScanPdfArea(page, myTemplateRow.part_number_x1, myTemplateRow.part_number_x2, myTemplateRow.part_number_y1 + (myTemplateRow.shift_detail_line * (_rownum - 1)), myTemplateRow.part_number_y2 + (myTemplateRow.shift_detail_line * (_rownum - 1)), false);
                    myImportRow.comment = ScanPdfArea(page, myTemplateRow.comment_x1, myTemplateRow.comment_x2, myTemplateRow.comment_y1 + (myTemplateRow.shift_detail_line * (_rownum - 1)), myTemplateRow.comment_y2 + (myTemplateRow.shift_detail_line * (_rownum - 1)), false);

                    try
                    {
                        strRowSearch = ScanPdfArea(page, myTemplateRow.quantity_x1, myTemplateRow.quantity_x2, myTemplateRow.quantity_y1 + (myTemplateRow.shift_detail_line * (_rownum - 1)), myTemplateRow.quantity_y2 + (myTemplateRow.shift_detail_line * (_rownum - 1)), false);
                        myImportRow.quantity = (float)System.Convert.ToDouble(System.Text.RegularExpressions.Regex.Replace(strRowSearch, @"[^. 0-9]", ""));
                    }
                    catch
                    {
                        myImportRow.quantity = 0;
                    }
                    try
                    {
                        strRowSearch = ScanPdfArea(page, myTemplateRow.price_x1, myTemplateRow.price_x2, myTemplateRow.price_y1 + (myTemplateRow.shift_detail_line * (_rownum - 1)), myTemplateRow.price_y2 + (myTemplateRow.shift_detail_line * (_rownum - 1)), false);
                        myImportRow.price = System.Convert.ToDecimal(System.Text.RegularExpressions.Regex.Replace(strRowSearch, @"[^. 0-9]", ""));
                    }
                    catch
                    {
                        myImportRow.price = 0;
                    }

                    dal.StoreImportResults(myImportRow);

                    _rownum += 1;
                    _row += 1;

                    strnext = ScanPdfArea(page, myTemplateRow.part_number_x1, myTemplateRow.part_number_x2, myTemplateRow.part_number_y1 + (myTemplateRow.shift_detail_line * (_rownum - 1)), myTemplateRow.part_number_y2 + (myTemplateRow.shift_detail_line * (_rownum - 1)), false);
                }

                // The file is loaded into the same document again before the next page is picked.
                // Pages is zero-based while pageNumber counts from 1, so Pages[pageNumber] is the
                // next page; on the last page nothing is fetched and the increment ends the loop.
                pdfdoc.LoadFromFile(textBox1.Text);

                if (pageNumber < pageNum)
                {
                    page = pdfdoc.Pages[pageNumber];
                }
                pageNumber += 1;
            }

            pdfdoc.Close();

            // _row starts at 1 and grows after each stored line, so one less is the count.
            MessageBox.Show("Scan Complete. " + (_row - 1).ToString() + " lines imported.");
        }

        /// <summary>
        /// Releases the designer components when disposing, then lets the base form release its own
        /// resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the path box, the list and the buttons; the Process button runs
        /// ProcessButton_Click, and By Quantity, Fixed Spacing and Old Mode each run their own
        /// handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.ChooseFile = new System.Windows.Forms.Button();
            this.Close = new System.Windows.Forms.Button();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.VarLHProcess = new System.Windows.Forms.Button();
            this.VarLHQuantityProcessButton = new System.Windows.Forms.Button();
            this.NewProcessButton = new System.Windows.Forms.Button();
            this.OldProcessButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.AllowDrop = true;
            this.textBox1.Location = new System.Drawing.Point(24, 18);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(568, 20);
            this.textBox1.TabIndex = 2;
            this.textBox1.Text = "Choose a PDF file";
            // 
            // ChooseFile
            // 
            this.ChooseFile.Location = new System.Drawing.Point(602, 17);
            this.ChooseFile.Name = "ChooseFile";
            this.ChooseFile.Size = new System.Drawing.Size(103, 23);
            this.ChooseFile.TabIndex = 3;
            this.ChooseFile.Text = "Choose File";
            this.ChooseFile.UseVisualStyleBackColor = true;
            this.ChooseFile.Click += new System.EventHandler(this.ChooseFile_Click);
            // 
            // Close
            // 
            this.Close.Location = new System.Drawing.Point(810, 17);
            this.Close.Name = "Close";
            this.Close.Size = new System.Drawing.Size(75, 23);
            this.Close.TabIndex = 4;
            this.Close.Text = "Close";
            this.Close.UseVisualStyleBackColor = true;
            this.Close.Click += new System.EventHandler(this.Close_Click);
            // 
            // richTextBox1
            // 
            this.richTextBox1.Location = new System.Drawing.Point(24, 51);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.richTextBox1.Size = new System.Drawing.Size(568, 643);
            this.richTextBox1.TabIndex = 5;
            this.richTextBox1.Text = "";
            // 
            // listBox1
            // 
            this.listBox1.FormattingEnabled = true;
            this.listBox1.Location = new System.Drawing.Point(602, 51);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(283, 641);
            this.listBox1.TabIndex = 14;
            this.listBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
            // 
            // VarLHProcess
            // 
            this.VarLHProcess.Location = new System.Drawing.Point(712, 17);
            this.VarLHProcess.Name = "VarLHProcess";
            this.VarLHProcess.Size = new System.Drawing.Size(92, 23);
            this.VarLHProcess.TabIndex = 15;
            this.VarLHProcess.Text = "Process";
            this.VarLHProcess.UseVisualStyleBackColor = true;
            this.VarLHProcess.Click += new System.EventHandler(this.ProcessButton_Click);
            // 
            // VarLHQuantityProcessButton
            // 
            this.VarLHQuantityProcessButton.Location = new System.Drawing.Point(602, 700);
            this.VarLHQuantityProcessButton.Name = "VarLHQuantityProcessButton";
            this.VarLHQuantityProcessButton.Size = new System.Drawing.Size(90, 23);
            this.VarLHQuantityProcessButton.TabIndex = 16;
            this.VarLHQuantityProcessButton.Text = "By Quantity";
            this.VarLHQuantityProcessButton.UseVisualStyleBackColor = true;
            this.VarLHQuantityProcessButton.Click += new System.EventHandler(this.VarLHQuantityProcessButton_Click);
            // 
            // NewProcessButton
            // 
            this.NewProcessButton.Location = new System.Drawing.Point(698, 700);
            this.NewProcessButton.Name = "NewProcessButton";
            this.NewProcessButton.Size = new System.Drawing.Size(90, 23);
            this.NewProcessButton.TabIndex = 17;
            this.NewProcessButton.Text = "Fixed Spacing";
            this.NewProcessButton.UseVisualStyleBackColor = true;
            this.NewProcessButton.Click += new System.EventHandler(this.NewProcessButton_Click);
            // 
            // OldProcessButton
            // 
            this.OldProcessButton.Location = new System.Drawing.Point(794, 700);
            this.OldProcessButton.Name = "OldProcessButton";
            this.OldProcessButton.Size = new System.Drawing.Size(91, 23);
            this.OldProcessButton.TabIndex = 18;
            this.OldProcessButton.Text = "Old Mode";
            this.OldProcessButton.UseVisualStyleBackColor = true;
            this.OldProcessButton.Click += new System.EventHandler(this.OldProcessButton_Click);
            // 
            // FormIceBlue
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(913, 735);
            this.Controls.Add(this.OldProcessButton);
            this.Controls.Add(this.NewProcessButton);
            this.Controls.Add(this.VarLHQuantityProcessButton);
            this.Controls.Add(this.VarLHProcess);
            this.Controls.Add(this.listBox1);
            this.Controls.Add(this.richTextBox1);
            this.Controls.Add(this.Close);
            this.Controls.Add(this.ChooseFile);
            this.Controls.Add(this.textBox1);
            this.Name = "FormIceBlue";
            this.Text = "LumberIQ - PDF Scanner - IceBlue  2023v1";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
