<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="_default.aspx.cs" Inherits="EasyOAuth.WebClient.Sample._default" %>

<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html xmlns="http://www.w3.org/1999/xhtml">
<head id="Head1" runat="server">
    <title>Sign in</title>
</head>
<body>
    <form id="form1" runat="server">
    <div>
    <asp:Label ID="labelName" runat="server" Text=""></asp:Label>
    <asp:LinkButton ID="cmdSignout" runat="server">Sign out</asp:LinkButton>
    </div>
    <div>
    <asp:ImageButton ID="cmdLogonWithFacebook" runat="server" ImageUrl="~/blank.png" AlternateText="Facebook" OnClick="cmdLogonWithFacebook_Click" />
    <asp:ImageButton ID="cmdLogonWithGoogle" runat="server" ImageUrl="~/blank.png" AlternateText="Google" OnClick="cmdLogonWithGoogle_Click" />
    <asp:ImageButton ID="cmdLogonWithYahoo" runat="server" ImageUrl="~/blank.png" AlternateText="Yahoo" OnClick="cmdLogonWithYahoo_Click" />
    <asp:ImageButton ID="cmdLogonWithTwitter" runat="server" ImageUrl="~/blank.png" AlternateText="Twitter" OnClick="cmdLogonWithTwitter_Click" />
    <asp:ImageButton ID="cmdLogonWithLinkedIn" runat="server" ImageUrl="~/blank.png" AlternateText="LinkedIn" OnClick="cmdLogonWithLinkedIn_Click" />
    <asp:ImageButton ID="cmdLogonWithDropbox" runat="server" ImageUrl="~/blank.png" AlternateText="Dropbox" OnClick="cmdLogonWithDropbox_Click" />
    <asp:ImageButton ID="cmdLogonWithPlurk" runat="server" ImageUrl="~/blank.png" AlternateText="Plurk" OnClick="cmdLogonWithPlurk_Click" />
    <asp:ImageButton ID="cmdLogonWithLiveID" runat="server" ImageUrl="~/blank.png" AlternateText="LiveID" OnClick="cmdLogonWithLiveID_Click" />
    </div>
    <div>
    <asp:Label ID="labelError" runat="server" Text=""></asp:Label><br />
    <asp:Label ID="labelResponseText" runat="server" Text=""></asp:Label><br />
    <asp:Label ID="labelOAuthHeader" runat="server" Text=""></asp:Label>
    </div>
    </form>
</body>
</html>
