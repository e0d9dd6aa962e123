/*
 * Tests DataAccessLayer's two calls against a shared database. Each test adds its own templates
 * through TestDb and checks the DataAccessLayer results against what TestDb reads back. Because
 * the tests share the Nova database, they look only at the ids they created and never assume a
 * table is empty.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using PDF2SQL.DataAccess;
using Xunit;

namespace PDF2SQL.Tests
{
    public class DataAccessLayerTests
    {
        /// <summary>
        /// Fills every column, so the row has no DBNull values. The last test deliberately uses a
        /// row with nearly every column unset instead.
        /// </summary>
        static pdf_import.pdf_importRow NewImportRow(int templateId, string rawText)
        {
            var row = new pdf_import.pdf_importDataTable().Newpdf_importRow();
            row.pdf_template_id = templateId;
            row.cust_id = 42;
            row.raw_text = rawText;
            row.regex_text = rawText;
            row.reference = "PO-7";
            row.document_date = new DateTime(2024, 3, 12);
            row.ship_date = new DateTime(2024, 3, 26, 8, 30, 0);
            row.line_num = 1;
            row.part_num = "AB-100";
            row.quantity = 2.5f;
            row.price = 12.34m;
            row.comment = "oak";
            row.user = "tester";
            return row;
        }

        [Fact]
        public void AnyOtherDataSourceHasNoConnection()
        {
            // The test expects this data source to give no connection. Reading templates must
            // throw an InvalidOperationException or a subtype, while storing must return 0 rather
            // than throw.
            var dal = new DataAccessLayer("elsewhere");

            Assert.ThrowsAny<InvalidOperationException>(() => dal.GetPDFTemplates(0));
            Assert.Equal(0, dal.StoreImportResults(NewImportRow(1, "text")));
        }

        [Fact]
        public void GetPDFTemplatesGivesAllForZeroOneForItsIdNoneForAnUnknownId()
        {
            int first = TestDb.AddTemplate("Nova", "dal first", 0);
            int second = TestDb.AddTemplate("Nova", "dal second", 0, ("price_", 1, 2, 3, 4));
            // The tests name the same database as "Nova", "NOVA" and "nova", so these asserts also
            // expect the name to match regardless of case.
            var dal = new DataAccessLayer("NOVA");

            var all = dal.GetPDFTemplates(0);
            var one = dal.GetPDFTemplates(second);

            // Templates from other tests sit in the same table, so only ids from first on are
            // compared. The assert also expects ascending id order.
            Assert.Equal(new[] { first, second }, all.Select(t => t.id).Where(id => id >= first));
            using (var connection = TestDb.Open("Nova"))
            {
                // The count must equal the table's full row count, which confirms that id 0 means
                // every template.
                Assert.Equal(new SqlCommand("SELECT COUNT(*) FROM pdf_template", connection).ExecuteScalar(), all.Rows.Count);
            }
            Assert.Equal("dal second", one.Single().description);
            Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { one[0].price_x1, one[0].price_x2, one[0].price_y1, one[0].price_y2 });
            // An id 1000 past the newest one must give an empty table, not an error.
            Assert.Empty(dal.GetPDFTemplates(second + 1000));
        }

        [Fact]
        public void StoreImportResultsSavesEachLineAndGivesItsNewId()
        {
            int template = TestDb.AddTemplate("Nova", "dal store", 0);
            var dal = new DataAccessLayer("nova");
            // At 9004 characters the text is longer than a sized nvarchar parameter allows (4000),
            // so SqlClient sends it as a max-length value. The assert at 689 expects it to come
            // back whole.
            string longText = new string('x', 9000) + " end";

            int firstId = dal.StoreImportResults(NewImportRow(template, longText));
            int secondId = dal.StoreImportResults(NewImportRow(template, "short"));

            // Ids must be positive and rise from one call to the next, so each call returns the id
            // of its own new line.
            Assert.True(firstId > 0 && secondId > firstId);
            var stored = TestDb.Imports("Nova", template);
            Assert.Equal(new[] { firstId, secondId }, stored.Select(r => Convert.ToInt32(r["id"])));
            Assert.Equal(longText, stored[0]["raw_text"]);
            Assert.Equal(new DateTime(2024, 3, 12), stored[0]["document_date"]);
            Assert.Equal(new DateTime(2024, 3, 26, 8, 30, 0), stored[0]["ship_date"]);
            Assert.Equal(2.5, Convert.ToDouble(stored[0]["quantity"]));
            Assert.Equal(12.34m, stored[0]["price"]);
            Assert.Equal("tester", stored[0]["user"]);
            Assert.Equal("AB-100", stored[1]["part_num"]);
        }

        [Fact]
        public void StoreImportResultsGivesZeroWhenTheLineIsNotSaved()
        {
            int template = TestDb.AddTemplate("Nova", "dal unsaved", 0);
            // Only the template id is set; every other column stays DBNull. The test expects 0 and
            // no stored line for that template.
            var row = new pdf_import.pdf_importDataTable().Newpdf_importRow();
            row.pdf_template_id = template;

            Assert.Equal(0, new DataAccessLayer("nova").StoreImportResults(row));
            Assert.Empty(TestDb.Imports("Nova", template));
        }
    }
}
