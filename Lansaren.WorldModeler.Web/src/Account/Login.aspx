<%@ Page Language="C#" MasterPageFile="~/WMWeb.Master" Inherits="Lansaren.WorldModeler.Web.Account.Login" %>
<script runat="server">
    // A message's JSON reply is the whole response: under Mono, Response.End() does not always stop the page.
    protected override void Render(HtmlTextWriter writer)
    {
        if (!Lansaren.WorldModeler.Web.Lib.MessageHandler.IsMessage)
            base.Render(writer);
    }
</script>
<asp:Content ContentPlaceHolderID="BodyPlaceholder" runat="server">
    <h2>Log in</h2>
    <input type="hidden" name="WMAjaxMessage" value="DoLogin" />
    <label for="UserName">User name</label> <input type="text" id="UserName" name="UserName" />
    <label for="Password">Password</label> <input type="password" id="Password" name="Password" />
    <input type="submit" value="Log in" />
    <a href="Register.aspx">Register</a>
</asp:Content>
