/*
 * Picks a SQL Server connection string by data source name and runs two stored procedures over one
 * shared connection. One procedure fills a typed template table for a given id. The other saves
 * one import row and returns the id that the procedure reports. Each public call opens the
 * connection through OpenConnection and closes it before returning, so callers never handle the
 * connection themselves.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using static PDF2SQL.DataAccess.pdf_import;
using static PDF2SQL.DataAccess.pdf_template;
using System.Data.Sql;

public class DataAccessLayer
{
    SqlConnection DbConnection;
    string MyConnectionString;
    /// <summary>
    /// The name is matched without regard to case, so "Nova" and "NOVA" both select the Nova
    /// string. Any other name leaves MyConnectionString unset.
    /// </summary>
    public DataAccessLayer(string dataSource)
    {
        if (dataSource.ToLower() == "nova")
        {
            this.MyConnectionString = ConfigurationManager.ConnectionStrings["NovaConnectionString"].ConnectionString;
        }
        if (dataSource.ToLower() == "trailerdecking")
        {
            this.MyConnectionString = ConfigurationManager.ConnectionStrings["TrailerDeckingConnectionString"].ConnectionString;
        }


    }
    //Provides the connection to SQL Server
    private void OpenConnection()
    {
        //If the connection doesn't exist, make a new one.
        if (this.DbConnection == null)
        {
            this.DbConnection = new SqlConnection(this.MyConnectionString);
        }
        else
        {
        }
        //Open the connection if it isn't allready open.
        switch (this.DbConnection.State)
        {
            case ConnectionState.Open:
                break;
            // A broken connection has to be closed before Open is called again, because Open
            // throws on a connection that is not closed.
            case ConnectionState.Broken:
                this.DbConnection.Close();
                this.DbConnection.Open();
                break;
            case ConnectionState.Closed:
                this.DbConnection.Open();
                break;
            // Connecting, Executing and Fetching states end up here.
            default:
                //This should never happen.
                throw new Exception("Unhandled connection state of " + this.DbConnection.State.ToString());
        }
    }

    /// <summary>
    /// Assumes OpenConnection has already created DbConnection.
    /// </summary>
    public void CloseConnection()
    {
        if (this.DbConnection.State != ConnectionState.Closed)
        {
            this.DbConnection.Close();
        }
    }
    public pdf_templateDataTable GetPDFTemplates(int template_id)
    {
        pdf_templateDataTable myDataTable = new pdf_templateDataTable();
        this.OpenConnection();
        SqlCommand cmd = new SqlCommand("SP_PDF_GetTemplate", this.DbConnection);
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.Parameters.Add("@id", SqlDbType.Int).Value = template_id;
        SqlDataAdapter da = new SqlDataAdapter(cmd);
        // The adapter leaves an already-open connection open, so the explicit CloseConnection
        // after it is what actually closes it.
        da.Fill(myDataTable);
        this.CloseConnection();
        cmd.Dispose();
        return myDataTable;
    }

    public int StoreImportResults(pdf_importRow myRow)
    {
        SqlCommand cmd = null;
        try
        {
            this.OpenConnection();
            cmd = new SqlCommand("SP_PDF_SaveImport", this.DbConnection);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@pdf_template_id", SqlDbType.Int).Value = myRow.pdf_template_id;
            cmd.Parameters.Add("@cust_id", SqlDbType.Int).Value = myRow.cust_id;
            cmd.Parameters.Add("@raw_text", SqlDbType.VarChar).Value = myRow.raw_text;
            cmd.Parameters.Add("@regex_text", SqlDbType.VarChar).Value = myRow.regex_text;
            cmd.Parameters.Add("@reference", SqlDbType.VarChar).Value = myRow.reference;
            cmd.Parameters.Add("@document_date", SqlDbType.DateTime).Value = myRow.document_date;
            cmd.Parameters.Add("@ship_date", SqlDbType.DateTime).Value = myRow.ship_date;
            cmd.Parameters.Add("@line_num", SqlDbType.Int).Value = myRow.line_num;
            cmd.Parameters.Add("@part_num", SqlDbType.VarChar).Value = myRow.part_num;
            cmd.Parameters.Add("@quantity", SqlDbType.Real).Value = myRow.quantity;
            cmd.Parameters.Add("@price", SqlDbType.Money).Value = myRow.price;
            cmd.Parameters.Add("@comment", SqlDbType.VarChar).Value = myRow.comment;
            cmd.Parameters.Add("@username", SqlDbType.VarChar).Value = myRow.user;
            // The saved id comes back through the procedure's RETURN value, not a result set, so
            // the result of ExecuteScalar is discarded.
            SqlParameter rtnParm = new SqlParameter("@id", SqlDbType.Int);
            rtnParm.Direction = ParameterDirection.ReturnValue;
            rtnParm.IsNullable = true;
            cmd.Parameters.Add(rtnParm);
            cmd.ExecuteScalar();
            this.CloseConnection();
            cmd.Dispose();
            return (int)rtnParm.Value;
        }
        catch
        {
            this.DbConnection?.Close();
            cmd?.Dispose();
            return 0;
        }

    }
}
