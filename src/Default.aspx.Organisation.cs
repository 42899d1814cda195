/*
 * Reacts to a new organisation choice by reading the login9 row whose text equals the session's
 * usverr value, then a second login9 row linked to it, then the organisation's number from rekv,
 * and keeps the results in session state. The viv flag read from login9 decides whether the three
 * SqlDataSource controls get organisation-wide queries or queries limited to documents that name
 * the user in pop1 to pop5. DropDownList3 then picks one of four status filters for those queries.
 * All three lookups share one connection and run in sequence, each reader closed before the next
 * opens, and the grids are rebound only after the connection has been disposed.
 */
using Microsoft.VisualBasic;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public partial class _Default : Page, IRequiresSessionState
{

    /// <summary>
    /// Handles a change of organisation: resolves the user's access and the organisation's number,
    /// stores them in the session, then rebinds the three document grids. Grids bind only after the
    /// connection is disposed, so every session value they use must be set before then.
    /// </summary>
    protected void DropDownList2_SelectedIndexChanged(
    object sender, EventArgs e)
    {
        // These four session values are reset on every organisation change, before any query runs,
        // so none of them carries a value over from the previous selection.
        Session["pepe"] = 0;
        Session["serr"] = "";
        Session["sese"] = "";
        Session["dese"] = 1;

        // departmentKey starts as "не задан" so the second lookup still runs with a key when the
        // first query finds no row for the user.
        string departmentKey = "не задан";
        bool byExecutors = true;

        //присваиваем номер организации
        // A fallback of 1 goes into the session first, so the org filter still has a value when
        // rekv has no row for the selected name.
        Session["baas"] = 1m;
        // The connection string is looked up by name through GetConnectionStringByName; creating
        // the connection before the try lets the finally block dispose it however the queries end.
        SqlConnection cnn1 = new SqlConnection(
    GetConnectionStringByName("DefaultConnection"));
        try
        {
            SqlCommand cmd = new SqlCommand("SELECT parent, viv " +
            "FROM login9 where text = @text;", cnn1);
            // Convert.ToString turns a missing usverr session entry into an empty string, so the
            // query then looks for a login9 row with empty text instead of throwing.
            cmd.Parameters.AddWithValue("@text", Convert.ToString(Session["usverr"]));
            cnn1.Open();
            SqlDataReader reader = cmd.ExecuteReader();
            // With no rows, byExecutors keeps its initial true, so the grids further down use the
            // executor-restricted queries.
            if (reader.HasRows)
            {
                // If several login9 rows share the same text, each pass overwrites the session
                // values and the locals, so the last row read wins.
                while (reader.Read())
                {
                    // Console output goes to the host process console, not into the page response.
                    // GetString and GetBoolean throw on a NULL column; the finally block still
                    // disposes the connection, but the grids are then not rebound.
                    Console.WriteLine(reader.GetString(0) + "\t" + reader.GetBoolean(1));
                    // aab gets the parent value, the same one carried into departmentKey for the
                    // second lookup.
                    Session["aab"] = reader.GetString(0);
                    departmentKey = reader.GetString(0);
                    // byExecutors picks the query family below: false lists every document of the
                    // organisation, true only those where the user appears in pop1..pop5.
                    byExecutors = reader.GetBoolean(1);
                    // The same flag is also stored in the session under vivas, where it stays
                    // after this request ends.
                    Session["vivas"] = reader.GetBoolean(1);
                }
            }
            else
            {
                Console.WriteLine("No rows found.");
            }
            // Each reader is closed before the next ExecuteReader because a SqlConnection without
            // multiple active result sets allows only one open reader at a time.
            reader.Close();

            // The second lookup finds the login9 row whose [key] equals the parent value read
            // above and whose own parent is the literal '0_', and its text becomes aad. Example: a
            // user whose parent is "7_" leads to the row with [key] = "7_" and parent = "0_".
            cmd = new SqlCommand("SELECT text, parent " +
            "FROM login9 where [key] = @key and parent = '0_' ;", cnn1);
            cmd.Parameters.AddWithValue("@key", departmentKey);
            reader = cmd.ExecuteReader();
            if (reader.HasRows)
            {
                while (reader.Read())
                {
                    Console.WriteLine(reader.GetString(0) + "\t" + reader.GetString(1));
                    Session["aad"] = reader.GetString(0);
                }
            }
            else
            {
                // With no match, aad is not written here, so it keeps whatever value an earlier
                // request left in the session.
                Console.WriteLine("No rows found.");
            }
            reader.Close();

            cmd = new SqlCommand("SELECT nn " +
            "FROM rekv where naim=@naim;", cnn1);
            // The match uses the dropdown's SelectedValue, not its displayed text.
            cmd.Parameters.AddWithValue("@naim", DropDownList2.SelectedValue);
            reader = cmd.ExecuteReader();
            if (reader.HasRows)
            {
                while (reader.Read())
                {
                    Console.WriteLine(reader.GetDecimal(0));
                    // GetDecimal requires nn to be a decimal column; a match replaces the 1m
                    // fallback, and with several matches the last one read stays.
                    Session["baas"] = reader.GetDecimal(0);
                }
            }
            else
            {
                Console.WriteLine("No rows found.");
            }
            reader.Close();
            // The connection can close here because everything below only assigns SQL text; no
            // document query runs until DataBind after the finally block.
            cnn1.Close();
            // The four status checks are separate ifs on exact strings. A value matching none of
            // them leaves every SelectCommand as it already was, and the grids rebind with that
            // earlier text.
            if (DropDownList3.SelectedValue == "Все")
            {
                //если не по исполнителям
                if (byExecutors == false)
                {
                    // Style 104 formats the dates as dd.mm.yyyy. nmestonah is converted to the
                    // numeric nmm column only when ISNUMERIC accepts it and it holds nothing but
                    // digits, signs and spaces; otherwise the empty string converts to 0. Example:
                    // "4521" gives 4521 and "12/A" gives 0. Taking at most 18 characters keeps an
                    // all-digit value below 10^18, inside the bigint range.
                    SqlDataSource1.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, " +
    "CONVERT(VarChar(50), dkk0, 104) AS dkk, " +
    "CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 " +
    "AND nmestonah NOT LIKE '%[^-+ 0-9]%' " +
    "then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm " +
    "FROM [vx] WHERE [org]= @bassa ORDER BY nom DESC";

                    // SqlDataSource2 and SqlDataSource3 read the [is] and [vnu] tables the same
                    // way, but format dsk0 instead of dkk0 and sort by nomis rather than nom.
                    SqlDataSource2.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, " +
    "CONVERT(VarChar(50), dsk0, 104) AS dsk, " +
    "CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 " +
    "AND nmestonah NOT LIKE '%[^-+ 0-9]%' " +
    "then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm " +
    "FROM [is] WHERE [org]= @bassa ORDER BY nomis DESC";

                    SqlDataSource3.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, " +
    "CONVERT(VarChar(50), dsk0, 104) AS dsk, " +
    "CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 " +
    "AND nmestonah NOT LIKE '%[^-+ 0-9]%' " +
    "then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm " +
    "FROM [vnu] WHERE [org]= @bassa ORDER BY nomis DESC";

                }
                //если по исполнителям
                else
                {
                    // The executor variant adds ten comparisons: a row is kept when any of pop1 to
                    // pop5 equals either @uusa or @adda. These parameters, like @bassa, are not
                    // set in this method and must be supplied when the data source runs the query.
                    SqlDataSource1.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, " +
    "CONVERT(VarChar(50), dkk0, 104) AS dkk, " +
    "CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' " +
    "then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm " +
    "FROM [vx] WHERE [org]= @bassa " +
    "and ([pop1]= @uusa or [pop2]= @uusa or [pop3]= @uusa or [pop4]= @uusa or [pop5]= @uusa " +
    "or [pop1]= @adda or [pop2]= @adda or [pop3]= @adda or [pop4]= @adda or [pop5]= @adda) " +
    "ORDER BY nom DESC";

                    SqlDataSource2.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, " +
    "CONVERT(VarChar(50), dsk0, 104) AS dsk, " +
    "CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' " +
    "then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm " +
    "FROM [is] WHERE [org]= @bassa " +
    "and ([pop1]= @uusa or [pop2]= @uusa or [pop3]= @uusa or [pop4]= @uusa or [pop5]= @uusa " +
    "or [pop1]= @adda or [pop2]= @adda or [pop3]= @adda or [pop4]= @adda or [pop5]= @adda) " +
    "ORDER BY nomis DESC";

                    SqlDataSource3.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, " +
    "CONVERT(VarChar(50), dsk0, 104) AS dsk, " +
    "CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' " +
    "then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm " +
    "FROM [vnu] WHERE [org]= @bassa " +
    "and ([pop1]= @uusa or [pop2]= @uusa or [pop3]= @uusa or [pop4]= @uusa or [pop5]= @uusa " +
    "or [pop1]= @adda or [pop2]= @adda or [pop3]= @adda or [pop4]= @adda or [pop5]= @adda) " +
    "ORDER BY nomis DESC";

                }
            }
            // Unexecuted rows are those whose completion column holds an empty string: dsnk0 for
            // [vx], and datisp0 for [is] and [vnu]. A NULL there matches neither this test nor the
            // <>'' test under "Исполненные", so such rows appear in neither of those two views.
            if (DropDownList3.SelectedValue == "Не исполненные")
            {
                //если не по исполнителям
                if (byExecutors == false)
                {
                    SqlDataSource1.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, " +
    "CONVERT(VarChar(50), dkk0, 104) AS dkk, " +
    "CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 " +
    "AND nmestonah NOT LIKE '%[^-+ 0-9]%' " +
    "then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm " +
    "FROM [vx] WHERE [dsnk0]='' and [org]= @bassa ORDER BY nom DESC";

                    SqlDataSource2.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, " +
    "CONVERT(VarChar(50), dsk0, 104) AS dsk, " +
    "CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 " +
    "AND nmestonah NOT LIKE '%[^-+ 0-9]%' " +
    "then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm " +
    "FROM [is] WHERE [datisp0]='' and [org]= @bassa ORDER BY nomis DESC";

                    SqlDataSource3.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, " +
    "CONVERT(VarChar(50), dsk0, 104) AS dsk, " +
    "CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 " +
    "AND nmestonah NOT LIKE '%[^-+ 0-9]%' " +
    "then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm " +
    "FROM [vnu] WHERE [datisp0]='' and [org]= @bassa ORDER BY nomis DESC";
                }
                //если по исполнителям
                else
                {
                    SqlDataSource1.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, " +
    "CONVERT(VarChar(50), dkk0, 104) AS dkk, " +
    "CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' " +
    "then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm " +
    "FROM [vx] WHERE [dsnk0]='' and [org]= @bassa " +
    "and ([pop1]= @uusa or [pop2]= @uusa or [pop3]= @uusa or [pop4]= @uusa or [pop5]= @uusa " +
    "or [pop1]= @adda or [pop2]= @adda or [pop3]= @adda or [pop4]= @adda or [pop5]= @adda) " +
    "ORDER BY nom DESC";

                    SqlDataSource2.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, " +
    "CONVERT(VarChar(50), dsk0, 104) AS dsk, " +
    "CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' " +
    "then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm " +
    "FROM [is] WHERE [datisp0]='' and [org]= @bassa " +
    "and ([pop1]= @uusa or [pop2]= @uusa or [pop3]= @uusa or [pop4]= @uusa or [pop5]= @uusa " +
    "or [pop1]= @adda or [pop2]= @adda or [pop3]= @adda or [pop4]= @adda or [pop5]= @adda) " +
    "ORDER BY nomis DESC";

                    SqlDataSource3.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, " +
    "CONVERT(VarChar(50), dsk0, 104) AS dsk, " +
    "CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' " +
    "then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm " +
    "FROM [vnu] WHERE [datisp0]='' and [org]= @bassa " +
    "and ([pop1]= @uusa or [pop2]= @uusa or [pop3]= @uusa or [pop4]= @uusa or [pop5]= @uusa " +
    "or [pop1]= @adda or [pop2]= @adda or [pop3]= @adda or [pop4]= @adda or [pop5]= @adda) " +
    "ORDER BY nomis DESC";

                }
            }
            // Documents under control are picked by a flag equal to 1, named ktr in [vx] and kon
            // in the other two tables.
            if (DropDownList3.SelectedValue == "На контроле")
            {
                //если не по исполнителям
                if (byExecutors == false)
                {
                    SqlDataSource1.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, " +
    "CONVERT(VarChar(50), dkk0, 104) AS dkk, " +
    "CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' " +
    "then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm " +
    "FROM [vx] WHERE [ktr]=1 and [org]= @bassa ORDER BY nom DESC";

                    SqlDataSource2.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, " +
    "CONVERT(VarChar(50), dsk0, 104) AS dsk, " +
    "CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' " +
    "then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm " +
    "FROM [is] WHERE [kon]=1 and [org]= @bassa ORDER BY nomis DESC";

                    SqlDataSource3.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, " +
    "CONVERT(VarChar(50), dsk0, 104) AS dsk, " +
    "CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' " +
    "then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm " +
    "FROM [vnu] WHERE [kon]=1 and [org]= @bassa ORDER BY nomis DESC";
                }
                //если по исполнителям
                else
                {
                    SqlDataSource1.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, " +
    "CONVERT(VarChar(50), dkk0, 104) AS dkk, " +
    "CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' " +
    "then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm " +
    "FROM [vx] WHERE [ktr]=1 and [org]= @bassa " +
    "and ([pop1]= @uusa or [pop2]= @uusa or [pop3]= @uusa or [pop4]= @uusa or [pop5]= @uusa " +
    "or [pop1]= @adda or [pop2]= @adda or [pop3]= @adda or [pop4]= @adda or [pop5]= @adda) " +
    "ORDER BY nom DESC";

                    SqlDataSource2.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, " +
    "CONVERT(VarChar(50), dsk0, 104) AS dsk, " +
    "CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' " +
    "then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm " +
    "FROM [is] WHERE [kon]=1 and [org]= @bassa " +
    "and ([pop1]= @uusa or [pop2]= @uusa or [pop3]= @uusa or [pop4]= @uusa or [pop5]= @uusa " +
    "or [pop1]= @adda or [pop2]= @adda or [pop3]= @adda or [pop4]= @adda or [pop5]= @adda) " +
    "ORDER BY nomis DESC";

                    SqlDataSource3.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, " +
    "CONVERT(VarChar(50), dsk0, 104) AS dsk, " +
    "CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' " +
    "then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm " +
    "FROM [vnu] WHERE [kon]=1 and [org]= @bassa " +
    "and ([pop1]= @uusa or [pop2]= @uusa or [pop3]= @uusa or [pop4]= @uusa or [pop5]= @uusa " +
    "or [pop1]= @adda or [pop2]= @adda or [pop3]= @adda or [pop4]= @adda or [pop5]= @adda) " +
    "ORDER BY nomis DESC";
                }
            }
            // Executed documents are the complement of the empty-string test above, using the same
            // column for each table.
            if (DropDownList3.SelectedValue == "Исполненные")
            {
                //если не по исполнителям
                if (byExecutors == false)
                {
                    SqlDataSource1.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, " +
    "CONVERT(VarChar(50), dkk0, 104) AS dkk, " +
    "CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' " +
    "then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm " +
    "FROM [vx] WHERE [dsnk0]<>'' and [org]= @bassa ORDER BY nom DESC";

                    SqlDataSource2.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, " +
    "CONVERT(VarChar(50), dsk0, 104) AS dsk, " +
    "CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' " +
    "then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm " +
    "FROM [is] WHERE [datisp0]<>'' and [org]= @bassa ORDER BY nomis DESC";

                    SqlDataSource3.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, " +
    "CONVERT(VarChar(50), dsk0, 104) AS dsk, " +
    "CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' " +
    "then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm " +
    "FROM [vnu] WHERE [datisp0]<>'' and [org]= @bassa ORDER BY nomis DESC";
                }
                //если по исполнителям
                else
                {
                    SqlDataSource1.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, " +
    "CONVERT(VarChar(50), dkk0, 104) AS dkk, " +
    "CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' " +
    "then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm " +
    "FROM [vx] WHERE [dsnk0]<>'' and [org]= @bassa " +
    "and ([pop1]= @uusa or [pop2]= @uusa or [pop3]= @uusa or [pop4]= @uusa or [pop5]= @uusa " +
    "or [pop1]= @adda or [pop2]= @adda or [pop3]= @adda or [pop4]= @adda or [pop5]= @adda) " +
    "ORDER BY nom DESC";

                    SqlDataSource2.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, " +
    "CONVERT(VarChar(50), dsk0, 104) AS dsk, " +
    "CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' " +
    "then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm " +
    "FROM [is] WHERE [datisp0]<>'' and [org]= @bassa " +
    "and ([pop1]= @uusa or [pop2]= @uusa or [pop3]= @uusa or [pop4]= @uusa or [pop5]= @uusa " +
    "or [pop1]= @adda or [pop2]= @adda or [pop3]= @adda or [pop4]= @adda or [pop5]= @adda) " +
    "ORDER BY nomis DESC";

                    SqlDataSource3.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, " +
    "CONVERT(VarChar(50), dsk0, 104) AS dsk, " +
    "CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' " +
    "then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm " +
    "FROM [vnu] WHERE [datisp0]<>'' and [org]= @bassa " +
    "and ([pop1]= @uusa or [pop2]= @uusa or [pop3]= @uusa or [pop4]= @uusa or [pop5]= @uusa " +
    "or [pop1]= @adda or [pop2]= @adda or [pop3]= @adda or [pop4]= @adda or [pop5]= @adda) " +
    "ORDER BY nomis DESC";

                }
            }
        }
        finally
        {
            // Disposing also closes the connection. If any query above throws, the exception
            // leaves the method here, so the grids are not rebound and organ and orgaa are not
            // updated.
            if (cnn1 != null) cnn1.Dispose();
        }

        // Each DataBind makes its SqlDataSource run the SelectCommand chosen above, so this is
        // where the document queries actually execute.
        GridView1.DataBind();
        GridView2.DataBind();
        GridView3.DataBind();

        // organ and orgaa are written after binding, so anything that reads them while the grids
        // bind still sees the values from before this change.
        Session["organ"] = "Yes";
        Session["orgaa"] = DropDownList2.SelectedValue;
    }
}
