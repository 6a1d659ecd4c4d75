<%@ Page Language="C#" MasterPageFile="~/WMWeb.Master" Inherits="Lansaren.WorldModeler.Web.IDE" %>
<%@ Register TagPrefix="wm" TagName="ModelDiagramView" Src="~/Views/ModelDiagramView.ascx" %>
<asp:Content ContentPlaceHolderID="BodyPlaceholder" runat="server">
    <wm:ModelDiagramView ID="ModelDiagram" runat="server" />
</asp:Content>
