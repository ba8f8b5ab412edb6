<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="OAuth.WebClient._Default" %>

<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server">
    <title>OAuth Web Client</title>
</head>
<body>
    <form id="form1" runat="server">
    <div>
    <asp:LinkButton ID="cmdLoginByTwitter" runat="server" OnClick="cmdLoginByTwitter_Click">Login by Twitter</asp:LinkButton><br />
    <asp:LinkButton ID="cmdLoginByGoogle" runat="server" OnClick="cmdLoginByGoogle_Click">Login by Google</asp:LinkButton><br />
    <asp:LinkButton ID="cmdLoginByYahoo" runat="server" OnClick="cmdLoginByYahoo_Click">Login by Yahoo</asp:LinkButton><br />
    <asp:LinkButton ID="cmdLoginByFacebook" runat="server" OnClick="cmdLoginByFacebook_Click">Login by Facebook</asp:LinkButton>
    </div>
    </form>
</body>
</html>
