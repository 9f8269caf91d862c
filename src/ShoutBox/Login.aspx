<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Login.aspx.cs" Inherits="ShoutBox.Login" %>
<!DOCTYPE html>
<html>
<body>
    <form id="LoginForm" runat="server">
        <asp:TextBox ID="Username" runat="server" />
        <asp:TextBox ID="Password" runat="server" TextMode="Password" />
        <asp:Button ID="LoginButton" runat="server" Text="Login" OnClick="LoginButton_Click" />
        <asp:Button ID="RegisterButton" runat="server" Text="Register" OnClick="RegisterButton_Click" />
    </form>
</body>
</html>
