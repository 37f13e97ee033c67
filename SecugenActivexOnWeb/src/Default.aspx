<%@ Page Language="C#" AutoEventWireup="true" Inherits="SecugenActivexOnWeb._Default" %>
<!DOCTYPE html>
<html>
<head><title>Match two fingerprint templates</title></head>
<body>
    <form id="form1" runat="server">
        <p>Template 1: <input type="text" name="min1" /></p>
        <p>Template 2: <input type="text" name="min2" /></p>
        <asp:Button ID="Button1" runat="server" Text="Match" OnClick="Button1_Click" />
    </form>
</body>
</html>
