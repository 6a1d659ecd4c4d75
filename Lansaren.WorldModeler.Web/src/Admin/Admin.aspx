<%@ Page Language="C#" MasterPageFile="~/WMWeb.Master" Inherits="Lansaren.WorldModeler.Web.Admin.Admin" %>
<asp:Content ContentPlaceHolderID="BodyPlaceholder" runat="server">
    <h2>Administration</h2>
</asp:Content>
