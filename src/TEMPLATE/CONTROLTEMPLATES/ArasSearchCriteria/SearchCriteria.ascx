<%@ Control Language="C#" %>
<asp:TextBox ID="ArasFilterTxt" runat="server" />
<asp:ImageButton ID="ArasRunQueryBtn" runat="server" ImageUrl="/_layouts/images/gosearch.gif" AlternateText="Search" ToolTip="Search" />
