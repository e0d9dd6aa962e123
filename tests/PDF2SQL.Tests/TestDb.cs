/*
 * Test helper that inserts `pdf_template` rows and reads `pdf_import` rows back for a template,
 * each call opening its own connection. `AddTemplate` fills a column-to-value dictionary, builds a
 * parameterized INSERT from its keys and then reads the highest id. Tests run one after another,
 * so no other insert comes between these two steps.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PDF2SQL.Tests
{
    /// <summary>Adds templates and reads stored rows back, as a user does with plain SQL.</summary>
    static class TestDb
    {
        /// <summary>
        /// Each name prefixes four columns (x1, x2, y1, y2), so these seven names give 28 area
        /// columns.
        /// </summary>
        static readonly string[] AreaFields = { "reference_", "document_date_", "ship_date_", "price_", "part_number_", "comment_", "quantity_" };

        public static SqlConnection Open(string database)
        {
            // The setting name is `database` plus "ConnectionString", so "Foo" reads
            // "FooConnectionString"; the caller must dispose the open connection.
            var connection = new SqlConnection(ConfigurationManager.ConnectionStrings[database + "ConnectionString"].ConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>Areas not named stay 0; returns the new template's id.</summary>
        public static int AddTemplate(string database, string description, int shiftDetailLine, params (string field, int x1, int x2, int y1, int y2)[] areas)
        {
            var values = new Dictionary<string, object> { ["cust_id"] = 42, ["description"] = description, ["shift_detail_line"] = shiftDetailLine };
            foreach (string field in AreaFields)
            {
                // An unnamed field yields the default tuple, so all four coordinates are stored as
                // 0; if a name is given twice, the first entry wins.
                var area = areas.FirstOrDefault(a => a.field == field);
                values[field + "x1"] = area.x1;
                values[field + "x2"] = area.x2;
                values[field + "y1"] = area.y1;
                values[field + "y2"] = area.y2;
            }
            using (var connection = Open(database))
            {
                // Columns and parameter names come from the same keys in the same order, so each
                // column pairs with its @-named value.
                var insert = new SqlCommand("INSERT INTO pdf_template (" + string.Join(", ", values.Keys) + ") VALUES (@" + string.Join(", @", values.Keys) + ")", connection);
                foreach (var value in values)
                {
                    insert.Parameters.AddWithValue("@" + value.Key, value.Value);
                }
                insert.ExecuteNonQuery();
                // MAX(id) equals the new row's id only when no other insert happened after this
                // one.
                return (int)new SqlCommand("SELECT MAX(id) FROM pdf_template", connection).ExecuteScalar();
            }
        }

        /// <summary>The stored import lines of one template, in the order they were saved.</summary>
        public static List<DataRow> Imports(string database, int templateId)
        {
            var table = new DataTable();
            using (var connection = Open(database))
            {
                var select = new SqlCommand("SELECT * FROM pdf_import WHERE pdf_template_id = @id ORDER BY id", connection);
                select.Parameters.AddWithValue("@id", templateId);
                new SqlDataAdapter(select).Fill(table);
            }
            // Returns an empty list when the template has no stored imports.
            return table.Rows.Cast<DataRow>().ToList();
        }
    }
}
