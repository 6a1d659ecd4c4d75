<%@ Page Language="C#" MasterPageFile="~/WMWeb.Master" Inherits="Lansaren.WorldModeler.Web.Account.Register" %>
<asp:Content ContentPlaceHolderID="BodyPlaceholder" runat="server">
    <h2>Register</h2>
    <asp:CreateUserWizard ID="RegisterUser" runat="server" RequireEmail="false" OnCreatedUser="RegisterUser_CreatedUser">
        <WizardSteps>
            <asp:CreateUserWizardStep ID="RegisterUserWizardStep" runat="server" />
        </WizardSteps>
    </asp:CreateUserWizard>
</asp:Content>
