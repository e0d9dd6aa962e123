/*
 * Describes the in-memory shape of one import line and lets callers fill it by name. The table
 * constructor adds the columns by type group. NewRowFromBuilder and GetRowType make every row the
 * table creates a pdf_importRow. Each row property reads or writes its column by name, with a
 * cast. A caller gets a row from Newpdf_importRow, sets its properties and passes the row on; the
 * row is never added to the table's Rows here.
 */
using System;
using System.Data;

namespace PDF2SQL.DataAccess
{
    /// <summary>
    /// Typed DataSet for one imported order detail line, as SP_PDF_SaveImport stores it.
    /// </summary>
    public partial class pdf_import : DataSet
    {
        public partial class pdf_importDataTable : TypedTableBase<pdf_importRow>
        {
            public pdf_importDataTable()
            {
                this.TableName = "pdf_import";
                // Columns.Add appends, so the order of these loops fixes the column positions: the
                // three int columns come first, at positions 0 to 2.
                foreach (string name in new string[] { "pdf_template_id", "cust_id", "line_num" })
                {
                    this.Columns.Add(name, typeof(int));
                }
                foreach (string name in new string[] { "raw_text", "regex_text", "reference", "part_num", "comment", "user" })
                {
                    this.Columns.Add(name, typeof(string));
                }
                this.Columns.Add("document_date", typeof(DateTime));
                this.Columns.Add("ship_date", typeof(DateTime));
                // C# float is System.Single, the same type the quantity property unboxes to. A
                // column of double would make that cast throw.
                this.Columns.Add("quantity", typeof(float));
                this.Columns.Add("price", typeof(decimal));
            }

            public pdf_importRow Newpdf_importRow()
            {
                // NewRow builds the row through NewRowFromBuilder, which is why this cast holds.
                // The row comes back detached: it stays out of Rows until someone calls Rows.Add.
                return (pdf_importRow)this.NewRow();
            }

            /// <summary>
            /// Without this override NewRow would build a plain DataRow, and the cast in
            /// Newpdf_importRow would throw InvalidCastException.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new pdf_importRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(pdf_importRow);
            }
        }

        public partial class pdf_importRow : DataRow
        {
            internal pdf_importRow(DataRowBuilder rb) : base(rb)
            {
            }

            /// <summary>
            /// The getters unbox directly. A column never set still holds DBNull, so reading it
            /// throws InvalidCastException instead of returning a default.
            /// </summary>
            public int pdf_template_id { get { return (int)this["pdf_template_id"]; } set { this["pdf_template_id"] = value; } }
            public int cust_id { get { return (int)this["cust_id"]; } set { this["cust_id"] = value; } }
            public int line_num { get { return (int)this["line_num"]; } set { this["line_num"] = value; } }
            public string raw_text { get { return (string)this["raw_text"]; } set { this["raw_text"] = value; } }
            public string regex_text { get { return (string)this["regex_text"]; } set { this["regex_text"] = value; } }
            public string reference { get { return (string)this["reference"]; } set { this["reference"] = value; } }
            public string part_num { get { return (string)this["part_num"]; } set { this["part_num"] = value; } }
            public string comment { get { return (string)this["comment"]; } set { this["comment"] = value; } }
            public string user { get { return (string)this["user"]; } set { this["user"] = value; } }
            public DateTime document_date { get { return (DateTime)this["document_date"]; } set { this["document_date"] = value; } }
            public DateTime ship_date { get { return (DateTime)this["ship_date"]; } set { this["ship_date"] = value; } }
            public float quantity { get { return (float)this["quantity"]; } set { this["quantity"] = value; } }
            public decimal price { get { return (decimal)this["price"]; } set { this["price"] = value; } }
        }
    }
}
