<%-- Stand-in for the sign-in: stores the user name given into Session["usverr"] and goes on to the page. --%>
<%@ Page Language="C#" %>
<script runat="server">
    void Page_Load(object sender, EventArgs e)
    {
        if (Request.HttpMethod == "POST")
        {
            Session["usverr"] = Request.Form["user"];
            Response.Redirect("~/src/Default.aspx");
        }
    }
</script>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>Вход</title></head>
<body>
    <form method="post">
        <input name="user" /> <input type="submit" value="Войти" />
    </form>
</body>
</html>
