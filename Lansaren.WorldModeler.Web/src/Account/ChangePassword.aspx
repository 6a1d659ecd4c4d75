<%@ Page Language="C#" MasterPageFile="~/WMWeb.Master" Inherits="Lansaren.WorldModeler.Web.Account.ChangePassword" %>
<asp:Content ContentPlaceHolderID="BodyPlaceholder" runat="server">
    <h2>Change password</h2>
    <asp:ChangePassword ID="ChangeUserPassword" runat="server" SuccessPageUrl="~/Account/ChangePasswordSuccess.aspx"
        ContinueDestinationPageUrl="~/Account/ChangePasswordSuccess.aspx" />
</asp:Content>
