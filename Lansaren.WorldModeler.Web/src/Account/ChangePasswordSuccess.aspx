<%@ Page Language="C#" MasterPageFile="~/WMWeb.Master" Inherits="Lansaren.WorldModeler.Web.Account.ChangePasswordSuccess" %>
<asp:Content ContentPlaceHolderID="BodyPlaceholder" runat="server">
    <h2>Change password</h2>
    <p>Your password has been changed.</p>
</asp:Content>
