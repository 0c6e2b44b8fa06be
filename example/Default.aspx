<%@ Page Language="C#" %>
<%@ Import Namespace="Aras.WebParts" %>
<script runat="server">
    // Does SharePoint's part: adds the web part after the page's controls are initialised and
    // applies the settings of the tool pane, here taken from the query string.
    void Page_Init(object sender, EventArgs e)
    {
        ItemGridWebPart part = new ItemGridWebPart();
        part.ID = "ItemGrid";
        if (Request.QueryString["Url"] != null) part.Url = Request.QueryString["Url"];
        if (Request.QueryString["Db"] != null) part.Db = Request.QueryString["Db"];
        if (Request.QueryString["SharePointGrid"] != null) part.SharePointGrid = Request.QueryString["SharePointGrid"];
        if (Request.QueryString["IsAutoSearch"] != null) part.IsAutoSearch = bool.Parse(Request.QueryString["IsAutoSearch"]);
        form1.Controls.Add(part);
    }

    // ASP.NET on .NET runs the form's onsubmit inside WebForm_OnSubmit, which then returns true;
    // Mono's HtmlForm writes it as it is, so the page takes that step itself.
    void Page_PreRender(object sender, EventArgs e)
    {
        ClientScript.RegisterOnSubmitStatement(typeof(Page), "onsubmit", form1.Attributes["onsubmit"]);
        form1.Attributes.Remove("onsubmit");
    }
</script>
<html>
<head runat="server">
    <title>Item grid</title>
    <script type="text/javascript">var _spFormOnSubmitCalled = false; function _spFormOnSubmitWrapper() { if (_spFormOnSubmitCalled) return false; return _spFormOnSubmitCalled = true; }</script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="return _spFormOnSubmitWrapper();"></form>
</body>
</html>
