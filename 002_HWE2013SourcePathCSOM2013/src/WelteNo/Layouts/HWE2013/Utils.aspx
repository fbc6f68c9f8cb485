<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelteNo.Layouts.HWE2013.Utils, FenmeBex.Activities.HWE2013, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c" %>
<html>
<body>
    <form runat="server">
        <SharePoint:ScriptLink ID="ScriptLink1" runat="server" Name="sp.runtime.js" />
        <SharePoint:ScriptLink ID="ScriptLink2" runat="server" Name="sp.js" />
        <asp:Button ID="Button1" runat="server" Text="OK" OnClick="Button1_Click" />
    </form>
</body>
</html>
