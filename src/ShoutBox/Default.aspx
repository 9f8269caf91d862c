<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="ShoutBox.Default" %>
<!DOCTYPE html>
<html>
<body>
    <form id="ChatForm" runat="server">
        <asp:Label ID="ActiveUsers" runat="server" />
        <div id="ActiveUserList" runat="server" EnableViewState="false"></div>
        <div id="MainChat" runat="server" EnableViewState="false"></div>
        <asp:TextBox ID="MessageArea" runat="server" TextMode="MultiLine" />
        <asp:Button ID="SendMessage" runat="server" Text="Send" OnClick="SendMessage_Click" />
    </form>
</body>
</html>
