/*
 * Describes the read-only shape of a stored template row. The constructor builds id, cust_id and
 * description. It then adds four int edge columns for each of the seven area prefixes, and ends
 * with shift_detail_line. The typed row offers only getters, so rows must come already filled from
 * outside this class. The indexer and NewRowFromBuilder make sure every row reached through the
 * table is a pdf_templateRow.
 */
using System;
using System.Data;

namespace PDF2SQL.DataAccess
{
    /// <summary>
    /// Typed DataSet for the stored PDF templates: the millimetre areas of each field, as
    /// SP_PDF_GetTemplate returns them.
    /// </summary>
    public partial class pdf_template : DataSet
    {
        public partial class pdf_templateDataTable : TypedTableBase<pdf_templateRow>
        {
            /// <summary>
            /// Each prefix ends in an underscore, so prefix plus edge gives names such as
            /// "price_x1". A prefix added here also needs four matching getters in pdf_templateRow.
            /// </summary>
            static readonly string[] areaFields = { "reference_", "document_date_", "ship_date_", "price_", "part_number_", "comment_", "quantity_" };

            public pdf_templateDataTable()
            {
                this.TableName = "pdf_template";
                this.Columns.Add("id", typeof(int));
                this.Columns.Add("cust_id", typeof(int));
                this.Columns.Add("description", typeof(string));
                foreach (string field in areaFields)
                {
                    // The edges go in the order x1, x2, y1, y2, then the next prefix starts. For
                    // example, the reference_ columns take positions 3 to 6 and the quantity_
                    // columns 27 to 30. With shift_detail_line at 31 the table holds 32 columns in
                    // all.
                    foreach (string edge in new string[] { "x1", "x2", "y1", "y2" })
                    {
                        this.Columns.Add(field + edge, typeof(int));
                    }
                }
                this.Columns.Add("shift_detail_line", typeof(int));
            }

            /// <summary>
            /// This indexes by position in Rows, not by id. A position past the end throws
            /// IndexOutOfRangeException, as DataRowCollection does.
            /// </summary>
            public pdf_templateRow this[int index]
            {
                get { return (pdf_templateRow)this.Rows[index]; }
            }

            /// <summary>
            /// Rows added through the table, by a fill as much as by NewRow, are built here. That
            /// is why the cast in the indexer above holds.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new pdf_templateRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(pdf_templateRow);
            }
        }

        public partial class pdf_templateRow : DataRow
        {
            internal pdf_templateRow(DataRowBuilder rb) : base(rb)
            {
            }

            /// <summary>
            /// Every getter unboxes to int or string. A NULL from the database arrives as DBNull
            /// and throws InvalidCastException when read. The row has no setters, so its values
            /// change only through the DataRow indexer.
            /// </summary>
            public int id { get { return (int)this["id"]; } }
            public int cust_id { get { return (int)this["cust_id"]; } }
            public string description { get { return (string)this["description"]; } }
            public int reference_x1 { get { return (int)this["reference_x1"]; } }
            public int reference_x2 { get { return (int)this["reference_x2"]; } }
            public int reference_y1 { get { return (int)this["reference_y1"]; } }
            public int reference_y2 { get { return (int)this["reference_y2"]; } }
            public int document_date_x1 { get { return (int)this["document_date_x1"]; } }
            public int document_date_x2 { get { return (int)this["document_date_x2"]; } }
            public int document_date_y1 { get { return (int)this["document_date_y1"]; } }
            public int document_date_y2 { get { return (int)this["document_date_y2"]; } }
            public int ship_date_x1 { get { return (int)this["ship_date_x1"]; } }
            public int ship_date_x2 { get { return (int)this["ship_date_x2"]; } }
            public int ship_date_y1 { get { return (int)this["ship_date_y1"]; } }
            public int ship_date_y2 { get { return (int)this["ship_date_y2"]; } }
            public int price_x1 { get { return (int)this["price_x1"]; } }
            public int price_x2 { get { return (int)this["price_x2"]; } }
            public int price_y1 { get { return (int)this["price_y1"]; } }
            public int price_y2 { get { return (int)this["price_y2"]; } }
            public int part_number_x1 { get { return (int)this["part_number_x1"]; } }
            public int part_number_x2 { get { return (int)this["part_number_x2"]; } }
            public int part_number_y1 { get { return (int)this["part_number_y1"]; } }
            public int part_number_y2 { get { return (int)this["part_number_y2"]; } }
            public int comment_x1 { get { return (int)this["comment_x1"]; } }
            public int comment_x2 { get { return (int)this["comment_x2"]; } }
            public int comment_y1 { get { return (int)this["comment_y1"]; } }
            public int comment_y2 { get { return (int)this["comment_y2"]; } }
            public int quantity_x1 { get { return (int)this["quantity_x1"]; } }
            public int quantity_x2 { get { return (int)this["quantity_x2"]; } }
            public int quantity_y1 { get { return (int)this["quantity_y1"]; } }
            public int quantity_y2 { get { return (int)this["quantity_y2"]; } }
            /// <summary>
            /// Unlike the area columns, this one is a single value that no prefix loop creates.
            /// </summary>
            public int shift_detail_line { get { return (int)this["shift_detail_line"]; } }
        }
    }
}
