<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelteNo.Layouts.HWE2013.AdministrationSettings, FenmeBex.Activities.HWE2013, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null" %>
<html>
<body>
    <form runat="server">
        <p><asp:Label ID="lblVersion" runat="server" /></p>
        <p><asp:Label ID="lblLicenseStatus" runat="server" /></p>
        <p><asp:Label ID="lblTrial" runat="server" /></p>
        <p>Licence keys: <asp:TextBox ID="txtLicenseKeys" runat="server" TextMode="MultiLine" /></p>
        <p><asp:Label ID="lblChangesOfLicense" runat="server" /></p>
        <p>HarePoint web application URL: <asp:TextBox ID="txtAppUrl" runat="server" /></p>
        <p><asp:Label ID="lblAppUrl" runat="server" /></p>
        <asp:Button ID="cmdSave" runat="server" Text="OK" OnClick="cmdOK_Click" />
    </form>
</body>
</html>
