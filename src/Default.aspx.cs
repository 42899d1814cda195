/*
 * Handles a change of the document-type list on the page by switching which of three grids is
 * visible, resetting per-view session values and re-querying all three grids. It reads the current
 * user from Session["usverr"] and looks up a row in login9, then a second login9 row, and then a
 * rekv row for DropDownList2's value, all over one connection in that order. The flag from the
 * first lookup and DropDownList3's status filter decide which of eight SQL texts each of the three
 * data sources gets. All three grids are then rebound, so the visible grid and the hidden ones all
 * reflect the new filter.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using System.Configuration;

public partial class _Default : System.Web.UI.Page
{
    /// <summary>
    /// Returns the connection string of that name from Web.config, or null when there is none.
    /// </summary>
    static string GetConnectionStringByName(string name)
    {
        // The ConnectionStrings indexer yields null for an unknown name rather than throwing,
        // which is why the result is checked before reading ConnectionString.
        ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[name];
        return settings != null ? settings.ConnectionString : null;
    }

    /// <summary>
    /// The three checks on DropDownList1 are separate ifs that compare exact, case-sensitive
    /// strings, so a value matching none of them leaves every grid's visibility as it already was.
    /// The query and binding work below still runs in that case.
    /// </summary>
    protected void DropDownList1_SelectedIndexChanged(object sender, EventArgs e)
    {
        Session["nini"] = 0;
        if (DropDownList1.SelectedValue == "Входящие")
        {
            GridView1.Visible = true;
            GridView2.Visible = false;
            GridView3.Visible = false;
        }
        if (DropDownList1.SelectedValue == "Исходящие")
        {
            GridView1.Visible = false;
            GridView2.Visible = true;
            GridView3.Visible = false;
        }
        if (DropDownList1.SelectedValue == "Внутренние")
        {
            GridView1.Visible = false;
            GridView2.Visible = false;
            GridView3.Visible = true;
        }

        // These session entries are reset on every change of grid. Session["aab"], Session["aad"]
        // and Session["vivas"] are not reset, so they keep earlier values when the lookups below
        // find no row.
        Session["sese"] = "";
        Session["dese"] = 1;
        Session["serr"] = "";
        // Panel3 is always shown and Panel4 to Panel6 always hidden here, whichever value was
        // chosen.
        Panel3.Visible = true;
        Panel4.Visible = false;
        Panel5.Visible = false;
        Panel6.Visible = false;
        // When no login9 row matches the user, the second lookup searches for [key] equal to this
        // literal "не задан".
        string departmentKey = "не задан";
        Boolean byExecutors = true;
        // Stored as a decimal so the session value keeps one type whether it is left at 1 or
        // overwritten by GetDecimal from rekv below.
        Session["baas"] = 1m;
        using (SqlConnection myConnection = new SqlConnection(GetConnectionStringByName("DefaultConnection")))
        {

            // Looks up the current user by Session["usverr"]. With no matching row, departmentKey
            // stays "не задан" and byExecutors stays true, so the restricted, own-items queries below
            // are the ones used.
            SqlCommand oCmd2 = new SqlCommand("SELECT parent, viv FROM login9 where text = @usverr;", myConnection);
            // Convert.ToString returns an empty string when the session entry is missing, so an
            // absent user runs the lookup with text = '' rather than failing.
            oCmd2.Parameters.AddWithValue("@usverr", Convert.ToString(Session["usverr"]));
            // The connection is opened once for all three lookups. Each reader is disposed before
            // the next ExecuteReader, because without multiple active result sets only one open
            // reader per connection is allowed.
            myConnection.Open();
            using (SqlDataReader oReader2 = oCmd2.ExecuteReader())
            {
                if (oReader2.HasRows)
                {
                    // With several matching rows, the last one read wins for departmentKey,
                    // byExecutors, Session["aab"] and Session["vivas"].
                    while (oReader2.Read())
                    {
                        Console.WriteLine(oReader2.GetString(0) + "\t" + oReader2.GetBoolean(1));

                        // GetString and GetBoolean throw on a NULL column value or a column of
                        // another type, so parent must be a non-null string and viv a non-null bit
                        // for this loop to complete.
                        Session["aab"] = oReader2.GetString(0);
                        departmentKey = oReader2.GetString(0);
                        byExecutors = oReader2.GetBoolean(1);
                        Session["vivas"] = oReader2.GetBoolean(1);
                    }
                }
                else
                {
                    Console.WriteLine("No rows found.");
                }
                oReader2.Close();
            }
            // The second lookup finds the login9 row whose [key] equals the parent read above and
            // whose own parent is '0_'. Its text goes to Session["aad"], with the last row winning
            // when several match.
            oCmd2 = new SqlCommand("SELECT text, parent FROM login9 where [key] = @gf and parent = '0_' ;", myConnection);
            oCmd2.Parameters.AddWithValue("@gf", departmentKey);
            using (SqlDataReader oReader2 = oCmd2.ExecuteReader())
            {
                if (oReader2.HasRows)
                {
                    while (oReader2.Read())
                    {
                        Console.WriteLine(oReader2.GetString(0) + "\t" + oReader2.GetString(1));
                        Session["aad"] = oReader2.GetString(0);

                    }
                }
                else
                {
                    Console.WriteLine("No rows found.");
                }
                oReader2.Close();
            }
            oCmd2 = new SqlCommand("SELECT nn FROM rekv where naim=@naim;", myConnection);
            // SelectedValue is an empty string rather than null when nothing is selected, so the
            // ?? only guards the parameter value.
            oCmd2.Parameters.AddWithValue("@naim", DropDownList2.SelectedValue ?? "");
            using (SqlDataReader oReader2 = oCmd2.ExecuteReader())
            {
                if (oReader2.HasRows)
                {
                    while (oReader2.Read())
                    {
                        Console.WriteLine(oReader2.GetDecimal(0));
                        // The last matching rekv row wins. The nn column must be a non-null
                        // decimal for GetDecimal to succeed, and with no row Session["baas"] stays
                        // 1.
                        Session["baas"] = oReader2.GetDecimal(0);
                    }
                }
                else
                {
                    Console.WriteLine("No rows found.");
                }
                oReader2.Close();
            }
            // The data sources below do not use this connection. Closing it here releases it
            // before the commands are assigned and the grids bind.
            myConnection.Close();


            // DropDownList3 picks the status filter: "Все" adds none, "Не исполненные" keeps rows
            // whose completion date text is empty, "На контроле" keeps rows flagged 1, and
            // "Исполненные" keeps rows with a non-empty date. A value matching none of these
            // leaves every SelectCommand untouched. Table vx uses dsnk0 and ktr, while is and vnu
            // use datisp0 and kon.
            if (DropDownList3.SelectedValue == "Все")
            {
                // byExecutors false means the user sees every row of the organisation. Otherwise rows
                // are limited to those where one of pop1..pop5 equals @uusa or @adda. The parameter
                // names @bassa, @uusa and @adda must be identical in every variant, because only
                // the command text changes here.
                if (byExecutors == false)
                {
                    // Style 104 renders dates as dd.mm.yyyy text. The nmm column turns nmestonah
                    // into a bigint only when ISNUMERIC accepts it and it holds nothing but
                    // digits, signs and spaces. For example, '00123' gives 123, while '1.5' and
                    // '12a' fall to '' and become 0. Taking at most 18 characters keeps the value
                    // within bigint range.
                    SqlDataSource1.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, CONVERT(VarChar(50), dkk0, 104) AS dkk, CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm FROM [vx] WHERE [org]= @bassa ORDER BY nom DESC";
                   SqlDataSource2.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, CONVERT(VarChar(50), dsk0, 104) AS dsk, CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm FROM [is] WHERE [org]= @bassa ORDER BY nomis DESC";
                  SqlDataSource3.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, CONVERT(VarChar(50), dsk0, 104) AS dsk, CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm FROM [vnu] WHERE [org]= @bassa ORDER BY nomis DESC";
                }
                else
                {
                 // In the restricted variants a row qualifies when any of pop1 to pop5 equals
                 // either @uusa or @adda, on top of the same organisation and status conditions as
                 // the unrestricted text.
                 SqlDataSource1.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, CONVERT(VarChar(50), dkk0, 104) AS dkk, CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm FROM [vx] WHERE [org]= @bassa and ([pop1]= @uusa or [pop2]= @uusa or [pop3]= @uusa or [pop4]= @uusa or [pop5]= @uusa or [pop1]= @adda or [pop2]= @adda or [pop3]= @adda or [pop4]= @adda or [pop5]= @adda) ORDER BY nom DESC";
                   SqlDataSource2.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, CONVERT(VarChar(50), dsk0, 104) AS dsk, CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm FROM [is] WHERE [org]= @bassa and ([pop1]= @uusa or [pop2]= @uusa or [pop3]= @uusa or [pop4]= @uusa or [pop5]= @uusa or [pop1]= @adda or [pop2]= @adda or [pop3]= @adda or [pop4]= @adda or [pop5]= @adda) ORDER BY nomis DESC";
                  SqlDataSource3.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, CONVERT(VarChar(50), dsk0, 104) AS dsk, CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm FROM [vnu] WHERE [org]= @bassa and ([pop1]= @uusa or [pop2]= @uusa or [pop3]= @uusa or [pop4]= @uusa or [pop5]= @uusa or [pop1]= @adda or [pop2]= @adda or [pop3]= @adda or [pop4]= @adda or [pop5]= @adda) ORDER BY nomis DESC";
                }
            }

            // The "not completed" test is an equality with '', so rows whose date column is NULL
            // match neither this filter nor the "completed" one, since <> '' is also not true for
            // NULL.
            if (DropDownList3.SelectedValue == "Не исполненные")
            {
                if (byExecutors == false)
                {
                   SqlDataSource1.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, CONVERT(VarChar(50), dkk0, 104) AS dkk, CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm FROM [vx] WHERE [dsnk0]='' and [org]= @bassa ORDER BY nom DESC";
                  SqlDataSource2.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, CONVERT(VarChar(50), dsk0, 104) AS dsk, CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm FROM [is] WHERE [datisp0]='' and [org]= @bassa ORDER BY nomis DESC";
                 SqlDataSource3.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, CONVERT(VarChar(50), dsk0, 104) AS dsk, CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm FROM [vnu] WHERE [datisp0]='' and [org]= @bassa ORDER BY nomis DESC";
                    }
                else
                {
                    SqlDataSource1.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, CONVERT(VarChar(50), dkk0, 104) AS dkk, CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm FROM [vx] WHERE [dsnk0]='' and [org]= @bassa and ([pop1]= @uusa or [pop2]= @uusa or [pop3]= @uusa or [pop4]= @uusa or [pop5]= @uusa or [pop1]= @adda or [pop2]= @adda or [pop3]= @adda or [pop4]= @adda or [pop5]= @adda) ORDER BY nom DESC";
                  SqlDataSource2.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, CONVERT(VarChar(50), dsk0, 104) AS dsk, CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm FROM [is] WHERE [datisp0]='' and [org]= @bassa and ([pop1]= @uusa or [pop2]= @uusa or [pop3]= @uusa or [pop4]= @uusa or [pop5]= @uusa or [pop1]= @adda or [pop2]= @adda or [pop3]= @adda or [pop4]= @adda or [pop5]= @adda) ORDER BY nomis DESC";
                 SqlDataSource3.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, CONVERT(VarChar(50), dsk0, 104) AS dsk, CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm FROM [vnu] WHERE [datisp0]='' and [org]= @bassa and ([pop1]= @uusa or [pop2]= @uusa or [pop3]= @uusa or [pop4]= @uusa or [pop5]= @uusa or [pop1]= @adda or [pop2]= @adda or [pop3]= @adda or [pop4]= @adda or [pop5]= @adda) ORDER BY nomis DESC";
                }

            }

            // The control filter tests a flag column equal to 1, named ktr in vx and kon in is and
            // vnu.
            if (DropDownList3.SelectedValue == "На контроле")
            {

                if (byExecutors == false)
                {
                   SqlDataSource1.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, CONVERT(VarChar(50), dkk0, 104) AS dkk, CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm FROM [vx] WHERE [ktr]=1 and [org]= @bassa ORDER BY nom DESC";
                  SqlDataSource2.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, CONVERT(VarChar(50), dsk0, 104) AS dsk, CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm FROM [is] WHERE [kon]=1 and [org]= @bassa ORDER BY nomis DESC";
                 SqlDataSource3.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, CONVERT(VarChar(50), dsk0, 104) AS dsk, CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm FROM [vnu] WHERE [kon]=1 and [org]= @bassa ORDER BY nomis DESC";
                    }
                else
                {
                    SqlDataSource1.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, CONVERT(VarChar(50), dkk0, 104) AS dkk, CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm FROM [vx] WHERE [ktr]=1 and [org]= @bassa and ([pop1]= @uusa or [pop2]= @uusa or [pop3]= @uusa or [pop4]= @uusa or [pop5]= @uusa or [pop1]= @adda or [pop2]= @adda or [pop3]= @adda or [pop4]= @adda or [pop5]= @adda) ORDER BY nom DESC";
                  SqlDataSource2.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, CONVERT(VarChar(50), dsk0, 104) AS dsk, CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm FROM [is] WHERE [kon]=1 and [org]= @bassa and ([pop1]= @uusa or [pop2]= @uusa or [pop3]= @uusa or [pop4]= @uusa or [pop5]= @uusa or [pop1]= @adda or [pop2]= @adda or [pop3]= @adda or [pop4]= @adda or [pop5]= @adda) ORDER BY nomis DESC";
                 SqlDataSource3.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, CONVERT(VarChar(50), dsk0, 104) AS dsk, CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm FROM [vnu] WHERE [kon]=1 and [org]= @bassa and ([pop1]= @uusa or [pop2]= @uusa or [pop3]= @uusa or [pop4]= @uusa or [pop5]= @uusa or [pop1]= @adda or [pop2]= @adda or [pop3]= @adda or [pop4]= @adda or [pop5]= @adda) ORDER BY nomis DESC";
                }
            }
            // This is the complement of the "not completed" branch for non-NULL dates: a non-empty
            // date text counts as completed.
            if (DropDownList3.SelectedValue == "Исполненные")
            {
                if (byExecutors == false)
                {
                   SqlDataSource1.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, CONVERT(VarChar(50), dkk0, 104) AS dkk, CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm FROM [vx] WHERE [dsnk0]<>'' and [org]= @bassa ORDER BY nom DESC";
                  SqlDataSource2.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, CONVERT(VarChar(50), dsk0, 104) AS dsk, CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm FROM [is] WHERE [datisp0]<>'' and [org]= @bassa ORDER BY nomis DESC";
                 SqlDataSource3.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, CONVERT(VarChar(50), dsk0, 104) AS dsk, CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm FROM [vnu] WHERE [datisp0]<>'' and [org]= @bassa ORDER BY nomis DESC";
                    }
                else
                {
                    SqlDataSource1.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, CONVERT(VarChar(50), dkk0, 104) AS dkk, CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm FROM [vx] WHERE [dsnk0]<>'' and [org]= @bassa and ([pop1]= @uusa or [pop2]= @uusa or [pop3]= @uusa or [pop4]= @uusa or [pop5]= @uusa or [pop1]= @adda or [pop2]= @adda or [pop3]= @adda or [pop4]= @adda or [pop5]= @adda) ORDER BY nom DESC";
                  SqlDataSource2.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, CONVERT(VarChar(50), dsk0, 104) AS dsk, CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm FROM [is] WHERE [datisp0]<>'' and [org]= @bassa and ([pop1]= @uusa or [pop2]= @uusa or [pop3]= @uusa or [pop4]= @uusa or [pop5]= @uusa or [pop1]= @adda or [pop2]= @adda or [pop3]= @adda or [pop4]= @adda or [pop5]= @adda) ORDER BY nomis DESC";
                 SqlDataSource3.SelectCommand = "SELECT *, CONVERT(VarChar(50), datt0, 104) AS datt, CONVERT(VarChar(50), dsk0, 104) AS dsk, CONVERT(bigint, (case when ISNUMERIC(nmestonah)=1 AND nmestonah NOT LIKE '%[^-+ 0-9]%' then SUBSTRING(nmestonah, 1, 18) else '' end) ) AS nmm FROM [vnu] WHERE [datisp0]<>'' and [org]= @bassa and ([pop1]= @uusa or [pop2]= @uusa or [pop3]= @uusa or [pop4]= @uusa or [pop5]= @uusa or [pop1]= @adda or [pop2]= @adda or [pop3]= @adda or [pop4]= @adda or [pop5]= @adda) ORDER BY nomis DESC";
                }
            }
        }
        // All three grids are rebound, hidden ones included, so each data source runs the
        // SelectCommand just assigned and switching grids later shows data for the same filter.
        GridView1.DataBind();
        GridView2.DataBind();
        GridView3.DataBind();
        // Records which grid type was chosen, and the two counters are cleared again after
        // binding.
        Session["jura0"] = DropDownList1.SelectedValue;
        Session["nini"] = 0;
        Session["pepe"] = 0;
    }
}
